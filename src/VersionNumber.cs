/*
 * Shows the app version, prefixed with "v.", in an optional Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionNumber : MonoBehaviour
{
	public VersionNumber()
	{
	}


	void Start()
	{
		if (m_VersionText != null)
		{
			m_VersionText.text = "v." + UnityEngine.Application.version;
		}
	}

	public Text m_VersionText;
}

using UnityEngine;

/// <summary>
/// Marks a UI element's role in the tutorial; while the tutorial runs, an element whose type is
/// UNSET is held back (its button stays off).
/// </summary>
public class UITutorialStateHandler : MonoBehaviour
{
	[SerializeField] private UITutorialType m_UIType = UITutorialType.UNSET;

	public UITutorialType UIType { get { return m_UIType; } }

	public void SetUIType(UITutorialType type)
	{
		m_UIType = type;
	}

	/// <summary>An element without a handler, or whose handler has a role, is enabled.</summary>
	public static bool IsEnabled(GameObject go)
	{
		UITutorialStateHandler handler = go != null ? go.GetComponent<UITutorialStateHandler>() : null;
		return handler == null || handler.m_UIType != UITutorialType.UNSET;
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The FX over a fighter when a token steal resolves: a message, with the stolen hero's portrait
/// on success; it removes itself after m_Lifetime seconds.
/// </summary>
public class StealTokenFX : MonoBehaviour
{
	public Text m_Message;
	public SpriteSwapper m_Portrait;
	public GameObject m_SuccessRoot;
	public GameObject m_FailureRoot;
	public float m_Lifetime = 2.0f;

	public void PlaySuccess(string message, string portrait)
	{
		Play(message, true);
		m_Portrait.SetSprite(portrait);
	}

	public void PlayFailure(string message)
	{
		Play(message, false);
	}

	private void Play(string message, bool success)
	{
		m_Message.text = message;
		m_SuccessRoot.SetActive(success);
		m_FailureRoot.SetActive(!success);
		Destroy(gameObject, m_Lifetime);
	}
}

using UnityEngine;

/// <summary>
/// Plays an idle break (a short fidget) on a character's animator when asked, unless idle breaks
/// are switched off (s_IdleBreaksOff, e.g. while tap reactions are active).
/// </summary>
public class IdleBreak : MonoBehaviour
{
	public static bool s_IdleBreaksOff;
	public static readonly int ANIMATOR_TRIGGER_IDLEBREAK = Animator.StringToHash("idleBreak");

	public Animator m_Animator;

	public bool Play()
	{
		if (s_IdleBreaksOff || m_Animator == null || !m_Animator.isActiveAndEnabled)
		{
			return false;
		}
		m_Animator.SetTrigger(ANIMATOR_TRIGGER_IDLEBREAK);
		return true;
	}
}

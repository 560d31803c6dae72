using System;
using UnityEngine;

/// <summary>
/// The model side of a fighter, on the root of its prefab: drives the model's animator (select,
/// hit, buff, dead, charging) and gives the fixed points (mid, overhead) that text and FX attach
/// to, measured once from the character's collider so animation does not move them.
/// </summary>
public class BattleChar : MonoBehaviour
{
	public static readonly int ANIMATOR_TRIGGER_SELECT = Animator.StringToHash("select");
	public static readonly int ANIMATOR_TRIGGER_GETHIT = Animator.StringToHash("getHit");
	public static readonly int ANIMATOR_TRIGGER_GETBUFF = Animator.StringToHash("getBuff");
	public static readonly int ANIMATOR_TRIGGER_ACTION = Animator.StringToHash("action");
	public static readonly int ANIMATOR_BOOL_DEAD = Animator.StringToHash("dead");
	public static readonly int ANIMATOR_BOOL_CHARGINGUP = Animator.StringToHash("chargingUp");
	public static readonly int ANIMATOR_BOOL_HIDING = Animator.StringToHash("hiding");
	public static readonly int ANIMATOR_FLOAT_ACTIONNUM = Animator.StringToHash("actionNum");

	/// <summary>Extra height above the overhead point where status panels and overhead FX sit.</summary>
	public static readonly float OVER_OVERHEADPANEL_OFFSET = 0.6f;
	/// <summary>Menu models scale toward this size rating by SIZE_RATING_SCALER.</summary>
	public static readonly float SIZE_RATING_PIVOT = 2.5f;
	public static readonly float SIZE_RATING_SCALER = 0.5f;

	[SerializeField] private Animator m_Animator;
	public Transform midMarker;
	public Transform cameraFacingMidmarker;
	public CapsuleCollider characterCollider;
	public Collider inputCollider;
	public GameObject dropShadow;
	/// <summary>An action number safe to play outside battle (tap reactions); negative for none.</summary>
	public int safeActionNum = -1;
	public float overheadOffset;
	public float verticalMenuOffset;
	public Vector3 menuRotationOffset;

	[NonSerialized] public Camera characterCamera;
	[NonSerialized] public BattleCharacter battleCharacter;
	/// <summary>Set when a hit already played this character's death, so Killed doesn't play it again.</summary>
	[NonSerialized] public bool recievedKillingHit;
	[NonSerialized] public float fixedLowerHeight;
	[NonSerialized] public float fixedUpperHeight;

	private void Awake()
	{
		CalculateFixedDimensions();
	}

	/// <summary>
	/// Measures the model from its collider in local space: the lower height is the collider's
	/// centre, the upper height the rest of the collider above it (scaled by the root's scale).
	/// </summary>
	public void CalculateFixedDimensions()
	{
		float scale = transform.lossyScale.y;
		if (characterCollider == null)
		{
			fixedLowerHeight = scale;
			fixedUpperHeight = scale;
			return;
		}
		fixedLowerHeight = characterCollider.center.y * scale;
		fixedUpperHeight = Mathf.Max(0f, characterCollider.height * scale - fixedLowerHeight);
	}

	public Animator GetAnimator()
	{
		return m_Animator;
	}

	public int GetAnimatorCurrentStateHash()
	{
		return m_Animator == null ? 0 : m_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
	}

	public Vector3 GetFixedMidPoint(float offset = 0f)
	{
		return transform.position + Vector3.up * (fixedLowerHeight + offset);
	}

	public Vector3 GetFixedOverheadPoint(float offset = 0f)
	{
		return transform.position + Vector3.up * (fixedLowerHeight + fixedUpperHeight + overheadOffset + offset);
	}

	/// <summary>Size of the model for menu scaling: the collider's height times the root scale.</summary>
	public float GetSizeRating()
	{
		return characterCollider == null ? 1f : Mathf.Max(Core.Util.EPSILON, characterCollider.height * transform.lossyScale.y);
	}

	/// <summary>Moves the model so its collider centre sits over the root (menus show it centred).</summary>
	public void RepositionOverRoot()
	{
		if (characterCollider == null)
		{
			return;
		}
		Vector3 centre = characterCollider.center;
		transform.localPosition -= new Vector3(centre.x, 0f, centre.z);
	}

	public bool IsHiding()
	{
		return m_Animator != null && m_Animator.GetBool(ANIMATOR_BOOL_HIDING);
	}

	/// <summary>Mirrors the model left to right (enemies face the other way).</summary>
	public void flip()
	{
		Transform model = m_Animator != null ? m_Animator.transform : transform;
		Vector3 scale = model.localScale;
		scale.x = -scale.x;
		model.localScale = scale;
	}

	public void SetDropShadowActive(bool active)
	{
		if (dropShadow != null)
		{
			dropShadow.SetActive(active);
		}
	}

	public void SetAnimatorActionNum(int actionNum)
	{
		if (m_Animator != null)
		{
			m_Animator.SetFloat(ANIMATOR_FLOAT_ACTIONNUM, actionNum);
		}
	}

	public void SetAnimatorTriggerByHash(int hash)
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(hash);
		}
	}

	public void SetAnimatorDead(bool dead)
	{
		if (m_Animator != null)
		{
			m_Animator.SetBool(ANIMATOR_BOOL_DEAD, dead);
		}
		recievedKillingHit = dead;
	}

	public void SetAnimatorChargingUp(bool chargingUp)
	{
		if (m_Animator != null)
		{
			m_Animator.SetBool(ANIMATOR_BOOL_CHARGINGUP, chargingUp);
		}
	}

	public void TriggerAnimatorSelect() { SetAnimatorTriggerByHash(ANIMATOR_TRIGGER_SELECT); }
	public void TriggerAnimatorHit() { SetAnimatorTriggerByHash(ANIMATOR_TRIGGER_GETHIT); }
	public void TriggerAnimatorBuff() { SetAnimatorTriggerByHash(ANIMATOR_TRIGGER_GETBUFF); }
}

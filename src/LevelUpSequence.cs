/*
 * Runs a level-up popup on a world-space canvas attached to the main camera. Init clears earlier
 * content, so reward and unlock slots are filled after it with AddReward and PopulateUnlocks, and
 * before PlaySequence, which reads the unlock count to pick a Spine animation. While track 0
 * plays, Update uses its time to drive the banner and title fade, one-shot slot sounds and the
 * fade-in of a lone unlock. Counts, item lists and sound flags are shared state that Reset clears
 * together.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpSequence : MonoBehaviour
{
	public LevelUpSequence()
	{
	}


	/// <summary>
	/// Attaches the popup to the main camera without keeping world position, then sets
	/// m_CurrentLevel to the highest level up to newLevel whose key the user holds. Levels with
	/// keyID 0 or less are skipped. With keys held for levels 2 and 4 and newLevel 5, it ends as 4.
	/// </summary>
	public void Init(int newLevel)
	{
		transform.SetParent(Camera.main.transform, false);

		Canvas canvas = this.GetComponent<Canvas>();
		if(canvas != null) { canvas.worldCamera = Camera.main; }

		sequenceNewGo.gameObject.SetActive(false);

		m_NewLevel = newLevel;
		m_CurrentLevel = 0;
		Reset();

		for (int i = 1; i <= m_NewLevel; ++i)
		{
			int keyID = DB.AccountLevelDB.GetAccountLevelData(i).keyID;
			if (keyID <= 0) continue;
			if (BlitzHelper.currentUser.keys.ContainsKey(keyID))
			{
				m_CurrentLevel = i;
			}
		}

		Debug.LogWarning("currentDisplayLevel: " + m_CurrentLevel);
	}

	/// <summary>
	/// Clears every list and both counters together so that slot indices, items and sound flags
	/// stay aligned. Each old item is deactivated before it is passed to Destroy.
	/// </summary>
	public void Reset()
	{
		m_SkeletonAnimation.Reset();
		foreach (var reward in m_RewardItems) //MAKE SURE WE CLEAN UP OLD DATA !!
		{
			reward.gameObject.SetActive(false); //we just need to deactivate since we reuse all prefabs in bundle
			UnityEngine.Object.Destroy(reward);

		}
		m_RewardItems.Clear();
		foreach (var unlock in m_UnlockItems) //MAKE SURE WE CLEAN UP OLD DATA !!
		{
			unlock.gameObject.SetActive(false);
			UnityEngine.Object.Destroy(unlock);
		}
		m_UnlockItems.Clear();
		m_UnlockAudioPlayed.Clear();
		m_RewardAudioPlayed.Clear();

		m_RewardCount = 0;
		m_UnlockCount = 0;
	}

	public void Close()
	{
		sequenceNewGo.gameObject.SetActive(false);
		GameObject.Destroy(gameObject);
	}

	/// <summary>
	/// False when there is no state or no entry on track 0.
	/// </summary>
	public bool IsAnimating()
	{
		if (m_SkeletonAnimation.state != null && m_SkeletonAnimation.state.GetCurrent(0) != null)
		{
			return m_SkeletonAnimation.state.GetCurrent(0).Time < m_SkeletonAnimation.state.GetCurrent(0).EndTime;
		}
		return false;
	}

	/// <summary>
	/// Jumps track 0 to its end, so IsAnimating turns false and Update's fades reach their final
	/// values.
	/// </summary>
	public void FinshAnimation()
	{
		if (m_SkeletonAnimation.state != null && m_SkeletonAnimation.state.GetCurrent(0) != null)
		{
			m_SkeletonAnimation.state.GetCurrent(0).Time = m_SkeletonAnimation.state.GetCurrent(0).EndTime;
		}
		
	}

	public void AddReward(listItem_GenericItem rewardItem)
	{
		// The count is checked first so the slot lookup never indexes past the list. A rejected
		// item is not parented or recorded.
		if (m_RewardCount >= m_RewardSlots.Count || m_RewardSlots[m_RewardCount] == null) return; //too mnay or not set up? skipping !

		RectTransform rewardRect = rewardItem.GetComponent<RectTransform>();
		rewardRect.SetParent(m_RewardSlots[m_RewardCount], true);
		rewardRect.localPosition = Vector3.zero;
		rewardRect.rotation = m_RewardSlots[m_RewardCount].rotation;
		rewardRect.localScale = new Vector3(0.02f, .02f, .02f);

		m_RewardItems.Add(rewardItem);

		m_RewardAudioPlayed.Add(false);

		// The counter is also the next free slot, so item i, its sound flag and slot i share an
		// index.
		m_RewardCount++;
	}

	/// <summary>
	/// Fills consecutive unlock slots and stops when they run out. It returns the level's total
	/// unlock count, which can exceed the number placed: 5 unlocks with 3 slots places 3 and
	/// returns 5. The count carries over between calls until Reset.
	/// </summary>
	public int PopulateUnlocks(int level)
	{
		var unlocks = GSLevelUnlock.GetUnlocksForLevel(level);
		if (unlocks == null || unlocks.Count == 0) return 0;

		foreach (var featureID in unlocks)
		{
			listItem_GenericItemNamed unlockItem =
				listItem_GenericItemNamed.InstantiateWithSpriteAndName(
					spritePath: GSLevelUnlock.SpriteNameForFeature(featureID),
					name: GSLevelUnlock.LocStringForFeature(featureID));

			RectTransform unlockRect = unlockItem.GetComponent<RectTransform>();
			unlockRect.SetParent(m_UnlockSlots[m_UnlockCount], true);
			unlockRect.localPosition = Vector3.zero;
			unlockRect.rotation = m_UnlockSlots[m_UnlockCount].rotation;
			unlockRect.localScale = new Vector3(0.1f, .1f, .1f);

			m_UnlockItems.Add(unlockItem);
			m_UnlockAudioPlayed.Add(false);
			m_UnlockCount++;
			if(m_UnlockCount >= m_UnlockSlots.Count)
			{
				break;
			}
		}

		// A lone unlock is offset and hidden, with its tint disabled, until Update fades it in.
		if(m_UnlockCount == 1)
		{
			m_UnlockSlots[0].localPosition = new Vector3(.75f,0.0f,0.0f);
			m_UnlockSlots[0].GetComponent<CanvasGroup>().alpha = 0.0f;
			m_UnlockSlots[0].GetComponent<UITintFromSlot>().enabled = false;
		}
		else
		{
			m_UnlockSlots[0].localPosition = Vector3.zero;
			m_UnlockSlots[0].GetComponent<UITintFromSlot>().enabled = true;
		}

		return unlocks.Count;
	}

	public void PlaySequence(int level)
	{
		m_NewLevel = level;
		gameObject.SetActive(true);
		m_IsAnimating = true;
		StartCoroutine(SequenceNew());
	}


	private IEnumerator SequenceNew()
	{
		Core.Util.ScaleWorldCanvasToViewport(GetComponent<Canvas>(), Camera.main, true, false);

		m_TxtNewUserLvl.gameObject.SetActive(true);
		m_TxtNewUserLvl.text = LocUtil.Localize("TXT_UI_PlayerLevelUp", m_NewLevel.ToString());

		// Banner and title start transparent so that Update can fade them in.
		if (m_Banner != null)
		{
			Color c = m_Banner.color;
			c.a = 0.0f;
			m_Banner.color = c;

			c = m_TxtNewUserLvl.color;
			c.a = 0.0f;
			m_TxtNewUserLvl.color = c;
		}
		sequenceNewGo.transform.localScale = new Vector3(1, 1, 1);
		sequenceNewGo.gameObject.SetActive(true);

		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_levelup_popup");

		// For example, two filled unlock slots select Slot_2.
		m_SkeletonAnimation.AnimationName = string.Format("Slot_{0}", m_UnlockCount);
		m_SkeletonAnimation.Initialize(false);
		if(m_ConfettiRight != null)
		{
			m_ConfettiRight.Clear();
			// Clearing and simulating to zero restarts each confetti system from its beginning.
			m_ConfettiRight.Simulate(0);
			m_ConfettiRight.Play();
		}

		if(m_ConfettiLeft != null)
		{
			m_ConfettiLeft.Clear();
			m_ConfettiLeft.Simulate(0);
			m_ConfettiLeft.Play();
		}

		yield return null;
	}

	public void CloseMenu()
	{
		VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_UserLevelPopup);
	}

	public void Update()
	{
		if (m_Banner != null && m_SkeletonAnimation.state.GetCurrent(0) != null)
		{
			float time = m_SkeletonAnimation.state.GetCurrent(0).Time;
			// Alpha rises linearly and clamps at 1. At time 0.3 with a 0.6 s duration it is 0.5.
			float anim = Mathf.Lerp(0.0f, 1.0f, time / m_BannerFadeDuration);

			Color c = m_Banner.color;
			c.a = anim;
			m_Banner.color = c;

			c = m_TxtNewUserLvl.color;
			c.a = anim;
			m_TxtNewUserLvl.color = c;

			for(int i = 0; i < m_RewardCount; i++)
			{
				// Plays once per slot, on the first frame its parent's x scale exceeds 0.11. The
				// flag keeps later frames silent.
				if(m_RewardSlots[i].parent.transform.localScale.x > 0.11 && m_RewardAudioPlayed[i] == false)
				{
					Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_victorypanel_character_levelup");
					m_RewardAudioPlayed[i] = true;
				}
			}

			for (int i = 0; i < m_UnlockCount; i++)
			{
				// The same one-shot check for unlocks, with a threshold of 1.01.
				if (m_UnlockSlots[i].parent.transform.localScale.x > 1.01 && m_UnlockAudioPlayed[i] == false)
				{
					Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_reward_zoomin");
					m_UnlockAudioPlayed[i] = true;
				}
			}

			if(m_UnlockCount == 1)
			{
				if (time > m_SingleUnlockFadeStart)
				{
					// Alpha fades in over m_SingleUnlockFadeDuration while scale shrinks from 0.4
					// to 0.1 over a fifth of that time. At time 1.76, alpha is 0.1 and scale is
					// 0.25.
					float unlock_anim = Mathf.Lerp(0.0f, 1.0f, (time - m_SingleUnlockFadeStart) / m_SingleUnlockFadeDuration);
					m_UnlockSlots[0].GetComponent<CanvasGroup>().alpha = unlock_anim;

					float scale = Mathf.Lerp(0.4f, 0.1f, (time - m_SingleUnlockFadeStart) / (m_SingleUnlockFadeDuration * .2f));
					m_UnlockSlots[0].localScale = new Vector3(scale, scale, scale);
				}
				else
				{
					m_UnlockSlots[0].GetComponent<CanvasGroup>().alpha = 0.0f;
				}
			}
		}
	}
	
	public void OnInfoClicked()
	{
		m_TxtNewUserLvl.text = "INFO";
	}

	public ParticleSystem m_ConfettiRight;
	public ParticleSystem m_ConfettiLeft;
	public Image m_Banner;
	public Text m_TxtNewUserLvl;
	public Text m_RewardsTitle;
	public Text m_UnlocksTitle;
	/// <summary>
	/// Slots are filled in list order.
	/// </summary>
	public List<Transform> m_RewardSlots = new List<Transform>();
	public List<Transform> m_UnlockSlots = new List<Transform>();

	private int m_RewardCount;
	private int m_UnlockCount;

	public List<listItem_GenericItem> m_RewardItems = new List<listItem_GenericItem>();
	public List<listItem_GenericItemNamed> m_UnlockItems = new List<listItem_GenericItemNamed>();
	
	public SkeletonAnimation m_SkeletonAnimation;

	private bool m_IsAnimating;
	public RectTransform sequenceNewGo;

	/// <summary>
	/// Seconds into track 0 over which the banner and title fade in.
	/// </summary>
	private float m_BannerFadeDuration = 0.6f;

	/// <summary>
	/// Time at which a lone unlock starts fading in, and the length of that fade.
	/// </summary>
	private float m_SingleUnlockFadeStart = 1.7f;
	private float m_SingleUnlockFadeDuration = 0.6f;

	private int m_NewLevel;
	private int m_CurrentLevel;

	private List<bool> m_RewardAudioPlayed = new List<bool>();
	public List<bool> m_UnlockAudioPlayed = new List<bool>();
}

/*
 * Plays the rank-up presentation for a character. Setup clones the character model under this
 * object, aims the rank-up camera at it, starts a white flash and spawns an effect. It then runs
 * AnimateStatsIn, which waits for the intro or a tap, slides in the stars and stats panel, and
 * finally starts a UI shake that Update plays out. While enabled, the village canvas's raycaster
 * is off so taps do not reach the village UI. Disabling restores it and hands the model back to
 * the hero collection camera.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using DG.Tweening;
using System.Collections;

public class RankupCameraController : MonoBehaviour {

	[SerializeField]
	Camera m_Camera;
	Character m_Char;
	GameObject m_Go;
	
	[SerializeField]
	RectTransform m_MenuStats;
	[SerializeField]
	subMenu_RankUpgrade m_RankupPopup;
	[SerializeField]
	GameObject m_CamHolder;
	[SerializeField]
	GameObject m_StarParent;
	[SerializeField]
	RankStars m_Stars;
	[SerializeField]
	Image m_WhiteFlash;
	[SerializeField]
	GameObject[] m_3DStars;
	GameObject m_TargetStarAnim;
	Vector3 m_StarParentOrigPos = Vector3.zero;
	/// <summary>
	/// Local offset the stars start from before tweening back to their position saved in Setup.
	/// </summary>
	Vector3 m_StarParentAnimPos = new Vector3(2.26f, 3.03f, -5.35f);
	public float m_WhiteFlashFadeTime;

	public float m_WaitForAnimTime = 5.1f;

	/// <summary>
	/// Remaining shake time in seconds; Update shakes only while this is above zero.
	/// </summary>
	float m_UIShakeVar1; //used to keep time
	/// <summary>
	/// Seconds elapsed since the shake began.
	/// </summary>
	float m_UIShakeVar2;
	[SerializeField]
	RectTransform m_UIShakeUIElement;
	Vector2 m_UIShakeUIOrigAnchoredPosition= Vector2.zero;

	Camera m_HeroCollectionCamera = null;

	public void Setup( GameObject aGo, Character c, Camera heroCollectionCamera)
	{
		m_HeroCollectionCamera = heroCollectionCamera;

		MenuModelLoader.SetupCamera(aGo, m_Camera);

		m_UIShakeUIOrigAnchoredPosition = m_UIShakeUIElement.anchoredPosition;
		
		m_Char = c;
		m_Go = Instantiate(aGo);
		m_Go.transform.parent = gameObject.transform;
		m_Go.transform.localPosition = Vector3.zero;
		m_Go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		// The clone sits at this object's origin, unscaled, turned 301 degrees about the vertical
		// axis.
		m_Go.transform.localEulerAngles = new Vector3(0, 301, 0);

		// Passing true includes inactive children, so every skinned renderer under the clone is
		// switched on.
		SkinnedMeshRenderer[] arr = m_Go.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		foreach (SkinnedMeshRenderer rend in arr)
		{
			rend.enabled = true;
		}

		StartCoroutine(AnimateStatsIn());

		StartUIFlash();

		m_StarParentOrigPos = m_StarParent.transform.localPosition;
		for( int i = 0; i < m_3DStars.Length; i++)
        {
			m_3DStars[i].SetActive(false);
        }

		if (FindObjectOfType<VillageEffects>() !=null)
        {
			Vector3 pos = m_Go.transform.position;
			VillageEffects.Get().InstantiateEffect(VillageEffects.EffectType.FX_Magic_RankUp, new Vector3( pos.x, pos.y, pos.z), Vector3.zero, 18);
		}

		// Shows the rank after the upgrade, one above the character's current rank, out of six
		// stars.
		m_Stars.SetStars(c.rank + 1, 6, false);
	}

	public void ButtonClose()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		StopAllCoroutines();
		// Destroying the object disables it, so OnDisable restores village input and the hero
		// collection camera.
		Destroy(gameObject);
	}

	void StartUIFlash()
    {
		m_WhiteFlash.gameObject.SetActive(true);
		m_WhiteFlash.color = new Color(1, 1, 1, 1);
		// Starts fully opaque white and fades alpha to zero over m_WhiteFlashFadeTime.
		m_WhiteFlash.DOColor(new Color(1, 1, 1, 0), m_WhiteFlashFadeTime);
	}

	void StartUIShake()
    {
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_character_rankup_rumble");
		m_UIShakeVar1 = 0.5f;
		m_UIShakeVar2 = 0; //Current Time
	}

	IEnumerator AnimateStatsIn()
	{
		float startTime = Time.time;

		DarkTonic.MasterAudio.PlaySoundResult summonedResults = Singleton<AudioManager>.Instance.PlaySound("ui_character_rankup");

		Animator childAnimator = null;
		// Waits up to m_WaitForAnimTime seconds, 5.1 by default. Holding the main mouse button or
		// a touch ends the wait early and fades the rank-up sound over two seconds.
		while (Time.time - startTime < m_WaitForAnimTime)
		{
			if (Input.GetMouseButton(0))
			{
				if (summonedResults.ActingVariation != null)
					summonedResults.ActingVariation.FadeOutNow(2.0f);
				break;
			}
			yield return null;
		}

		childAnimator = m_Go.GetComponentInChildren<Animator>();
		if (childAnimator != null)
		{
			childAnimator.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
		}

		m_RankupPopup.Setup(m_Char);

		m_StarParent.transform.localPosition = m_StarParentAnimPos;
		// Stars travel from the offset back to their saved position over 1.97 s, then the stats
		// panel slides over 0.65 s. Only then does StatsPopinFinish start the shake and the stats
		// animation.
		m_StarParent.transform.DOLocalMove(m_StarParentOrigPos, 1.97f).OnComplete(delegate {
			m_MenuStats.DOAnchorPos(new Vector2(-97.0f, -80), 0.65f).OnComplete(delegate {
				StatsPopinFinish();
			});
		});
		yield return null;
	}

	void StatsPopinFinish()
    {
		StartUIShake();
		m_RankupPopup.StartStatsAnim();
	}

	private void OnEnable()
	{
		if (VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>() != null)
        {
			VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>().GetComponent<GraphicRaycaster>().enabled = false;
        }
    }

	private void OnDisable()
	{
		if (VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>() != null)
        {
			VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>().GetComponent<GraphicRaycaster>().enabled = true;
        }

		//start the hero collection camera off work with its white flash effect
		if (VillageManager.TryGetMenu<menu_HeroCollections>() != null)
        {
			VillageManager.TryGetMenu<menu_HeroCollections>().StartWhiteFlash();
        }

		if (m_Go != null && m_HeroCollectionCamera != null)
        {
			//setup camera back to hero collections cam
			MenuModelLoader.SetupCamera(m_Go, m_HeroCollectionCamera);

		}

	}

    private void Update()
    {
		if( m_UIShakeVar1 > 0)
        {
			// For the first 0.15 s each frame's random offset adds to the last one. After that the
			// position is reset before each offset, so it jitters around the original.
			// Random.Range with ints gives offsets from -10 to 9 pixels.
			m_UIShakeVar2 = m_UIShakeVar2 + Time.deltaTime; //Add current time
			m_UIShakeVar1 -= Time.deltaTime;
			if (m_UIShakeVar2 > 0.15f)
			{
				m_UIShakeUIElement.anchoredPosition = m_UIShakeUIOrigAnchoredPosition;
			}
			m_UIShakeUIElement.anchoredPosition = new Vector2(m_UIShakeUIElement.anchoredPosition.x, m_UIShakeUIElement.anchoredPosition.y + Random.Range(-10, 10));
			// Once the 0.5 s set by StartUIShake runs out, the element snaps back to the position
			// recorded in Setup.
			if (m_UIShakeVar1 <= 0)
			{
				m_UIShakeUIElement.anchoredPosition = m_UIShakeUIOrigAnchoredPosition;
			}
		}


	}
}

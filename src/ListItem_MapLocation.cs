/*
 * Shows one map location in a list. Setup fills the name and level texts, loads and instantiates
 * the island prefab under m_IslandParent, and caches the island's SkeletonGraphic. SetDarkened is
 * the switch for the locked look: it freezes and blackens the island skeleton, then calls Lock or
 * Unlock, which toggle the lock image and loop the "Locked" or "Unlocked" animation on track 0.
 * PlayUnlockAnim runs a timed coroutine through these same calls and then clears the static
 * menu_Map.s_PlayingIslandUnlockSequence flag.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

[System.Serializable]
public class ListItem_MapLocation : MonoBehaviour 
{
	[SerializeField]
	private UnityEngine.UI.Text m_NameText;

	[SerializeField]
	private UnityEngine.UI.Text m_LevelText;

    [SerializeField]
    private UnityEngine.UI.Text m_ProgressText;

    [SerializeField]
    private UnityEngine.UI.Image m_ProgressBar;

    [SerializeField]
    private UnityEngine.UI.Image m_LockedImage;

    [SerializeField]
    private Transform m_IslandParent;

    //Island Locking

    [SerializeField]
    private SkeletonGraphic unlockSkeletonGraphic;

    [SerializeField]
    private UnityEngine.UI.Image[] m_StarImages = new UnityEngine.UI.Image[0];

    /// <summary>
    /// Stored so that a SetDarkened call made before Setup still takes effect once the island
    /// exists.
    /// </summary>
    private bool m_Darkened = false;

    private SkeletonGraphic islandSkeletonGraphic;


    public void Setup(menu_Map.MapLocation mapLocation)
	{
		m_NameText.text = mapLocation.m_LocationName.ToUpper();
		// If the localized term reads "Level" and the requirement is 10, this gives "  LEVEL
		// 10+"; the padding spaces are part of the text.
		m_LevelText.text = "  " + I2.Loc.ScriptLocalization.TXT_UI_Generic_Level.ToUpper() +"  " +  mapLocation.m_LevelRequirement + "+";

        string prefabName = mapLocation.m_IslandPrefabName;
        this.name = "ListItem_" + mapLocation.m_IslandPrefabName;

        var prefab = DMBundleUtil.LoadAsset<GameObject>(prefabName);

        
        if (prefab != null)
        {
            var island = GameObject.Instantiate(prefab);

            // Parenting with worldPositionStays false and then resetting position, rotation and
            // scale centres the island in m_IslandParent at unit scale.
            island.transform.SetParent(m_IslandParent, false);
            island.transform.localPosition = Vector3.zero;
            island.transform.localRotation = Quaternion.identity;
            island.transform.localScale = Vector3.one;

            islandSkeletonGraphic = island.GetComponentInChildren<SkeletonGraphic>();

            // Applies the stored flag now that the skeleton is known. If the prefab is missing,
            // islandSkeletonGraphic stays null and SetDarkened only records the flag.
            SetDarkened(m_Darkened);
        }
        else
        {
            Debug.LogError(string.Format("prefab not found: {0}", prefabName));
        }
    }

    private void OnDisabled()
    {
        unlockSkeletonGraphic = null;
        islandSkeletonGraphic = null;
    }

	public void FillStars(float amount)
	{
		for (int i = 0; i < m_StarImages.Length; i++)
		{
			// Each star shows the part of amount above its own index. For three stars, an amount
			// of 2.5 gives fills of 1, 1 and 0.5, and an amount of 0 or less leaves all of them
			// empty.
			m_StarImages[i].fillAmount = Mathf.Clamp01(amount - i);
		}
	}

	public void SetParticleEffectsActive(bool active)
	{
		var particles = GetComponentsInChildren<ParticleSystem>();

		for (int i = 0; i < particles.Length; i++)
		{
			var effect = particles[i];

			if (active)
			{
				effect.Play();
			}
			else
			{
				effect.Pause();
			}
		}
	}

    public void PlayUnlockAnim()
    {
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_world_unlock");
        StartCoroutine(unlockGraphicSequence());
    }

    public void SetDarkened(bool darkened)
    {
        m_Darkened = darkened;
        if (islandSkeletonGraphic != null)
        {
            // A darkened island is frozen and tinted black; undarkening restores white and lets
            // the animation run again.
            islandSkeletonGraphic.freeze = darkened;
            islandSkeletonGraphic.color = darkened ? Color.black : Color.white;

            if (darkened)
                Lock();
            else
                Unlock();
        }
    }

    IEnumerator unlockGraphicSequence()
    {
        // Lock hides the unlock graphic, so the graphic is shown only after darkening. One second
        // later, Unlock hides it again; the whole sequence lasts about 1.4 seconds.
        SetDarkened(true);
        unlockSkeletonGraphic.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        SetDarkened(false);
        yield return new WaitForSeconds(.4f);
        menu_Map.s_PlayingIslandUnlockSequence = false;
        yield return null;
    }

    public void Lock()
    {
        m_LockedImage.gameObject.SetActive(true);
        unlockSkeletonGraphic.gameObject.SetActive(false);

        // Loops "Locked" on track 0 of the first SkeletonGraphic found under m_IslandParent, if
        // there is one.
        SkeletonGraphic unlockedGraphic = m_IslandParent.GetComponentInChildren<SkeletonGraphic>();
        if (unlockedGraphic != null)
        {
            unlockedGraphic.AnimationState.SetAnimation(0, "Locked", true);
        }
    }

    public void Unlock()
    {
        m_LockedImage.gameObject.SetActive(false);
        unlockSkeletonGraphic.gameObject.SetActive(false);

        SkeletonGraphic unlockedGraphic = m_IslandParent.GetComponentInChildren<SkeletonGraphic>();
        if (unlockedGraphic != null)
        {
            unlockedGraphic.AnimationState.SetAnimation(0, "Unlocked", true);
        }
    }

}

/*
 * Drives the hero profile screen for one owned hero at a time. It shows the hero's details,
 * rank-up cost and token progress, exp bar and a 3D model that is loaded from an asset bundle
 * after a short delay. Setup is the entry point and funnels into HeroSelected, which rebuilds
 * every display from the current user data. Update counts down the model-load delay, places the
 * model and fires queued scrolling texts. Exp potions are counted locally and sent to the server
 * in one batch. ExpAnimationCompleted then waits for the model and that reply before calling Setup
 * again. MoveAnchor subscribes to pet, unit and currency events once per enable, and OnDisable
 * removes them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using I2.Loc;
using UnityEngine.UI;
using Core;
using Spine.Unity;
using DG.Tweening;

public class menu_HeroCollections : GameMenu, IGameMenu
{
    /// <summary>
    /// Instance of the placed hero model, null while it is loading. RankUpSequence and
    /// ExpAnimationCompletedSequence wait until this becomes non-null.
    /// </summary>
    private GameObject m_ModelObj;
    public int m_currentSelectedSkillID = -10;

    [SerializeField]
    private ZoopAnimation m_LoadingSpinner;

    [SerializeField]
    private RectTransform m_GyroscopeTouchZone;

    /// <summary>
    /// Unit IDs in display order, built by GetSortedUnitIDs. Setup rebuilds it only on request or
    /// when null. HeroSelected finds the selected hero's position here, and next/previous
    /// navigation wraps around it.
    /// </summary>
    private List<int> m_UnitIDList;

    [SerializeField]
    private GameObject m_PanelMain;

    [SerializeField]
    private RectTransform selectedHeroAvatar;

    [SerializeField]
    private RectTransform heroLevelFXAnchor;

    [SerializeField]
    private subMenu_HeroSkills m_submenu_Skills;

    [SerializeField]
    private subMenu_HeroStats m_submenuStats;

    [SerializeField]
    private Image m_WhiteFlash;

    [SerializeField] private Text m_TxtRankupCurrencyCost;
    [SerializeField] private GameObject m_RankupCurrencyIcon;
    [SerializeField] private GameObject[] m_FullyRankedUpTexts;
    [SerializeField] private GameObject m_FullyRankedUpGlow;
    
    [SerializeField]
    private menu_ExpItems m_ExpItemMenu;

    [SerializeField]
    private submenu_Pets m_submenu_Pets;

    [SerializeField]
    private submenu_HeroCollectionBottomBar m_BottomBar;

    [SerializeField]
    private menu_HeroFriends m_submenuHeroFriends;

    [SerializeField]
    private Button m_expButton;

    [SerializeField]
    private Text txtHeroClass;

    [SerializeField]
    private Text txtHeroName;

    [SerializeField]
    private Text txtHeroPieces;

    [SerializeField]
    private Text txtOvr;

    [SerializeField]
    private Text txtStory;

    [SerializeField]
    private Text txtLvl;

    [SerializeField]
    private Text txtRole;

    [SerializeField]
    private Text txtRarity;

    [SerializeField]
    private Text txtProperty;

    [SerializeField]
    private Text txtRace;

    [SerializeField]
    private Text txtExp;

    [SerializeField]
    private GameObject m_frameHero;

    [SerializeField]
    private Image m_fxExpReady;

    [SerializeField]
    private TooltipButton m_HeroPropertyTooltip;

    [SerializeField]
    private SpriteSwapper m_heroPropertyImage1;

    [SerializeField]
    private RewardXPBar m_ExpBar;

    [SerializeField]
    private ProgressBarBehaviour m_RankBar;

    /// <summary>
    /// One profile tab. SetMenuState highlights the tab at array index m - 1, so the array must
    /// list the tabs in MenuState order starting at PROFILE.
    /// </summary>
    [System.Serializable]
    public class HeroCollectionTab
    {
        public Button m_Button;
        public string m_Name;
        public Image m_Icon;
        public Image m_BG;
        public Text m_Txt;
        public Canvas m_Canvas;
    }

    [SerializeField]
    private HeroCollectionTab[] m_Tabs;

    public Button m_ButtonRankup;

    [SerializeField]
    private GameObject m_LeftHeroButton;

    [SerializeField]
    private GameObject m_RightHeroButton;

    [SerializeField]
    private GameObject m_BackButton;

    [SerializeField]
    private submenu_LevelUp m_submenuLevelUp;

    [SerializeField]
    private RarityBanner m_RarityBanner;

    [SerializeField]
    private listItem_HeroPiece m_HeroPiece;

    /// <summary>
    /// The values arrive from UI buttons as ints in SetMenuState. NONE (0) highlights no tab and
    /// hides every submenu. Each other value maps to tab index value - 1.
    /// </summary>
    public enum MenuState
    {
        NONE = 0,
        PROFILE,
        STATS,
        SKILLS,
        FRIENDS,
        PETS
    }
    MenuState m_currentMenuState = MenuState.PROFILE;

    public Character m_SelectedUnit = null;
    /// <summary>
    /// HeroSelected resets this to false, and SetupCurrencyCosts sets it true when the hero can
    /// rank up. SetMenuState uses it to restore the rank-up effects on the PROFILE tab, and
    /// SetRankupButtonState greys the button when it is false.
    /// </summary>
    private bool m_SelectedUnitRankUpAvailable = false;
    /// <summary>
    /// -1 means no position is known. OnDisable resets it to -1.
    /// </summary>
    private int m_CurrentUnitIDListIndex = -1;

    /// <summary>
    /// Snapshot of the selected hero taken in HeroSelected. The rank lets a later re-selection of
    /// the same hero detect a rank increase. UseExpPotion advances the exp locally before the
    /// server confirms.
    /// </summary>
    int m_CurrentUnitExp = 0;
    int m_CurrentUnitRank = 0;
    int m_CurrentUnitSkillCount = 0;
    int m_CurrentLvl = 1;
    public GameObject m_FxRankupButton;
    public GameObject m_FxRankupAura;
    public SkeletonGraphic m_FxOutroRankup;
    public UnityEngine.Material[] m_RankupButtonMatList;
    public bool rankupTutDone = false;

    private bool m_BackPressed = false;
    public bool m_GoingToStore = false;

    /// <summary>
    /// Set by Button_Rankup to block repeat presses and to keep Setup from hiding the small loader.
    /// RankUpSequence clears it.
    /// </summary>
    private bool m_WaitingForRankUpResponse = false;

    /// <summary>
    /// While non-null, Setup returns immediately and Update hides the navigation and back buttons.
    /// HeroSelected stops the coroutine it refers to.
    /// </summary>
    Coroutine m_LevelUpCoroutine = null;

    /// <summary>
    /// Async bundle load for the selected hero's model. Null means no request has been made yet.
    /// Update creates it once m_LoadingTimer runs out. Changing hero, going back and closing the
    /// menu each unload it.
    /// </summary>
    private BundleAssetHandle<GameObject> m_ModelHandle;

    /// <summary>
    /// A pending scrolling text and the seconds left before Update spawns it.
    /// </summary>
    private class TextScrollQueueEvent
    {
        public float timeTillFire;
        public int txtSize;
        public string txt;

        public TextScrollQueueEvent(float timeTillFire, int txtSize, string txt)
        {
            this.timeTillFire = timeTillFire;
            this.txtSize = txtSize;
            this.txt = txt;
        }
    }

    List<TextScrollQueueEvent> m_TextScrollQueue = new List<TextScrollQueueEvent>();

    private static readonly int MAX_LOADED_UNITS = 5;
    /// <summary>
    /// Each hero change resets m_LoadingTimer to this value and drops any pending handle. Stepping
    /// through heroes faster than 0.33 s therefore requests no model for the heroes passed over.
    /// </summary>
    private static readonly float TIME_UNTIL_MODEL_LOADS = 0.33f;
    /// <summary>
    /// A value of zero or below means there is no countdown; -1 is the reset value.
    /// </summary>
    private float m_LoadingTimer = -1f;

    Dictionary<int, AssetBundles.AssetBundleLoadAssetOperation> unitIDModelLoadOps = new Dictionary<int, AssetBundles.AssetBundleLoadAssetOperation>();

    Dictionary<int, GameObject> unitIDModelPrefabs = new Dictionary<int, GameObject>();

    public bool IsSkillMenuOpen()
    {
        return m_submenu_Skills.isActiveAndEnabled;
    }

    public bool IsXPItemMenuOpen()
    {
        return m_ExpItemMenu.isActiveAndEnabled;
    }

    public void SetPanelMainVisible(bool b)
    {
        m_PanelMain.SetActive(b);
    }

    /// <summary>
    /// Refreshes the screen from current user data. It does nothing while the exp bar animates or
    /// the level-up coroutine runs, so a refresh cannot cut into those sequences. With the default
    /// forceSelectUnitID of -10 and a hero already selected, it re-reads that hero from
    /// BlitzHelper.currentUser.units. HeroSelected then compares the fresh record against its
    /// snapshot. A positive forceSelectUnitID selects that unit instead. With neither, no hero is
    /// selected.
    /// </summary>
    public void Setup(bool regenerateIDList = false, int forceSelectUnitID = -10)
	{
        if (m_ExpBar.IsAnimating() || m_LevelUpCoroutine != null)
        {
            return;
        }

        if (regenerateIDList || m_UnitIDList == null)
		{
			m_UnitIDList = GetSortedUnitIDs();
        }

        if (m_currentMenuState != MenuState.PROFILE)
        {
            HideFx();
        }

        VillageManager.Instance.SetBottomVisible(false);

        // A pending rank-up keeps its loader visible until RankUpSequence hides it.
        if (m_WaitingForRankUpResponse == false)
        {
            LoadingManager.Instance.HideSmallLoad();
        }

        if (forceSelectUnitID <= 0 && m_SelectedUnit != null)
        {
            HeroSelected(BlitzHelper.currentUser.units[m_SelectedUnit.unitID]);
        }
        else if (forceSelectUnitID > 0)
        {
            HeroSelected(BlitzHelper.currentUser.units[forceSelectUnitID]);
        }

        // The tutorials are chained. The pets tutorial is only reached from the level-up
        // tutorial's callback, and each step requires the player level to be strictly above that
        // feature's unlock level.
        DB.StoryDB.DoTutorialStoryIfNotDone("Hero Profile", () => 
        {
            if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("hero level up"))
            {
                DB.StoryDB.DoTutorialStoryIfNotDone("Hero Level Up", () =>
                {
                    if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("pets"))
                    {
                        DB.StoryDB.DoTutorialStoryIfNotDone("Hero Profile Pets Unlocked");
                    }
                });
            }
        });

        // MoveAnchor also subscribes to pet, unit and currency updates, so it is gated to run once
        // per enable through m_AnchorMoved.
        if (!m_AnchorMoved)
            MoveAnchor();
    }

	/// <summary>
	/// Snaps the flash image to opaque white and tweens its alpha to 0 over 1.2 seconds. The object
	/// is left active.
	/// </summary>
	public void StartWhiteFlash()
	{
		m_WhiteFlash.gameObject.SetActive(true);
		m_WhiteFlash.color = new Color(1,1,1,1f);
		m_WhiteFlash.DOColor(new Color(1, 1, 1, 0f), 1.2f);
	}

	public SpriteSwapper m_rarityGem;
	public GameObject m_RarityTooltip;
	public GameObject m_RarityPopup;
	public List<Sprite> m_SpriteRarities;

    public void DisplayRarityTooltip()
    {
    }

    /// <summary>
    /// Central refresh for one hero. The order matters. It stops any level-up coroutine and finds
    /// the list index. It decides whether this is the same hero as before, then resets the effects
    /// and rank-up availability, and only then overwrites the snapshot fields. Re-selecting the
    /// same hero keeps its model. A different hero destroys the model and restarts the load delay.
    /// </summary>
    public void HeroSelected(Character character)
    {
        if (m_LevelUpCoroutine != null)
        {
            StopCoroutine(m_LevelUpCoroutine);
            m_LevelUpCoroutine = null;
        }

        AlertManager.Unnotify(character.unitID, AlertManager.AlertType.New, AlertManager.AlertCategory.Hero);

        NotificationHandler.SetAssociatedID(gameObject, AlertManager.AlertCategory.Awaken, character.unitID);

        //update index based on found character
        for (int i = 0; i < m_UnitIDList.Count; ++i)
        {
            if (character.unitID == m_UnitIDList[i])
            {
                m_CurrentUnitIDListIndex = i;
            }
        }

        //destroy the current hero's avatar if need be
        if (selectedHeroAvatar != null)
            Destroy(selectedHeroAvatar.gameObject);

		bool isSameHero = false;

        if (m_SelectedUnit != null && m_SelectedUnit.unitID == character.unitID)
        {
            isSameHero = true;
        }

        //stop fx for previous character
        m_FxRankupAura.SetActive(false);
        m_FxRankupButton.SetActive(false);
        m_FxOutroRankup.gameObject.SetActive(false);
        m_SelectedUnitRankUpAvailable = false;


        // set up bottom bar
        m_BottomBar.Setup(character);
     
        // m_CurrentUnitRank still holds the previous snapshot here because it is overwritten
        // further down. For example, a snapshot of rank 2 and fresh data of rank 3 for the same
        // hero starts RankUpSequence.
        if(isSameHero && character.rank > m_CurrentUnitRank)
        {
            StartCoroutine(RankUpSequence(character));
        }

        txtLvl.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + character.level;

        m_ExpBar.ShowExp(character); // we don't animate unless we come form some animated event

        m_SelectedUnit = character;

        m_CurrentUnitExp = m_SelectedUnit.displayExp;
        m_CurrentUnitRank = m_SelectedUnit.rank;
        m_CurrentLvl = m_SelectedUnit.level;
        m_CurrentUnitSkillCount = m_SelectedUnit.skills.Count;

        // skill point number and image rarity
        if(!m_SelectedUnit.isMaxRank)
            m_rarityGem.SetSprite(m_SpriteRarities[m_SelectedUnit.rarity - 1].name, false);
        else
            m_rarityGem.SetSprite(m_SpriteRarities[m_SelectedUnit.rarity].name, false);

        // character details
        txtStory.text = character.localizedStory;
        // The rarity text field shows the hero's maxLevel.
        txtRarity.text = character.maxLevel.ToString();
        txtRole.text = character.role;

        txtHeroName.text = character.localizedDisplayName?.ToUpper();
        txtHeroClass.text = character.localizedName?.ToUpper();

        m_heroPropertyImage1.gameObject.SetActive(true);
        // A null affinity leaves the text empty and hides the affinity icon.
        txtProperty.text = m_SelectedUnit.localizedAffinity != null ? m_SelectedUnit.localizedAffinity : Str.EMPTY;
        m_HeroPropertyTooltip.SetTooltip(m_SelectedUnit.affinity);
        if (m_SelectedUnit.affinity != null)
        {
            m_heroPropertyImage1.SetSprite(m_SelectedUnit.affinityImage);
        }
        else
            m_heroPropertyImage1.gameObject.SetActive(false);
        if (txtRace != null && !string.IsNullOrEmpty(m_SelectedUnit.localizedRace))
        {
            txtRace.text = m_SelectedUnit.localizedRace;        
        }

        // Must run after m_SelectedUnitRankUpAvailable is reset above and before
        // SetRankupButtonState reads it.
        SetupCurrencyCosts();
        m_HeroPiece.Setup((GSCharacter)character, 1);
 
        m_RarityBanner.Initialize(character);
	
		UpdatePower();

		if (!isSameHero)
		{
            // Destroy the model if it exists
            if (m_ModelObj != null)
            {
                Destroy(m_ModelObj);
                m_ModelObj = null;
            }

            // Make it wait a bit to actually load
            m_LoadingTimer = TIME_UNTIL_MODEL_LOADS;

            if (m_ModelHandle != null)
            {
                m_ModelHandle.Unload();
                m_ModelHandle = null;
            }
        }

        CheckAddExpAvailable();
        // Re-applying the current tab passes the new hero to whichever submenu is open.
        SetMenuState((int)m_currentMenuState);
        SetRankupButtonState();

    }

    /// <summary>
    /// Also runs when the intro tutorial ends. At max rank it overwrites the token text that
    /// SetupCurrencyCosts wrote.
    /// </summary>
    private void SetRankupButtonState()
    {      
        m_ButtonRankup.GetComponent<UIDesaturater>().SetGreyscaled(!m_SelectedUnitRankUpAvailable);

        // last tweaks, if max rank
        if(m_SelectedUnit.isMaxRank)
            txtHeroPieces.text = ScriptLocalization.TXT_SCRIPTS_Heroes_MaxRank.ToUpper();
    }

    /// <summary>
    /// Cached in Awake. It is restored while a coin cost exists and replaced by white once the hero
    /// is fully ranked.
    /// </summary>
    private Color m_DefaultRankUpButtonColor;
    private Image m_RankUpButtonImage;

    /// <summary>
    /// A null cost from GSCharacterRankUp is treated as max rank. A missing coin cost hides the
    /// cost text and shows the fully-ranked glow and texts. Token progress shows owned over
    /// required. For example, 30 tokens against a quantity of 50 gives "30 / 50" and a fill of 0.6.
    /// With no token entry in the user's items it shows "0 / 50" and a fill of 0. Currency update
    /// events call this again.
    /// </summary>
    private void SetupCurrencyCosts()
    {
        GSCharacterRankUp rankupCosts = GSCharacterRankUp.GetRankUpCosts(m_SelectedUnit);
        int? coinCost = rankupCosts?.coinCost;
        m_RankupCurrencyIcon.SetActive(coinCost != null);
        if (coinCost != null)
        {
            m_TxtRankupCurrencyCost.gameObject.SetActive(true);
            m_FullyRankedUpGlow.SetActive(false);
            m_TxtRankupCurrencyCost.text = coinCost.Value.ToString();
            // The cost turns the out-of-resources colour when the user cannot afford it. The false
            // argument is the same one Button_Rankup replaces with true.
            m_TxtRankupCurrencyCost.color =
                BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, coinCost.Value, false)
                    ? Color.white
                    : ColorConstants.outOfResources;
            m_RankUpButtonImage.color = m_DefaultRankUpButtonColor;
            foreach (var go in m_FullyRankedUpTexts)
            {
                if (go != null)
                {
                    go.SetActive(false);
                }
            }
        }
        else
        {
            m_TxtRankupCurrencyCost.gameObject.SetActive(false);
            m_FullyRankedUpGlow.SetActive(true);
            m_RankUpButtonImage.color = Color.white;
            foreach (var go in m_FullyRankedUpTexts)
            {
                if (go != null)
                {
                    go.SetActive(true);
                }
            }
        }

        if (rankupCosts != null && BlitzHelper.currentUser.items.ContainsKey(m_SelectedUnit.tokenItemID))
        {
            txtHeroPieces.text = BlitzHelper.currentUser.items[m_SelectedUnit.tokenItemID] + " / " + rankupCosts.tokenQuantity;
            var fill = (float)BlitzHelper.currentUser.items[m_SelectedUnit.tokenItemID] / rankupCosts.tokenQuantity;
            m_RankBar.SetCurrentFill(fill);
            if (m_SelectedUnit.canRankUp)
            {
                // The rank-up effects only appear on the PROFILE tab. SetMenuState shows them
                // later from m_SelectedUnitRankUpAvailable when the player returns there.
                if (m_currentMenuState == MenuState.PROFILE)
                {
                    m_FxRankupAura.SetActive(true);
                    m_FxRankupButton.SetActive(true);
                }

                m_SelectedUnitRankUpAvailable = true;
                if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("hero rank up"))
                {
                    DB.StoryDB.DoTutorialStoryIfNotDone("Hero Max Level");
                }
            }
        }
        else if (rankupCosts == null)
        {
            // max rank
            m_RankBar.SetCurrentFill(1);
        }
        else
        {
            m_RankBar.SetCurrentFill(0);
            txtHeroPieces.text = 0 + " / " + (rankupCosts?.tokenQuantity.ToString() ?? "?");
        }

        // A missing coin cost falls back to int.MaxValue for this check. The result is also stored
        // as the text's base colour through UITintable.
        var hasEnoughCoins =
            BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, coinCost ?? int.MaxValue, false);
        UITintable.SetBaseColor(m_TxtRankupCurrencyCost, hasEnoughCoins ? Color.white : ColorConstants.outOfResources);
    }

    /// <summary>
    /// Started by HeroSelected when the same hero comes back with a higher rank. It waits for the
    /// model, because the rank-up camera animation is set up on m_ModelObj. Then it clears the
    /// pending flag and loader and plays the effect 2 units below the model anchor. It also plays
    /// the buff animation and the rank-up text, and spawns the RankupAnim prefab from Resources.
    /// </summary>
    IEnumerator RankUpSequence(Character character)
    {
        while (m_ModelObj == null)
        {
            yield return null;
        }
        
        m_WaitingForRankUpResponse = false;
        LoadingManager.Instance.HideSmallLoad();
        
        Vector3 aPos = VillageManager.Instance.m_HeroModelAnchor.position;
        VillageEffects.Get().InstantiateEffect(VillageEffects.EffectType.rankUp, new Vector3(aPos.x, aPos.y - 2f, aPos.z), default, 5f);
        PlayCharacterBuffAnim();
        VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.rankUpSmall, txtHeroPieces.rectTransform, default, 5f);
        AddToScrollingTextQueue(ScriptLocalization.TXT_SCRIPTS_Heroes_RankUp.ToUpper(), 52);

        GameObject go = Instantiate(Resources.Load("VillageAnims/RankupAnim") as GameObject);
        go.GetComponent<RankupCameraController>().Setup(m_ModelObj, character, GetComponentInParent<Canvas>().worldCamera);
        rankupTutDone = true;
    }

    /// <summary>
    /// Called from Update once the bundle load is done. On screens with aspect 2 or wider, for
    /// example 2400x1080 at about 2.22, the model is shifted 1.7 units left. The model is turned
    /// -30 degrees about Y.
    /// </summary>
    void PlaceModel(GameObject prefab, Character character)
    {
        int classID = character.classID;
        Vector3 posOffset = Vector3.zero;
        float scale = 1;
        if (Camera.main.aspect >= 2)
        {
            posOffset = Vector3.left * 1.7f;
        }

        GameObject go = MenuModelLoader.SetupPrefab(prefab, character.classID,
            VillageManager.Instance.m_HeroModelAnchor.transform, posOffset, Quaternion.Euler(0f, -30f, 0f), scale,
            GetComponentInParent<Canvas>().worldCamera, gameObject);
        
        if (go != null && this.gameObject != null)
        {
            // Only one model is kept: any model already placed is destroyed before the new one
            // replaces it.
            if (null != m_ModelObj)
            {
                Debug.LogError("GWAR GWAR GWAR");
                // This can ONLY happen in rare cases in the editor, when Unity leaks and stacks icons
                // Workaround: Nuke the extra icon
                Destroy(m_ModelObj);
            }

            m_ModelObj = go;

            // The model is made draggable within the touch zone and tappable through the canvas
            // camera with its class ID. Its particle renderers are moved 5 sorting steps back.
            m_ModelObj.AddComponent<Gyroscope>().m_DraggableArea = m_GyroscopeTouchZone;
            var atr = m_ModelObj.AddComponent<AnimatorTapTriggering>();
            atr.m_Camera = GetComponentInParent<Canvas>().worldCamera;
            atr.m_ClassID = classID;

            var particleSystems = m_ModelObj.GetComponentsInChildren<ParticleSystemRenderer>(true);
            foreach (ParticleSystemRenderer ps in particleSystems)
            {
                ps.sortingOrder -= 5;
            }
        }
    }

	/// <summary>
	/// Returns to the PROFILE tab, which also hides every submenu.
	/// </summary>
	public void SubmenuClosed()
	{
		SetMenuState((int)MenuState.PROFILE);
	}

	/// <summary>
	/// Re-applies the current tab, running its setup with the selected hero again.
	/// </summary>
	public void ResetMenuState()
	{
		SetMenuState((int)m_currentMenuState);
	}

    /// <summary>
    /// The level cap is rank × 10. level / 10 &gt;= rank blocks the menu: at rank 3, level 30 gives
    /// 3 and is blocked, while level 29 gives 2 and opens it. UseExpPotion is passed to the menu as
    /// its callback.
    /// </summary>
    public void ButtonTemp_Exp()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        
        if (m_SelectedUnit != null && (m_SelectedUnit.level / 10) >= m_SelectedUnit.rank)
        {
            Tooltip.Get().OpenTooltip("MaxHeroLevel");
            return;
        }

        m_ExpItemMenu.gameObject.SetActive(true);
        m_ExpItemMenu.Setup(m_SelectedUnit, UseExpPotion);
    }

    /// <summary>
    /// Checks run in order: pending request, max rank (null cost), tokens, then coins. Nothing here
    /// applies the rank. HeroSelected starts RankUpSequence once the same hero is re-selected with
    /// a higher rank, and that sequence clears m_WaitingForRankUpResponse.
    /// </summary>
    public void Button_Rankup()
    {
        if (m_WaitingForRankUpResponse)
        {
            return;
        }

        GSCharacterRankUp rankupCosts = GSCharacterRankUp.GetRankUpCosts(m_SelectedUnit);
        if (rankupCosts == null)
        {
            Tooltip.Get().OpenTooltip("MaxRarity");
            return;
        }

        bool hasSufficientTokens = BlitzHelper.currentUser.items.ContainsKey(m_SelectedUnit.tokenItemID) &&
                                   BlitzHelper.currentUser.items[m_SelectedUnit.tokenItemID] >= rankupCosts.tokenQuantity;

        if (rankupCosts != null && !hasSufficientTokens)
        {
            Tooltip.Get().OpenTooltip("NeedHeroToken");
            return;
        }

        if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, rankupCosts.coinCost, true))
        {
            return;
        }

        HideFx();
        m_FxOutroRankup.gameObject.SetActive(true);
        m_FxOutroRankup.AnimationState.SetAnimation(0, "Outro_Button_FX", false);
        m_WaitingForRankUpResponse = true;
        LoadingManager.Instance.ShowSmallLoad(1);
        ServerManager.Instance.SendMSG_rankupUnit(m_SelectedUnit.unitID);
    }

    public void Button_petCollection()
    {
        OpenPetCollection();
    }

    public void Button_herodex()
    {
        CloseMenu();
    }

    public void OpenPetCollection()
    {
        m_submenu_Pets.Setup(m_SelectedUnit);
    }

	/// <summary>
	/// Ignored during the intro tutorial. The exp item menu is closed so it cannot act on the
	/// previous hero.
	/// </summary>
	public void ButtonNextHero()
	{
		if (IntroTutorialManager.isTutorial)
			return;

        int nextID = GetNextSortedHeroIndex();
        m_ExpItemMenu.gameObject.SetActive(false);
        HeroSelected(BlitzHelper.currentUser.units[m_UnitIDList[nextID]]);
    }

	public void ButtonPrevHero()
	{
		if (IntroTutorialManager.isTutorial)
			return;

        int prevID = GetPreviousSortedHeroIndex();
        m_ExpItemMenu.gameObject.SetActive(false);
        HeroSelected(BlitzHelper.currentUser.units[m_UnitIDList[prevID]]);
    }

    public void ButtonRarityTooltip()
    {
        ZoopAnimation.StartZoop(m_RarityTooltip, true);
    }

    public void ButtonRarityPopup()
    {
        ZoopAnimation.StartZoop(m_RarityPopup, true);
    }

    /// <summary>
    /// Tears down the model and any pending load the same way as OnMenuClose, then opens the hero
    /// grid and runs its Setup.
    /// </summary>
    public void BackPressed()
    {
		m_BackPressed = true;

        SetSubmenusActive(MenuState.NONE);

        if (m_ModelObj != null)
        {
            Destroy(m_ModelObj);
            m_ModelObj = null;
        }

        // -1 stops the countdown.
        m_LoadingTimer = -1f;

        if (m_ModelHandle != null)
        {
            m_ModelHandle.Unload();
            m_ModelHandle = null;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);

        VillageManager.Instance.OpenMenu<menu_HeroGrid>(VillageManager.MenuType.Menu_HeroGrid, delegate (menu_HeroGrid menu)
        {
            menu.Setup();
        });
    }

    /// <summary>
    /// Hides all submenus, destroys the model, cancels any pending load and shows the village
    /// bottom bar again.
    /// </summary>
    public override void OnMenuClose()
    {
		VillageManager.Instance.SetBottomVisible(true);

        SetSubmenusActive(MenuState.NONE);

        if (m_ModelObj != null)
        {
            Destroy(m_ModelObj);
            m_ModelObj = null;
        }

        m_LoadingTimer = -1f;

        if (m_ModelHandle != null)
        {
            m_ModelHandle.Unload();
            m_ModelHandle = null;
        }
    }

	/// <summary>
	/// Plays confetti at half the collider height above the model anchor. It does nothing when no
	/// CapsuleCollider is found under the anchor. UseExpPotion calls this for every potion.
	/// </summary>
	public void PlayChangeEffect()
	{
        Vector3 aPos = VillageManager.Instance.m_HeroModelAnchor.position;
        CapsuleCollider collider = VillageManager.Instance.m_HeroModelAnchor.GetComponentInChildren<CapsuleCollider>();
        if(collider == null)
        {
            return;
        }

        VillageEffects.Get().InstantiateEffect(VillageEffects.EffectType.confetti, new Vector3(aPos.x, aPos.y + collider.height / 2, aPos.z), default, 5f);
    }

    //-- OPEN PET MENU: Main Panel --//
    public void OpenPetInfoMenu(Pet pet)
    {
        m_submenu_Pets.petInfo.Setup(pet, BlitzHelper.currentUser.units[m_SelectedUnit.unitID]);
    }

    public void DeselectSelectedPet()
    {
        m_submenu_Pets.DeselectSelectedPet();
    }
    //-- OPEN PET MENU: Main Panel --//

    // Discern where the hero anchor is relative to the UI screen space.
    private void MoveAnchor()
	{
        Canvas panelCanvas = GetComponentInParent<Canvas>();
        Camera c = panelCanvas.worldCamera;

        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);


        var panelZone = m_GyroscopeTouchZone.ScreenRectForRectTransform();

        Vector3 worldCenter = c.ScreenToWorldPoint(new Vector3(panelZone.center.x, panelZone.center.y, 30f));
        var oldLocalPos = VillageManager.Instance.m_HeroModelAnchor.transform.localPosition;
        VillageManager.Instance.m_HeroModelAnchor.transform.position = worldCenter;

        oldLocalPos.x = VillageManager.Instance.m_HeroModelAnchor.transform.localPosition.x;
        VillageManager.Instance.m_HeroModelAnchor.transform.localPosition = oldLocalPos;

        PetManager.OnAnyUpdate += PetsUpdated;
        UnitManager.OnUnitsUpdate += UnitsUpdated;
        CurrencyManager.OnCurrencyUpdate += CurrencyUpdated;

        m_AnchorMoved = true;
    }

    /// <summary>
    /// Caches the rank-up button's first child Image and its colour. SetupCurrencyCosts needs both,
    /// so this must run before any hero is selected.
    /// </summary>
    private void Awake()
    {
        m_RankUpButtonImage = m_ButtonRankup.transform.GetChild(0).GetComponent<Image>();
        m_DefaultRankUpButtonColor = m_RankUpButtonImage.color;
    }

    /// <summary>
    /// Resets the navigation flags and subscribes to exp bar and tutorial events. If the exp item
    /// menu is already open, it switches to tab 1 (PROFILE).
    /// </summary>
    void OnEnable()
    {
        m_BackPressed = false;
        m_GoingToStore = false;

        m_frameHero.SetActive(true);

        m_ExpBar.OnLevelUp += LevelUpEvent;
        m_ExpBar.OnExpAnimationComplete += ExpAnimationCompleted;
        IntroTutorialManager.OnTutorialEnd += SetRankupButtonState;
        if (m_ExpItemMenu.isActiveAndEnabled)
        {
            SetMenuState(1);
        }
        base.OnEnable();

    }

    /// <summary>
    /// Pending potion uses are sent before anything is unsubscribed. Clearing m_AnchorMoved makes
    /// the next Setup call MoveAnchor and subscribe again.
    /// </summary>
    void OnDisable()
    {
        SendBatchedPotions();

        PetManager.OnAnyUpdate -= PetsUpdated;
        UnitManager.OnUnitsUpdate -= UnitsUpdated;
        CurrencyManager.OnCurrencyUpdate -= CurrencyUpdated;
        m_AnchorMoved = false;
        m_CurrentUnitIDListIndex = -1;

        m_frameHero.SetActive(false);

        m_ExpBar.OnLevelUp -= LevelUpEvent;
        m_ExpBar.OnExpAnimationComplete -= ExpAnimationCompleted;
        IntroTutorialManager.OnTutorialEnd -= SetRankupButtonState;

        base.OnDisable();
    }

    private void PetsUpdated(List<Pet> petsUpdated, string source)
    {
        UpdatePower();
	}

	private void UnitsUpdated(Character[] chars, string source)
	{
		UpdatePower();
	}
    
    private void CurrencyUpdated(long crownChange, long coinChange, string source)
    {
        SetupCurrencyCosts();
    }

	/// <summary>
	/// Shows displayPower rounded to the nearest integer, so 1234.6 shows as 1235.
	/// </summary>
	public void UpdatePower()
	{
		if (txtOvr != null && m_SelectedUnit != null)
		{
            txtOvr.text = Mathf.RoundToInt(m_SelectedUnit.displayPower).ToString();
        }
	}

    private void HideFx()
    {
        m_FxRankupAura.SetActive(false);
        m_FxRankupButton.SetActive(false);
        m_FxOutroRankup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each new text waits an extra 0.28 s for every text already queued. With two texts queued and
    /// no delay, a third fires after 0.56 s.
    /// </summary>
    private void AddToScrollingTextQueue(string txt, int size, float delay = .0f)
    {
        // to avoid scroll collection
        // each scroll text will be delayed by 0.28f after another.
        m_TextScrollQueue.Add(new TextScrollQueueEvent(delay + (0.28f * m_TextScrollQueue.Count), size, txt));
    }

    /// <summary>
    /// Uses the local exp snapshot, which includes potions not yet sent, so the cap is reached
    /// before the server confirms. For example, rank 2 with exp worth level 20 gives 20 / 10 = 2
    /// &gt;= 2, which counts as max level.
    /// </summary>
    private bool IsAtMaxLevel()
    {
        if (m_SelectedUnit == null) return false;
        int rarity = m_SelectedUnit.rarity;

        int level = GSLevelExperience.levelFromExperience(rarity, m_CurrentUnitExp);
        return ((level / 10) >= m_SelectedUnit.rank);
    }

    /// <summary>
    /// Greys the exp effect at the cap. It writes the max-level title only when the bar is not
    /// animating. All images under the exp button turn white when the user owns any exp consumable
    /// and grey otherwise.
    /// </summary>
    void CheckAddExpAvailable()
    {
        var potionsCount = BlitzHelper.currentUser.GetItemCategoryCount(GSItemCatalog.ItemCategoryType.ConsumableExp);

        bool maxLevel = IsAtMaxLevel();
        m_fxExpReady.GetComponent<UIDesaturater>().SetGreyscaled(maxLevel);
        if (maxLevel && !m_ExpBar.IsAnimating())
        {
            txtExp.text = "TXT_UI_HeroCollection_TitleMaxLevel".Localize().ToUpper();
        }

        //color of the button
        if (BlitzHelper.currentUser.GetItemCategoryCount(GSItemCatalog.ItemCategoryType.ConsumableExp) > 0)
        {
            foreach (Image childImage in m_expButton.GetComponentsInChildren<Image>())
            {
                childImage.color = Color.white;
            }
        }
        else
        {
            foreach (Image childImage in m_expButton.GetComponentsInChildren<Image>())
            {
                childImage.color = Color.grey;
            }
        }
    }

    /// <summary>
    /// NONE and PROFILE both leave all four submenus hidden.
    /// </summary>
    public void SetSubmenusActive(MenuState activeMenuState)
    {
        m_submenu_Pets.gameObject.SetActive(activeMenuState == MenuState.PETS);
        m_submenuStats.gameObject.SetActive(activeMenuState == MenuState.STATS);
        m_submenu_Skills.gameObject.SetActive(activeMenuState == MenuState.SKILLS);
        m_submenuHeroFriends.gameObject.SetActive(activeMenuState == MenuState.FRIENDS);
    }

    /// <summary>
    /// Sets the buff flag on the first Animator found in the model. It does nothing while no model
    /// is placed.
    /// </summary>
    private void PlayCharacterBuffAnim()
    {
        Animator animator = m_ModelObj?.GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
        }
    }

	/// <summary>
	/// m comes from tab buttons as an int. Tab i is highlighted when i == m - 1, so m = 1 (PROFILE)
	/// highlights tab 0 and m = 0 (NONE) highlights none. Unselected tabs are dimmed, drawn without
	/// sorting override, and their background scale is reset. The tab sound plays only when the
	/// state actually changes.
	/// </summary>
	public void SetMenuState(int m)
	{
        for (int i = 0; i < m_Tabs.Length; i++)
        {
			if (i == m - 1)
            {
                m_Tabs[i].m_Canvas.overrideSorting = true;
                m_Tabs[i].m_Canvas.sortingOrder = 5;
                m_Tabs[i].m_Icon.color = Color.white;
                m_Tabs[i].m_BG.color = Color.white;
                m_Tabs[i].m_Txt.color = Color.white;
                m_Tabs[i].m_Txt.enabled = true;
            }
            else
            {
                m_Tabs[i].m_BG.rectTransform.localScale = new Vector3(1,1,1);
                m_Tabs[i].m_Canvas.overrideSorting = false;
                m_Tabs[i].m_Canvas.sortingOrder = 0;
                m_Tabs[i].m_Icon.color = new Color(1,1,1, 0.3f);
                m_Tabs[i].m_Txt.color = new Color(1, 1, 1, 0.3f);
                m_Tabs[i].m_BG.color = new Color(0.6f, 0.6f, 0.6f);
                m_Tabs[i].m_Txt.enabled = false;
            }
        }

        MenuState menuState = (MenuState)m;
		// Update the submenu state
        
        if (menuState == MenuState.PROFILE)
        {
            CheckAddExpAvailable();

            // Returning to PROFILE restores the rank-up effects that the other tabs hid.
            if(m_SelectedUnitRankUpAvailable)
            {
                m_FxRankupAura.SetActive(true);
                m_FxRankupButton.SetActive(true);
            }
        }
        else if (menuState == MenuState.STATS)
        {
            HideFx();
            m_submenuStats.Setup(m_SelectedUnit);
        }
        else if (menuState == MenuState.FRIENDS)
        {
            HideFx();
            m_submenuHeroFriends.Setup(m_SelectedUnit);
        }
        else if (menuState == MenuState.SKILLS)
        {
            HideFx();
            m_submenu_Skills.Setup(m_SelectedUnit);
        }
        else if (menuState == MenuState.PETS)
        {
            HideFx();
            m_submenu_Pets.Setup(m_SelectedUnit);
        }

        SetSubmenusActive(menuState);

        if (menuState != m_currentMenuState)
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
        }

        m_currentMenuState = menuState;
    }

    /// <summary>
    /// Buttons for navigation and back are hidden while the exp bar animates or the level-up
    /// coroutine runs. The model timer uses unscaled time so the delay ignores Time.timeScale. A
    /// bundle request is made once the timer reaches zero. The model is placed when the handle
    /// finishes with an asset. The spinner is hidden only on that success path.
    /// </summary>
    void Update()
    {
        m_LeftHeroButton.SetActive(!m_ExpBar.IsAnimating() && m_LevelUpCoroutine == null);
        m_RightHeroButton.SetActive(!m_ExpBar.IsAnimating() && m_LevelUpCoroutine == null);
        m_BackButton.SetActive(!m_ExpBar.IsAnimating() && m_LevelUpCoroutine == null);

        if (m_SelectedUnit != null)
        {
            if (m_LoadingTimer > 0f)
            {
                if (!m_LoadingSpinner.isActiveAndEnabled)
                {
                    m_LoadingSpinner.ZoopEvent(true);
                }

                m_LoadingTimer -= Time.unscaledDeltaTime;
            }
            else
            {
                if (m_ModelHandle == null)
                {
                    m_ModelHandle = DMBundleUtil.LoadAssetAsync<GameObject>(m_SelectedUnit.resourceName);
                }
            }

            if (m_ModelObj == null && m_ModelHandle != null && m_ModelHandle.IsDone())
            {
                if (m_ModelHandle.GetAsset() != null)
                {
                    if (m_LoadingSpinner.isActiveAndEnabled)
                    {
                        m_LoadingSpinner.ZoopEvent(false);
                    }

                    PlaceModel(m_ModelHandle.GetAsset(), m_SelectedUnit);
                }
                else
                {
                    Debug.LogError("menu_HeroCollections.Update() Loading failed to model " + m_SelectedUnit.resourceName);
                }
            }
        }

		// Scrolling texts count down with scaled time. After a removal, i is decremented so the
		// entry that shifted into this slot is not skipped.
		if (m_TextScrollQueue.Count > 0)
        {
            for (int i = 0; i < m_TextScrollQueue.Count; ++i)
            {
                m_TextScrollQueue[i].timeTillFire -= Time.deltaTime;
                if(m_TextScrollQueue[i].timeTillFire <= 0)
                {
                    ScrollingText.SpawnText(m_TextScrollQueue[i].txt, Color.white, m_TextScrollQueue[i].txtSize, 2.2f);

                    m_TextScrollQueue.RemoveAt(i);
                    --i;
                }
            }

        }
    }

    /// <summary>
    /// Item ID mapped to the number of uses not yet sent to the server.
    /// </summary>
    private Dictionary<int, int> m_BatchedPotions = new Dictionary<int, int>();
    /// <summary>
    /// True from sending a batch until its server callback runs. ExpAnimationCompletedSequence
    /// waits on it.
    /// </summary>
    private bool m_PotionBatchPending;
    /// <summary>
    /// Set by MoveAnchor and cleared by OnDisable so the event subscriptions happen once per
    /// enable.
    /// </summary>
    private bool m_AnchorMoved;

    /// <summary>
    /// The hero and total count are captured before the dictionary is cleared, because the callback
    /// runs later and the selection may have changed. For example, {101: 3, 102: 1} sends 4
    /// potions. Clearing right after sending starts a fresh batch for any further uses.
    /// </summary>
    public void SendBatchedPotions()
    {
        if (m_BatchedPotions.Count > 0)
        {
            m_PotionBatchPending = true;
            var character = m_SelectedUnit;
            int potionCount = m_BatchedPotions.Sum(kvp => kvp.Value);
            ServerManager.Instance.SendMSG_villageConsumeUnitEXPItems(m_SelectedUnit.unitID, m_BatchedPotions, (response) =>
            {
                PotionsBatchCompleted(response, character, potionCount);
            });

            m_BatchedPotions.Clear();
        }
    }

    /// <summary>
    /// Quest progress counts only on success. The pending flag is cleared either way so the waiting
    /// sequence can finish.
    /// </summary>
    private void PotionsBatchCompleted(ServerObjects.ServerObj_Response response, Character character, int potionCount)
    {
        if (response.success)
        {
            QuestManager.Instance.PotionsConsumed(character, potionCount);
        }

        m_PotionBatchPending = false;
    }

    /// <summary>
    /// Callback from the exp item menu for each potion used. It only counts the use and updates the
    /// displayed exp locally; the server receives the batch later. Reaching the level cap closes
    /// the item menu.
    /// </summary>
    public void UseExpPotion(int itemID, int expAmount)
    {
        if (!m_BatchedPotions.ContainsKey(itemID))
        {
            m_BatchedPotions.Add(itemID, 0);
        }

        m_BatchedPotions[itemID]++;

		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_potion_use");

        PlayChangeEffect();

        // temporarily update displayed exp
        m_CurrentUnitExp += expAmount;

        m_SelectedUnit.displayExp = m_CurrentUnitExp;

        m_ExpBar.ShowExpGainAnimated(m_SelectedUnit, expAmount);
        CheckAddExpAvailable();

        if (IsAtMaxLevel())
        {
            m_ExpItemMenu.CloseMenu();
        }
    }

    public void OnPetUnequipped(Pet pet)
    {
        UpdatePower();
        m_BottomBar.OnPetUnequipped(pet);
    }

    public void OnPetEquipped(Pet pet)
    {
        UpdatePower();
        m_BottomBar.OnPetEquipped(pet);
    }

    public void OpenPetPreviews()
    {
        m_BottomBar.OpenPetPreviews();
    }

    public void ClosePetPreviews()
    {
        m_BottomBar.ClosePetPreviews();
    }

    public void ClosePetInfo()
    {
        m_submenu_Pets.petInfo.HidePanel();
    }

    /// <summary>
    /// Flushes the potion batch first so the coroutine has a reply to wait for. The coroutine is
    /// stored so Setup and Update treat the sequence as running.
    /// </summary>
    void ExpAnimationCompleted(int startingTotalExp, int endingTotalExp)
    {
        SendBatchedPotions();
        m_LevelUpCoroutine = StartCoroutine(ExpAnimationCompletedSequence(startingTotalExp));
    }

    /// <summary>
    /// Blocks input, waits for the model, and shows the loader only while a batch reply is pending.
    /// m_LevelUpCoroutine is cleared before Setup for two reasons. Setup returns early while it is
    /// set. HeroSelected would otherwise stop this very coroutine. After a 0.2 s pause, the level
    /// computed from the starting exp is compared with the current level. For example, starting exp
    /// at level 12 and a hero now at level 14 shows the level-up submenu.
    /// </summary>
    private IEnumerator ExpAnimationCompletedSequence(int startingTotalExp)
    {
        LoadingManager.Instance.EnableInputBlocker();

        // Stabilize the model loading situation, if we are live, before we continue
        while (m_ModelObj == null)
        {
            yield return null;
        }

        if (m_PotionBatchPending)
        {
            LoadingManager.Instance.ShowSmallLoad(.6f);
        }

        while (m_PotionBatchPending)
        {
            yield return null;
        }

        LoadingManager.Instance.HideSmallLoad();

        m_ExpBar.ShowExp(m_SelectedUnit);
        
        // Do not leave coroutine logic here. 
        m_LevelUpCoroutine = null;
        // Hack to most recent data
        Setup();

        yield return new WaitForSeconds(0.2f);

        // Set Level Stuff Here
        if (GSLevelExperience.levelFromExperience(m_SelectedUnit.rarity, startingTotalExp) < m_SelectedUnit.level)
        {
            // Here we begin a forked level up event
            m_submenuLevelUp.ShowLevelUp(m_SelectedUnit, m_ModelObj, startingTotalExp, m_SelectedUnit.displayExp);
            // Then wait so the sequence is not interrupted.
            yield return new WaitForSeconds(0.5f);
        }

        LoadingManager.Instance.DisableInputBlocker();
        // Tidy after done, in case a coroutine interrupted.
        m_LevelUpCoroutine = null;
    }

    /// <summary>
    /// Raised by the exp bar for each level crossed during an animation. It updates the level text
    /// before the final refresh.
    /// </summary>
    void LevelUpEvent(int newLvl)
    {
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_xp_flash", false);

        txtLvl.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + newLvl;
        VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.lvlUpSmall, heroLevelFXAnchor, default, 5f);
    }

    /// <summary>
    /// Steps forward with wrap-around: with 5 IDs, index 4 moves to 0. It re-checks each hero
    /// against the grid's current affinity filter, which may differ from when the list was built.
    /// After a full loop without a match, it returns the starting index.
    /// </summary>
    int GetNextSortedHeroIndex()
    {
        var index = m_CurrentUnitIDListIndex;
        var affinity = menu_HeroGrid.GetSortAffinity();
        do
        {
            index = (index + 1).Mod(m_UnitIDList.Count);
            var unit = BlitzHelper.currentUser.units[m_UnitIDList[index]];
            if (string.IsNullOrEmpty(affinity) || unit.affinity == affinity)
            {
                break;
            }
        }
        while (index != m_CurrentUnitIDListIndex);

        return index;
    }

    /// <summary>
    /// Mirror of GetNextSortedHeroIndex stepping backward: with 5 IDs, index 0 moves to 4.
    /// </summary>
    int GetPreviousSortedHeroIndex()
    {
        var index = m_CurrentUnitIDListIndex;
        var affinity = menu_HeroGrid.GetSortAffinity();
        do
        {
            index = (index - 1).Mod(m_UnitIDList.Count);
            var unit = BlitzHelper.currentUser.units[m_UnitIDList[index]];
            if (string.IsNullOrEmpty(affinity) || unit.affinity == affinity)
            {
                break;
            }
        } while (index != m_CurrentUnitIDListIndex);

        return index;
    }

    /// <summary>
    /// Applies the hero grid's affinity filter when one is set and sorts with the grid's comparer.
    /// The result holds only unit IDs.
    /// </summary>
    List<int> GetSortedUnitIDs()
    {
        var sortAffinity = menu_HeroGrid.GetSortAffinity();
        IEnumerable<Character> units = null;
        if (string.IsNullOrEmpty(sortAffinity))
        {
            units = BlitzHelper.currentUser.units.Values;
        }
        else
        {
            units = BlitzHelper.currentUser.units.Values.Where(character => character.affinity == sortAffinity);
        }

        var unitList = new List<Character>(units);
        unitList.Sort(menu_HeroGrid.CompareTo);

        return unitList.ConvertAll(character => character.unitID);
    }

    /// <summary>
    /// Hides the village bottom bar and applies a fixed visibility setting to the top bar.
    /// </summary>
    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetBottomVisible(false);
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, true, false, false);
        }
    }

}

/*
 * Fills a hero detail screen from one Character and handles its buttons. Setup stores the
 * character, checks whether the current user owns it, and then fills four areas in order: the
 * name, level and rarity block, the stat rows, the skill widgets and the pet widget.
 * SetupFromStatic first tries the user's own unit of the same class, and builds one from the
 * static data otherwise. For the user's own hero, the pet button cycles through the equipped pets:
 * it switches the pet through PetManager, plays an equip animation and effect, refreshes the stats
 * and sends the choice to the server. Every handler reads m_Character, m_EquippedPets and
 * m_ActivePetIndex, so they only work after Setup has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Menu_HeroInfo : GameMenu, IGameMenu
{
    [Header("Basic Info")]
    [SerializeField] private Text m_HeroNameText;
    [SerializeField] private Text m_HeroDescriptionText;
    [SerializeField] private Text m_HeroLevelText;
    [SerializeField] private GameObject m_MaxLevelIcon;
    [SerializeField] private SimpleCharacterPortrait m_HeroPortrait;
    [SerializeField] private Text m_HeroPowerText;
    [SerializeField] private SpriteSwapper m_HeroPropertyImage;
    [SerializeField] private TooltipButton m_HeroPropertyTooltip;
    [SerializeField] private Text m_HeroRarityText;
    [SerializeField] private Button m_HeroLevelButton;
    [SerializeField] private Button[] m_HeroRarityButtons;

    [Header("Hero Token")]
    public SimpleCharacterPortrait m_TokenPortrait;
    public Image m_TokenFrame;
    public List<Sprite> m_TokenAffinityFrames;
    public Image m_BigGem;
    public List<Sprite> m_RarityGems;

    [Header("Stats")]
    [SerializeField] private listItem_HeroInfoStat m_HpStat;
    [SerializeField] private listItem_HeroInfoStat m_AttackStat;
    [SerializeField] private listItem_HeroInfoStat m_DefenseStat;
    [SerializeField] private listItem_HeroInfoStat m_CritChanceStat;
    [SerializeField] private listItem_HeroInfoStat m_CritDamageStat;
    [SerializeField] private listItem_HeroInfoStat m_SpeedStat;
    [SerializeField] private listItem_HeroInfoStat m_SkillStat;

    [Header("Pets")]
    [SerializeField] private SpriteSwapper m_PetImage;
    [SerializeField] private GameObject m_NoPetImage;
    [SerializeField] private GameObject m_PetLevelGradient;
    [SerializeField] private Text m_PetLevelText;
    [SerializeField] private SpriteSwapper m_PetRarityImage;
    [SerializeField] private GameObject m_SwapPetImage;
    [SerializeField] private Button m_PetButton;
    [SerializeField] private GameObject m_PetEquipFxPrefab;
    [SerializeField] private RectTransform m_PetEquipFxParent;
    [SerializeField] private Animator m_PetEquipAnimator;

    [Header("Skills")]
    [SerializeField] private listItem_HeroInfoSkill[] m_SkillWidgets;

    private Character m_Character;
    private Pet[] m_EquippedPets;
    private int m_ActivePetIndex;
    private bool m_IsLocalUserCharacter;
    private Coroutine m_PetFxCoroutine;

    void Awake()
    {
        // Null entries in the array are skipped. Every other button gets the same handler, so all
        // of them open the same rarity tooltip.
        foreach (Button button in m_HeroRarityButtons)
        {
            if (button != null)
            {
                button.onClick.AddListener(OnRarityButtonClicked);
            }
        }

        // These two buttons are used without a null check, so both must be assigned in the
        // inspector.
        m_HeroLevelButton.onClick.AddListener(OnHeroLevelButtonClicked);
        m_PetButton.onClick.AddListener(OnPetButtonClicked);
    }

    public void SetupFromStatic(GSCharacter staticCharacter, bool isToken = false)
    {
        // A hero the user owns shows their real progress; for any other class a Character is built
        // from the static data.
        Setup(GetOwnedOrDefault(staticCharacter), isToken);
    }

    public void Setup(Character character, bool isToken = false)
    {
        // A null character returns before any field changes, so the widgets keep whatever an
        // earlier Setup put there.
        if (character == null)
        {
            return;
        }

        m_Character = character;
        // Ownership is tested by unitID key. The result decides whether the swap icon shows and
        // whether the pet button cycles pets or only opens a tooltip.
        m_IsLocalUserCharacter = BlitzHelper.currentUser.units.ContainsKey(character.unitID);
        // -1 means no active pet has been found yet. SetupPetWidget overwrites it only for the
        // user's own hero. ActivateNextPet relies on -1 to skip deactivation and to start at index
        // 0.
        m_ActivePetIndex = -1;

        SetBasicInfoValues(isToken);
        SetStatValues();
        SetupSkillWidgets();
        SetupPetWidget();
    }

    private void SetBasicInfoValues(bool isToken)
    {
        m_HeroPortrait.gameObject.SetActive(!isToken);
        m_TokenPortrait.gameObject.SetActive(isToken);

        if (isToken)
        {
            m_TokenPortrait.InitializeStaticCharacter(m_Character, string.Empty);
            // The frame is picked by the affinity's position in GSCharacter.affinities, so
            // m_TokenAffinityFrames must follow that order. An affinity missing from the list
            // gives -1 and the indexer throws.
            m_TokenFrame.sprite = m_TokenAffinityFrames[GSCharacter.affinities.IndexOf(m_Character.affinity)];
            m_BigGem.gameObject.SetActive(true);
            // Rarity is 1-based here: rarity 3 picks m_RarityGems[2].
            m_BigGem.sprite = m_RarityGems[m_Character.rarity - 1];
        }
        else
        {
            m_HeroPortrait.InitializeStaticCharacter(m_Character, string.Empty);
            m_HeroPowerText.text = GetPowerText();
        }

        m_HeroNameText.text = m_Character.localizedDisplayName.ToUpper() + " " + m_Character.localizedName.ToUpper();
        m_HeroDescriptionText.text = m_Character.localizedStory;
        m_HeroPropertyImage.SetSprite(m_Character.affinityImage);
        m_HeroPropertyTooltip.SetTooltip(m_Character.affinity);
        m_HeroRarityText.text = GetRarityText();
        m_HeroRarityText.color = m_Character.rarityColor;

        // A maxLevel of 0 counts as uncapped, so the plain "LV n" text is always shown. For
        // example, level 40 with maxLevel 40 shows the max-level text and icon.
        // OnHeroLevelButtonClicked repeats this test so its tooltip matches the label.
        if (m_Character.level < m_Character.maxLevel || m_Character.maxLevel == 0)
        {
            m_HeroLevelText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + m_Character.level;
            m_MaxLevelIcon.SetActive(false);
        }
        else
        {
            m_HeroLevelText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_MaxLV;
            m_MaxLevelIcon.SetActive(true);
        }
    }

    private void SetStatValues()
    {
        // Each row gets the character, its current active pet and one base value. ActivateNextPet
        // calls this again so the rows follow a pet change.
        m_HpStat.Setup(m_Character, m_Character.activePet, m_Character.maxHP);
        m_DefenseStat.Setup(m_Character, m_Character.activePet, m_Character.Defense);
        m_CritChanceStat.Setup(m_Character, m_Character.activePet, m_Character.Crit);
        m_CritDamageStat.Setup(m_Character, m_Character.activePet, m_Character.CritDamage);
        m_AttackStat.Setup(m_Character, m_Character.activePet, m_Character.attackDamageBasic);
        m_SpeedStat.Setup(m_Character, m_Character.activePet, m_Character.Speed);
        m_SkillStat.Setup(m_Character, m_Character.activePet, m_Character.skillPower);
    }

    private void SetupSkillWidgets()
    {
        // Each skill group in rawSkills.Values fills the next widget. Groups beyond the widget
        // count are dropped, and any widgets left over are cleared below.
        int index = 0;

        foreach (List<GSSkill> skillList in m_Character.rawSkills.Values)
        {
            if (index >= m_SkillWidgets.Length)
            {
                break;
            }

            // This sorts the list stored on the character in place, ascending, so FindLast returns
            // the highest entry allowed by awakenedLevel. For example, entries at awaken levels 0,
            // 2 and 4 with awakenedLevel 3 pick the level-2 entry.
            skillList.Sort((x, y) => x.awakenLevel.CompareTo(y.awakenLevel));

            GSSkill skill = skillList.FindLast(x => x.awakenLevel <= m_Character.awakenedLevel);

            // If every entry needs a higher awaken level, the lowest one is used after the sort.
            // An empty group would throw here.
            if (skill == null)
            {
                // character is awakened before they otherwise learn the skills
                skill = skillList[0];
            }

            Skill currentSkill = Skill.FromStaticSkill(skill, m_Character, -1);
            m_SkillWidgets[index].Setup(m_Character, currentSkill);

            index++;
        }

        // clear out any remaining widgets
        for (int i = index; i < m_SkillWidgets.Length; ++i)
        {
            // Null arguments put the unused widget into its empty state.
            m_SkillWidgets[i].Setup(null, null);
        }
    }

    private void SetupPetWidget()
    {
        // The array is kept as it was fetched at Setup, and ActivateNextPet indexes into this
        // copy.
        m_EquippedPets = m_Character.GetAllEquippedPets();
        m_SwapPetImage.gameObject.SetActive(m_IsLocalUserCharacter);
        // The animator stays off until PlayPetEquipFX turns it on, so the equip animation does not
        // play when the screen opens.
        m_PetEquipAnimator.enabled = false;

        if (m_Character.activePet != null)
        {
            SetupPetWidgetWithPet();
        }
        else
        {
            SetupPetWidgetWithoutPet();
        }

        // find the active pet so we know where to start when the button is clicked
        if (m_IsLocalUserCharacter)
        {
            // The first equipped pet flagged active sets the index. If no pet is active, the index
            // stays -1 and the first press activates index 0.
            for (int i = 0; i < m_EquippedPets.Length; ++i)
            {
                if (m_EquippedPets[i].active)
                {
                    m_ActivePetIndex = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// This reads m_Character.activePet without a null check, so an active pet must be set before
    /// it is called.
    /// </summary>
    private void SetupPetWidgetWithPet()
    {
        m_NoPetImage.SetActive(false);
        m_PetImage.gameObject.SetActive(true);
        m_PetImage.SetSprite(m_Character.activePet.image);

        m_PetLevelGradient.SetActive(true);
        m_PetLevelText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + m_Character.activePet.level;

        m_PetRarityImage.gameObject.SetActive(true);
        m_PetRarityImage.SetSprite(m_Character.activePet.rarityIcon);
    }

    private void SetupPetWidgetWithoutPet()
    {
        m_NoPetImage.SetActive(true);
        m_PetImage.gameObject.SetActive(false);
        m_PetLevelGradient.SetActive(false);
        m_PetRarityImage.gameObject.SetActive(false);
    }

    private void OnRarityButtonClicked()
    {
        // The suffix array is indexed by the raw rarity value, not rarity - 1 as for m_RarityGems,
        // so it needs an entry at that index.
        string tooltip = "Rarity" + GSCharacter.localizeRarityIDSuffix[m_Character.rarity];
        Tooltip.Get().OpenTooltip(tooltip);
    }

    private void OnHeroLevelButtonClicked()
    {
        if (m_Character.level < m_Character.maxLevel || m_Character.maxLevel == 0)
        {
            Tooltip.Get().OpenTooltip("HeroLevel");
        }
        else
        {
            Tooltip.Get().OpenTooltip("MaxHeroLevel");
        }
    }

    private void OnPetButtonClicked()
    {
        // If user is checking their own profile, allow them to scroll through all equipped pets.
        // Otherwise, just bring up a tooltip for the other player's pet.
        if (m_IsLocalUserCharacter)
        {
            // For the user's own hero there are four cases: more than one pet cycles to the next;
            // one pet with none active activates it; one pet that is already active opens
            // "OnePetEquipped"; no pets opens "NoPetEquipped".
            if (m_EquippedPets.Length > 1 || (m_EquippedPets.Length == 1 && m_ActivePetIndex == -1))
            {
                ActivateNextPet();
            }
            else if (m_EquippedPets.Length == 1)
            {
                Tooltip.Get().OpenTooltip("OnePetEquipped");
            }
            else
            {
                Tooltip.Get().OpenTooltip("NoPetEquipped");
            }
        }
        else if (m_Character.activePet != null)
        {
            PetTooltip.Get().OpenTooltip(m_Character.activePet);
        }
        else
        {
            Tooltip.Get().OpenTooltip("NoPetEquipped");
        }
    }

    /// <summary>
    /// The change is applied locally first: the old pet is deactivated, the next one activated, the
    /// effect played and the widgets refreshed. Only then is it sent to the server.
    /// </summary>
    private void ActivateNextPet()
    {
        // deactivate the current pet
        if (m_ActivePetIndex >= 0)
        {
            PetManager.DeactivatePet(m_EquippedPets[m_ActivePetIndex], "DeactivatePetHeroProfile");
        }

        // activate the next pet
        m_ActivePetIndex = (m_ActivePetIndex + 1) % m_EquippedPets.Length;
        PetManager.ActivatePet(m_EquippedPets[m_ActivePetIndex], "ActivatePetHeroProfile");

        // Any earlier effect run is stopped first, so it cannot switch the animator off in the
        // middle of the new animation. The earlier effect object is still removed by its own
        // Destroy timer.
        if (m_PetFxCoroutine != null)
        {
            StopCoroutine(m_PetFxCoroutine);
        }

        m_PetFxCoroutine = StartCoroutine(PlayPetEquipFX());

        // update pet-related widgets
        SetupPetWidgetWithPet();
        // Stats are refreshed because the rows take the active pet as input.
        SetStatValues();

        // save this to the server
        int petID = m_EquippedPets[m_ActivePetIndex].petID;
        int unitID = m_Character.unitID;

        // The request is not awaited. A failed response is only logged, and the local pet change
        // is not undone.
        ServerManager.Instance.SendMSG_villageActivatePet(petID, unitID, (response) =>
        {
            if (!response.success)
            {
                Debug.LogErrorFormat("response: {0}, json: {1}", response.success, response.rawJson);
            }
        });
    }

    private IEnumerator PlayPetEquipFX()
    {
        GameObject fx = Instantiate(m_PetEquipFxPrefab);
        // Passing false for worldPositionStays keeps the prefab's local position and scale under
        // the parent.
        fx.transform.SetParent(m_PetEquipFxParent, false);
        float fxDestroyDelay = GameUtil.CalculateEffectLifetime(fx);
        Destroy(fx, fxDestroyDelay);

        // Animation clip events do not play unless the frame event is exactly on the 0 or end frames.
        // then wait to turn off the animator until the last event is complete.
        float animDuration = GetAnimationStateDuration("SlamDownNoEvent");

        m_PetEquipAnimator.enabled = true;
        m_PetEquipAnimator.Play("SlamDown", 0, 0);
        yield return new WaitForSeconds(animDuration * 2);
        m_PetEquipAnimator.enabled = false;
    }

    private float GetAnimationStateDuration(string stateName)
    {
        // This scans the controller's clips by name and returns the length of the first match, or
        // 0 if none matches.
        foreach (AnimationClip clip in m_PetEquipAnimator.runtimeAnimatorController.animationClips)
        {
            if (clip.name == stateName)
            {
                return clip.length;
            }
        }

        return 0;
    }

    private string GetPowerText()
    {
        // A positive powerOverride takes priority over displayPower. Either value is rounded to an
        // int before it is formatted.
        if (m_Character.powerOverride > 0)
        {
            return GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.powerOverride));
        }

        return GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.displayPower));
    }

    private string GetRarityText()
    {
        // A character with experience above 0 shows its display rarity; otherwise it shows the
        // rarity name.
        if (m_Character.GetExperience() > 0)
        {
            return m_Character.localizedDisplayRarity.ToUpper();
        }

        return m_Character.localizedRarityName.ToUpper();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

    public Character GetOwnedOrDefault(GSCharacter staticCharacter)
    {
        Character c = BlitzHelper.currentUser.GetUnitByClassID(staticCharacter.classID);

        if (c != null)
        {
            return c;
        }

        c = Character.FromCharacter(staticCharacter, 0, 0, -1, null);
        return c;
    }
}

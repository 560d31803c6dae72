/*
 * Builds one expandable list row for an owned pet. Instantiate looks up the pet's static info,
 * clones the prefab from Resources, and fills the stars, upgrade cost and avatar from the pet's
 * level. The row's buttons either ask the server for a one-step upgrade or open the pet collection
 * menu. Toggling the row hands its stored index back to the list that created it.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System;

public class expandListItem_Pet : ExpandableListItem
{
    // left
    [SerializeField]
    private GameObject m_SelectedIcon;
    [SerializeField]
    private RankStars m_RankStars;
    [SerializeField]
    private Text m_TxtUpgradeCost;
    // right
    [SerializeField]
    private Text m_TxtStats;
    [SerializeField]
    private Text m_TxtBonus;
    #region Rarities
    private static readonly string[] RARITIES = {ScriptLocalization.TXT_SCRIPTS_ItemRarities_Common.ToUpper(), ScriptLocalization.TXT_SCRIPTS_ItemRarities_Rare.ToUpper(), ScriptLocalization.TXT_SCRIPTS_ItemRarities_VeryRare.ToUpper(), ScriptLocalization.TXT_SCRIPTS_ItemRarities_Mythic.ToUpper(), ScriptLocalization.TXT_SCRIPTS_ItemRarities_Legendary.ToUpper() };
    #endregion
    [SerializeField]
    private SpriteSwapper m_Avatar;
    [SerializeField]
    private SpriteSwapper m_AvatarPetProperty;

    private Pet m_PetData;
    private DB.PetDB.petObj m_PetInfo;
    private GSItem m_EggData;
    private Action<int> m_Resp;
    private int m_Index;

    private DB.PetDB.petAttributeObj[] m_PetAttributes = new DB.PetDB.petAttributeObj[0];

    #region attributeObj : used to sort attributes
    private class attributeObj
    {
        public int value;
        public string name = string.Empty;

        public attributeObj(string n, int v)
        {
            name = n;
            value = v;
        }
    }
    #endregion

    /// <summary>
    /// Returns null and logs an error when pet.petID has no static info, so callers must check the
    /// result. The object name strips spaces from the pet name and appends the instance id, so
    /// "Fire Cat" with id 12 gives "Pet_FireCat12".
    /// </summary>
    public static expandListItem_Pet Instantiate(Pet pet, Action<int> resp, int index)
    {
        DB.PetDB.petObj petInfo = DB.PetDB.GetPetInfo(pet.petID);
        if (petInfo == null)
        {
            Debug.LogError("expandListItem_Pet.InstantiatePet: Pet id " + pet.petID + " is not a valid pet id.");
            return null;
        }

        expandListItem_Pet prefab = Resources.Load<expandListItem_Pet>(ResourcePaths.LISTITEM_PET_RESOURCES_PATH);
        var go = Instantiate(prefab);
        go.m_PetInfo = petInfo;
        go.m_Resp = resp;
        go.m_Index = index;
        go.name = "Pet_" + go.m_PetInfo.name.Replace(" ", string.Empty) + pet.id;
        go.m_PetData = pet;

        // initialize stars
        go.m_RankStars.SetStars(Mathf.RoundToInt(pet.level/10f), go.m_PetInfo.maxStars, true);

        /* left side */
        // update costs to level up
        go.m_TxtUpgradeCost.text = "" + DB.PetDB.GetPetUpgradeCost(pet.petID, Mathf.RoundToInt(pet.level / 10f));
        

        // update avatar
        go.m_Avatar.SetSprite(go.m_PetInfo.img);

        return go;
    }

    public void ButtonUpgrade()
    {
        // Requests stop at level 60; at or above it the button does nothing.
        if (m_PetData.level < 60)
        {
            ServerManager.Instance.SendMSG_villageUpgradePet(m_PetData.petID, 1);
        }
    }

    public void ButtonCollection()
    {
        VillageManager.Instance.GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection).OpenPetCollection();
    }

    public void ToggleState()
    {
        // Toggles first, then passes the index given at creation to the callback.
        base.ToggleState();
        m_Resp(m_Index);
    }
}

/*
 * Fills the profile panel from the server data held by a PlayerProfile. Setup writes the text
 * fields, then clears and rebuilds the hero list, one row per unit whose class is known, and then
 * the pet list.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Another player's profile as the server sends it: name, ID, trophies, guild, heroes (a row each,
/// which opens the hero's info) and pets.
/// </summary>
public class menu_PlayerProfile : GameMenu, IGameMenu
{
    [SerializeField] Text m_TxtName;
    [SerializeField] Text m_TxtUserID;
    [SerializeField] Text m_TxtTrophies;
    [SerializeField] Text m_TxtGuild;
    [SerializeField] Transform m_HeroList;
    [SerializeField] Transform m_PetList;

    public void Setup(PlayerProfile profile)
    {
        ServerObj_Response data = profile.data;
        m_TxtName.text = data.username;
        m_TxtUserID.text = profile.userID.ToString();
        m_TxtTrophies.text = GameUtil.FormatNumber(data.numTrophies);
        // A player without a guild shows an empty guild field.
        m_TxtGuild.text = data.guildInfo != null ? data.guildInfo.name : string.Empty;

        Clear(m_HeroList);
        if (data.unitData != null)
        {
            foreach (Unit unit in data.unitData.Values)
            {
                // Units whose class ID matches no hero definition are skipped rather than given a
                // row.
                GSCharacter hero = GSCharacter.ByClassID(unit.classID);
                if (hero != null)
                    Instantiate(Resources.Load<listItem_PlayerProfileCharacter>(ResourcePaths.LISTITEM_PLAYERPROFILECHARACTER_RESOURCES_PATH), m_HeroList, false)
                        .Setup(Character.FromCharacter(hero, unit.exp, unit.rank, unit.unitID, unit.unitKeys));
            }
        }

        Clear(m_PetList);
        // Pets come from the static PlayerProfile.GetPets, not from this profile's data.
        foreach (Pet pet in PlayerProfile.GetPets())
            listItem_GenericItem.InstantiateAsPet(pet).transform.SetParent(m_PetList, false);
    }

    static void Clear(Transform list)
    {
        // Destroy takes effect at the end of the frame, so destroying children while looping over
        // them does not skip any.
        foreach (Transform child in list)
            Destroy(child.gameObject);
    }

    public void ChangeTopConfig()
    {
    }
}

/*
 * Fills the account-conflict dialog with the conflicting account's decoded username and level next
 * to the local user's name and level, logs those values and then shows the menu. With no current
 * user, the local level falls back to 0 and the name to a single space.
 */
using UnityEngine;
using UnityEngine.UI;

public class menu_AccountConflict : GameMenu, IGameMenu
{
    public Text m_TxtDesc;
    public Text m_TxtHeader;

    public Button m_ButtLocal;
    public Button m_ButtRemote;

    bool isChecking;

    public void Setup(ServerObjects.AccountConflictObj conflictObj)
    {
		int localLevel = BlitzHelper.currentUser == null ? 0 : BlitzHelper.currentUser.GetLevel();
		string localName = BlitzHelper.currentUser == null ? " " : BlitzHelper.currentUser.GetUsername();
        Debug.LogWarning("[SOCIAL CONF MENU]: locLvl " + localLevel);
        Debug.LogWarning("[SOCIAL CONF MENU]: locName " + localName);
        Debug.LogWarning("[SOCIAL CONF MENU]: confName " + conflictObj.username);
        Debug.LogWarning("[SOCIAL CONF MENU]: confLvl " + conflictObj.level);
        string tempUsername = GameUtil.DecodeNonAsciiString(conflictObj.username);
        // The username is decoded a second time, passing in the result of the first decode.
        tempUsername = GameUtil.DecodeNonAsciiString(tempUsername);
        // The anonymous object's member names come from the expressions used, so renaming these
        // variables changes the names the localizer receives.
        LocUtil.LocalizeAndAssignText(m_TxtDesc, "TXT_SCRIPTS_AccountConflict_Description", new object[] { new { tempUsername, conflictObj.level, localName, localLevel } });

        gameObject.SetActive(true);
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

}

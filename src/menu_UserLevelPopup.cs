/*
 * Plays level-up reward sequences one level at a time. OnEnterVillage finds levels whose reward
 * key the user lacks and queues this popup with the highest such level. Setup finds the last
 * rewarded level and steps forward from it, each step sending a crafting request and playing the
 * returned rewards in a LevelUpSequence. The buttons finish a running animation before advancing.
 * Closing tears down the sequence and restores the top bar.
 */
using ServerObjects;
using UnityEngine;

public class menu_UserLevelPopup : GameMenu, IGameMenu
{
    [SerializeField]
    private LevelUpSequence m_LevelUpPrefab = null;
    private LevelUpSequence m_LevelUpSequence = null;

    private bool m_IsAnimating = false;
    int newLvl, currentLvl;
    private int tier = 1;

    public void Setup(int newLvl)
    {
        this.newLvl = newLvl;

        currentLvl = 0;

        // currentLvl becomes the highest level up to newLvl whose key the user owns. For example,
        // with newLvl 4 and only level 2's key owned, it is 2, and the steps cover levels 3 and 4.
        for (int i = 1; i <= newLvl; i++)
        {
            int keyid = DB.AccountLevelDB.GetAccountLevelData(i).keyID;
            if (keyid <= 0)
                continue;

            if (BlitzHelper.currentUser.keys.ContainsKey(keyid))
                currentLvl = i;
        }

        // From level 2 up, level 1 counts as done even when no key was found.
        if (newLvl >= 2 && currentLvl < 1)
            currentLvl = 1;

        LevelUpSequence test = Instantiate(m_LevelUpPrefab);

        if (test != null)
        {
            m_LevelUpSequence = test;
            m_LevelUpSequence.Init(currentLvl);
        }

        VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false);

        StartNextLevelUpSequence();
    }

    private void StartNextLevelUpSequence()
    {
        // Closes once every level up to newLvl has been stepped through.
        if (newLvl <= currentLvl)
        {
            m_LevelUpSequence.Close();
            CloseMenu();
            return;
        }

        currentLvl++;

        DB.AccountLevelObj val = DB.AccountLevelDB.GetAccountLevelData(currentLvl);
        // Levels without a crafting ID only advance the counter. m_IsAnimating blocks another
        // request; apart from being set here, it changes only in ButtonOkAnim, from the sequence's
        // own state.
        if (val != null && val.craftingID != 0)
        {
            if (m_IsAnimating)
            {
                return;
            }
            m_IsAnimating = true;

            ServerManager.Instance.SendMSG_villageCraft(val.craftingID, "userLevelUp", -10, OnLevelUpResponse, 1);
        }
    }

    private void OnLevelUpResponse(ServerObj_Response respObj)
    {
        // On a failed or null response no rewards are added, but unlocks are still populated and
        // the sequence still plays.
        if (respObj != null && 
            respObj.success)
            {
                m_LevelUpSequence.Reset();

                if (respObj.itemsAdded != null)
                    foreach (itemsAddedObj itemAdded in respObj.itemsAdded)
                    {
                        var item = listItem_GenericItem.InstantiateAsItem(itemAdded.itemID, itemAdded.quantity, false, false, 0);
                        m_LevelUpSequence.AddReward(item);
                    }

                if (respObj.curAdded != null)
                    foreach(var currAdded in respObj.curAdded)
                    {
                        var item = listItem_GenericItem.InstantiateAsCurrency(currAdded.currencyType, currAdded.amount, false, true, false, 0);
                        m_LevelUpSequence.AddReward(item);
                    }
            }

        m_LevelUpSequence.PopulateUnlocks(currentLvl);

        if (m_LevelUpSequence != null)
            m_LevelUpSequence.PlaySequence(currentLvl);
    }

    public void ButtonOk()
    {
        if (m_IsAnimating)
            StopAllCoroutines();

        // move on to the next level
        if (newLvl <= currentLvl)
        {
            CloseMenu();
            return;
        }

        StartNextLevelUpSequence();
    }

    public void ButtonOkAnim()
    {
        // A tap while the sequence animates jumps it to its end; the next tap advances to the next
        // level.
        m_IsAnimating = m_LevelUpSequence.IsAnimating();

        if (m_IsAnimating)
        {
            StopAllCoroutines();
            m_LevelUpSequence.FinshAnimation();
        }
        else
            ButtonOk();
    }

    public override void OnMenuClose()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        if (m_LevelUpSequence != null)
        {
            m_LevelUpSequence.Close();
            Destroy(m_LevelUpSequence);
        }

        // This callback is what clears the isShowingLevelUp flag raised in OnEnterVillage.
        DB.StoryDB.DoTutorialStoryIfNotDone("Level " + BlitzHelper.currentUser.GetLevel(), () => { IntroTutorialManager.isShowingLevelUp = false;});
        VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, false);
        IntroTutorialManager.ConditionalTutorialsCheck();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

    public override void OnEnterVillage()
    {
        bool hasCrafting = false;
        int newLevel = 1;

        // show levelup prompt if attempting to show any craft items
        for (int i = 1; i <= BlitzHelper.currentUser.GetLevel(); i++)
        {
            DB.AccountLevelObj data = DB.AccountLevelDB.GetAccountLevelData(i);
            if (data != null && data.keyID > 0)
            {
                // Because the loop runs upward, later levels overwrite newLevel, leaving the
                // highest unrewarded level.
                if (!BlitzHelper.currentUser.keys.ContainsKey(data.keyID))
                {
                    if (IntroTutorialManager.isTutorial)
                    {
                        //auto accept level up crafting items, we are in tutorial pre pve we dont have a button to clock in the menu
                        DB.AccountLevelObj val = DB.AccountLevelDB.GetAccountLevelData(i);
                        ServerManager.Instance.SendMSG_villageCraft(val.craftingID, "userLevelUp", -10, null, 1);
                    }
                    else
                    {
                        hasCrafting = true;
                        newLevel = i;
                    }
                }
            }
        }

        if (hasCrafting)
        {
            IntroTutorialManager.isShowingLevelUp = true;
            // The popup is queued with a Setup call rather than opened directly.
            VillageManager.MenuQueue.Add<menu_UserLevelPopup>(VillageManager.MenuType.Menu_UserLevelPopup, (menu_UserLevelPopup menu) =>
            {
                menu.Setup(newLevel);
            }, -1);
        }
    }
}

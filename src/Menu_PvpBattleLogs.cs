/*
 * Fetches PvP battle logs from the server and shows one scroll-box row per log, or an empty-state
 * object when there are none. Setup clears old rows and hides the empty state before the request,
 * so stale rows never mix with new ones; the callback stores the logs, builds the rows, hides the
 * small loading indicator and triggers the tutorial story.
 */
using UnityEngine;
using ServerObjects;
using DB;
using static DB.PvpDB;

public class menu_PvpBattleLogs : GameMenu, IGameMenu
{
    [SerializeField] private ScrollBox scrollBox;
    [SerializeField] private GameObject emptyListState;

	private BattleLog[] battleLogs;

    public void Setup()
    {
        scrollBox.Clear();
        emptyListState.SetActive(false);
        ServerManager.Instance.SendMSG_pvpGetLogs(( resp ) =>
        {
            // A null response returns at once, skipping both the loading hide and the tutorial
            // call.
            if (resp == null) return;

            battleLogs = resp.PVPLogs;
            if (battleLogs == null)
            {
                emptyListState.SetActive(true);
                LoadingManager.Instance.HideSmallLoad(null);
                StoryDB.DoTutorialStoryIfNotDone("PvP Battle Logs", null);
                return;
            }
            for (int i = 0; i < battleLogs.Length; i++)
            {
                var item = listItem_PvpBattleLog.Instantiate(battleLogs[i], this, i);
                var itemRect = item.GetComponent<RectTransform>();
                scrollBox.AddItem(itemRect);
                // Width is set after AddItem so each row stretches to the scroll box's width while
                // keeping its own height.
                itemRect.sizeDelta = new Vector2(scrollBox.GetComponent<RectTransform>().rect.width, itemRect.sizeDelta.y);
            }
            emptyListState.SetActive(battleLogs.Length <= 0);
            LoadingManager.Instance.HideSmallLoad(null);
            StoryDB.DoTutorialStoryIfNotDone("PvP Battle Logs", null);
        });
    }
    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}

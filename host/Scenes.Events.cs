// The event, daily goals and news screens' content that the code reaches under them, and the
// connection scene that the custom settings scene goes on to.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void RegisterEventScreens()
    {
        // The login scene under its older name: the custom settings scene's start goes on to it.
        Engine.RegisterScene("ConnectionScene", () => New<LoginManager>("LoginManager"));
    }

    /// <summary>The village's event badges: a template button showing the event's HUD icon and text.</summary>
    static void EventVillageContent(VillageManager village)
    {
        village.m_TrackingBadgeList = Ui<TrackingBadgeListController>("TrackingBadgeList", village.transform);
        Button badge = Ui<Button>("BadgeTemplate", village.m_TrackingBadgeList.transform);
        badge.gameObject.AddComponent<Image>();
        badge.gameObject.AddComponent<SpriteSwapper>();
        Ui<Text>("Label", badge.transform);
        Set(village.m_TrackingBadgeList, "m_BadgeTemplate", badge);
    }

    /// <summary>The goals menu's tab buttons, each with its image; the news event page's go button.</summary>
    static void EventMenuContent(GameMenu menu)
    {
        if (menu is menu_DailyGoalsAndAchievements)
            foreach (string tab in new[] { "m_DailyGoalsTabButton", "m_AchievementsTabButton" })
            {
                Button button = Ui<Button>(tab, menu.transform);
                Ui<Image>("Image", button.transform);
                Set(menu, tab, button);
            }
        if (menu is menu_Mail)
        {
            NewsMenuEvent page = Ui<NewsMenuEvent>("EventPage", menu.transform);
            GameObject go = new GameObject("GoButton", typeof(RectTransform));
            go.transform.SetParent(page.transform, false);
            Ui<Button>("Button", go.transform);
            Set(page, "m_GoButton", go);
            Set(menu, "m_EventPage", page);
        }
    }
}

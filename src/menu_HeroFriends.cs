/*
 * Builds the friendship panel for one hero. For every other hero the user owns, it reads the
 * friendship level and the progress toward the next level, skips pairs with no standing, and
 * creates a list item. The items are sorted by level, highest first, and added to the scroll box.
 * The hero's friendship skill is shown if it has one, and a tutorial story is started. Closing the
 * panel tells the hero collections menu that its submenu has closed.
 */
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

public class menu_HeroFriends : GameMenu
{
    public ScrollBox friendList;

    [SerializeField] private SpriteSwapper m_SkillImg;
    [SerializeField] private Text m_TxtFriendSkillName;
    [SerializeField] private Text m_TxtFriendSkillDesc;

    public void Setup(Character c)
    {
        // Old items are cleared first so reopening the panel does not duplicate them. The skill
        // area stays hidden unless a friendship skill is found below.
        friendList.Clear();
        m_SkillImg.gameObject.SetActive(false);
        m_TxtFriendSkillName.text = string.Empty;
        m_TxtFriendSkillDesc.text = string.Empty;

        List<listItem_Friend> friendsOrdered = new List<listItem_Friend>();
        foreach (int unitID in BlitzHelper.currentUser.units.Keys)
        {
            if (BlitzHelper.currentUser.units[unitID].classID == c.classID)
            {
                continue;
            }

            int friendLevel = BlitzHelper.currentUser.GetFriendshipLevel(c.classID, BlitzHelper.currentUser.units[unitID].classID);
            if (friendLevel < 0)
            {
                continue;
            }

            float friendPct = BlitzHelper.currentUser.GetFriendshipPctToNext(c.classID, BlitzHelper.currentUser.units[unitID].classID);
            // Level 0 with no progress is left out. Level 0 with a progress of 0.25 is still
            // listed.
            if (friendLevel < 1 && friendPct <= 0)
            {
                continue;
            }

            // The list item is built from a new Unit; only the classID is taken from the owned
            // unit.
            listItem_Friend item = listItem_Friend.Instantiate(new Unit(0, BlitzHelper.currentUser.units[unitID].classID, 1, 0, 1, "temp", new Dictionary<int, int>()), friendLevel, friendPct);
            friendsOrdered.Add(item);
        }

        if (friendsOrdered.Count > 0)
        {
            // OrderByDescending is stable, so heroes with the same friendship level keep the order
            // in which the units were enumerated.
            friendsOrdered = friendsOrdered.OrderByDescending(a => a.FriendLvl).ToList();
            foreach (listItem_Friend friend in friendsOrdered)
            {
                friendList.AddItem(friend.GetComponent<RectTransform>());
            }
        }

        Skill friendSkill = c.friendshipSkill;
        if (friendSkill != null)
        {
            m_TxtFriendSkillName.text = friendSkill.localizedDisplayName.ToUpper();
            m_TxtFriendSkillDesc.text = friendSkill.localizedDescription;
            m_SkillImg.gameObject.SetActive(true);
            m_SkillImg.SetSprite(friendSkill.img);
        }

        DB.StoryDB.DoTutorialStoryIfNotDone("Hero Friends");
    }

    public override void OnMenuClose()
    {
        VillageManager.TryGetMenu<menu_HeroCollections>().SubmenuClosed();
    }

}

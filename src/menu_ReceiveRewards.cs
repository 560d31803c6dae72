/*
 * Plays an animated reveal for a list of reward item IDs. The static StartRewardSequence opens the
 * menu, polls for its instance for up to about five seconds, and then yields on the instance's own
 * sequence. That sequence shows each item one at a time, waits 0.6 seconds and destroys the menu.
 * An empty or null list opens nothing.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class menu_ReceiveRewards : GameMenu, IGameMenu
{
    [SerializeField]
    private GameObject rewardClaimSection;

    [SerializeField]
    private SkeletonGraphic claimAnim;
    [SerializeField]
    private SpriteSwapper claimAvatar;
    [SerializeField]
    private ZoopAnimation claimAvatarZoop;

    public static IEnumerator StartRewardSequence(List<int> itemIDs)
    {
        if (itemIDs != null && itemIDs.Count > 0)
        {
            VillageManager.Instance.OpenMenu<menu_ReceiveRewards>(VillageManager.MenuType.Menu_ReceiveRewards);

            menu_ReceiveRewards recRewardMenu = null;
            float maxWaitTime = 5f;
            // The timeout is counted down in frame time; if no instance is found by then, the
            // coroutine ends without showing anything.
            while (recRewardMenu == null && maxWaitTime > 0f)
            {
                maxWaitTime -= Time.deltaTime;
                recRewardMenu = VillageManager.TryGetMenu<menu_ReceiveRewards>();
                yield return null;
            }

            if (recRewardMenu != null)
            {
                yield return recRewardMenu.DoRewardSequence(itemIDs);
            }
        }
        yield return null;
    }

    private IEnumerator DoRewardSequence(List<int> rewardItemIDs)
    {
        rewardClaimSection.SetActive(true);

        int showRewardIndex = 0;
        while (showRewardIndex < rewardItemIDs.Count)
        {
            claimAvatar.gameObject.SetActive(true);
            claimAnim.gameObject.SetActive(false);
            claimAvatarZoop.gameObject.SetActive(true);

            // Show the current item there
            GSItem item = DB.ItemDB.GetItem(rewardItemIDs[showRewardIndex]);
            // An item with no image keeps whatever sprite the avatar already had, and the null
            // check below logs only when that sprite is missing.
            if (!string.IsNullOrEmpty(DB.ItemDB.GetItem(rewardItemIDs[showRewardIndex]).img))
            {
                claimAvatar.SetSprite(item.img, true);
            }

            if (claimAvatar.myImg.sprite == null)
            {
                Debug.LogError(string.Format("menu_ReceiveRewards.DoRewardSequence: Item with ID {0} has an invalid img {1}.", item.ID, item.img));
            }

            // The avatar starts at 30% scale before the zoop animation grows it.
            claimAvatarZoop.GetComponent<RectTransform>().localScale = new Vector3(0.3f, 0.3f, 1f);
            ZoopAnimation.StartZoop(claimAvatarZoop.gameObject, true);

            yield return new WaitForSeconds(0.4f);

            // Run the animation for the current item
            claimAnim.gameObject.SetActive(true);
            claimAnim.AnimationState.SetAnimation(0, "In", false);
            yield return new WaitForSeconds(0.17f);
            claimAvatarZoop.gameObject.SetActive(false);

            // Each item takes 0.4 + 0.17 seconds, plus a 0.3-second gap before the next one. Three
            // items take 3 × 0.57 + 2 × 0.3 = 2.31 seconds, then 0.6 more seconds before the menu
            // is destroyed.
            if (showRewardIndex + 1 < rewardItemIDs.Count)
            {
                // Wait an arbitrary amount of time before the next item
                yield return new WaitForSeconds(0.3f);
            }

            showRewardIndex++;
        }

        yield return new WaitForSeconds(0.6f);

        // The menu removes its own object once the sequence ends.
        Destroy(gameObject);
        yield return null;
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}

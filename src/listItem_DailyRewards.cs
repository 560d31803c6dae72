/*
 * Shows one day tile of the daily rewards list. The static Instantiate loads the prefab from
 * Resources, fills in the quantity, day label, icon and tooltip, and applies the today and
 * collected state through SetDisplayValues. DoAnim plays the collect transition as a coroutine.
 * OnCollectButtonClicked starts the daily rewards menu's reward sequence when that menu is open.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using I2.Loc;

public class listItem_DailyRewards : MonoBehaviour
{
    public enum AnimType { none, doneIn, nextIn }

    [SerializeField]
    private UnityEngine.CanvasGroup canvasGroup;
    [SerializeField]
    private RectTransform done;
    [SerializeField]
    private Image dayBanner;
    [SerializeField]
    private Image todayBackground;
    [SerializeField]
    private Image normalBackground;
    [SerializeField]
    private Text txtQ;
    [SerializeField]
    private Text txtDay;
    [SerializeField]
    private SpriteSwapper itemAvatar;
    [SerializeField]
    private TooltipButton tooltip;
    [SerializeField]
    private GameObject collectButton;

    /// <summary>
    /// Both banner colours default to the same value, so normal and today tiles differ only if the
    /// colours are changed in the inspector.
    /// </summary>
    [SerializeField]
    private Color bannerColor_Normal = new Color(0.992f, 0.377f, 0.365f);
    [SerializeField]
    private Color bannerColor_Today = new Color(0.992f, 0.377f, 0.365f);

    public static listItem_DailyRewards Instantiate(GSItem anItem, int q, int day, bool isToday, bool isCollected, bool isBonus)
    {
        listItem_DailyRewards retval = UnityEngine.Object.Instantiate(
            Resources.Load<listItem_DailyRewards>(ResourcePaths.LISTITEM_DAILYREWARDS_RESOURCES_PATH));
        retval.txtQ.text = "x" + q;
        // Labels the tile with the upper-cased day text and the day number; SetDisplayValues
        // replaces this with the today text on today's tile.
        LocUtil.AssignText(retval.txtDay, ScriptLocalization.TXT_SCRIPTS_Rewards_Day.ToUpper() + " " + day);

        retval.itemAvatar.SetSprite(DB.ItemDB.LoadSpriteImageName(anItem.ID, true));

        retval.tooltip.SetCustomTooltipWithImage(anItem.localizedDisplayName, anItem.localizedDisplayDescription, anItem.img);



        retval.SetDisplayValues(isToday, isCollected);


        return retval;
    }

#pragma warning disable 162

    /// <summary>
    /// Example: a tile that is collected and not today shows the check, hides the banner, and fades
    /// to alpha 0.7 with the icon at 0.55. Today's tile keeps the banner at full opacity and its
    /// label is replaced with the today text. It shows the collect button only if the reward is not
    /// yet collected and the button exists.
    /// </summary>
    public void SetDisplayValues(bool isToday, bool isCollected)
    {
        done.gameObject.SetActive(isCollected);
        dayBanner.gameObject.SetActive(!isCollected || isToday);
        todayBackground.gameObject.SetActive(isToday);

        normalBackground.gameObject.SetActive(!isToday);

        dayBanner.color = isToday ? bannerColor_Today : bannerColor_Normal;

        canvasGroup.alpha = (isCollected && !isToday) ? 0.7f : 1;
        itemAvatar.myImg.color = (isCollected && !isToday) ? new Color(1, 1, 1, 0.55f) : Color.white;

        if (isToday)
        {
            LocUtil.AssignText(txtDay, ScriptLocalization.TXT_SCRIPTS_Rewards_Today.ToUpper());

            if (collectButton != null && !isCollected)
            {
                collectButton.SetActive(true);
            }

        }
    }

    /// <summary>
    /// For doneIn, it redraws the tile as collected today and pops the day label from scale 0.1 to
    /// 1.7 over 0.2 seconds, then back to 1 over 0.08 seconds. Every call then switches to the
    /// normal background, overriding the today background, and yields a 0.5 second wait.
    /// </summary>
    public IEnumerator DoAnim(AnimType anim)
    {
        collectButton.SetActive(false);

        if (anim == AnimType.doneIn)
        {
            SetDisplayValues(true, true);
            txtDay.rectTransform.localScale = new Vector3(.1f, .1f, 1);
            txtDay.rectTransform.DOScale(1.7f, 0.2f).OnComplete(delegate() { txtDay.rectTransform.DOScale(1f, 0.08f); });
        }

        todayBackground.gameObject.SetActive(false);
        normalBackground.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);
    }
#pragma warning restore 162

    /// <summary>
    /// The coroutine is started on this tile, so Unity stops it if this tile's GameObject is
    /// deactivated or destroyed. If the menu is closed or not found, the button stays hidden and
    /// nothing runs.
    /// </summary>
    public void OnCollectButtonClicked()
    {
        collectButton.SetActive(false);
        if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards))
        {
            menu_DailyRewards dailyRewardMenu = VillageManager.Instance.GetMenu<menu_DailyRewards>(VillageManager.MenuType.Menu_DailyRewards);

            if(dailyRewardMenu != null)
            {
                StartCoroutine(dailyRewardMenu.DoRewardSequence());
            }            
        }
    }
}

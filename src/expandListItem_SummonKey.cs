/*
 * Shows one summon key row for a group of key item IDs mapped to owned quantities. Instantiate
 * takes name, description, skin and notification ID from the first ID in the dictionary. For a
 * free key it starts a countdown to the next 8-hour UTC-aligned period, and it hides a star key
 * until a VillageManager coroutine reveals it. UpdateQuantity turns the summed quantity into label
 * text, animation speed, material and which control takes taps. Each frame, Update runs the
 * free-summon banner countdown and asks the server to check the timed key once it runs out with
 * none owned.
 */
using DB;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine.Unity;
using UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class expandListItem_SummonKey : ExpandableListItem
{
    #region static IDs
    /// <summary>
    /// Item IDs that mark a group as the free summon key or the star key; IsFreeKey and IsStarKey
    /// test for them among the dictionary keys.
    /// </summary>
    private static readonly int s_freeSummonKeyID = 210;
    public static readonly int s_starKeyID = 230;
    #endregion

    #region SerializeFields
    [SerializeField]
    private Text m_TxtName;
    [SerializeField]
    private Text m_TxtDesc;
    [SerializeField]
    private Text m_TxtQuantity;
    [SerializeField]
    private Text m_TxtFreeSummonTime;
    [SerializeField]
    private GameObject m_FreeSummonBanner;
    [SerializeField]
    private GameObject m_NewSummonBanner;
    [SerializeField]
    private SkeletonGraphic m_SkeletonAnimKey;
    [SerializeField]
    private Material[] m_GreyscaleStateMaterials;
    #endregion

    private Dictionary<int, int> m_GroupedItems;
    private Action<expandListItem_SummonKey> m_Resp;

    public Button m_StoneBackground;
    public EventTrigger m_KeyGraphicTrigger;
    public bool ignoreInputForTutorial;

    private List<string> m_PossibleRewardAvatars = new List<string>();


    private bool checkingTimedKey;

    /// <summary>
    /// Sentinels: -1 before the first UpdateQuantity, and a negative freeTimeLeft means no
    /// countdown, because Update acts only while it is above zero.
    /// </summary>
    private int currentQuantity = -1;
    private float freeTimeLeft = -10f;

    private float m_SwapTimeMax = 1.9f;
    private float m_SwapDuration = 0.45f;
    private float m_SwapTime;

    /// <summary>
    /// Sums the quantities of every ID in the group, e.g. {210: 1, 211: 2} gives 3. It returns 0
    /// before the dictionary is set, which matters because OnEnable can run during Instantiate
    /// before m_GroupedItems is assigned.
    /// </summary>
    public int GetItemQuantity()
    {
        if (m_GroupedItems == null)
            return 0;

        int quantity = 0;
        foreach (int key in m_GroupedItems.Keys)
        {
            quantity += m_GroupedItems[key];
        }
        return quantity;
    }

    public bool IsFreeKey()
    {
        if ((m_GroupedItems != null))
            return m_GroupedItems.Keys.Contains(s_freeSummonKeyID);

        return false;
    }

    public bool IsStarKey()
    {
        if ((m_GroupedItems != null))
            return m_GroupedItems.Keys.Contains(s_starKeyID);

        return false;
    }

    public static expandListItem_SummonKey Instantiate(Dictionary<int, int> groupedItems, Action<expandListItem_SummonKey> resp)
    {
        expandListItem_SummonKey prefab = Resources.Load<expandListItem_SummonKey>("UI/ListItems/ExpandListItem_SummonKey");
        expandListItem_SummonKey item = Instantiate<expandListItem_SummonKey>(prefab);
        GSItem itemTemp = null;

		// Only the first ID in enumeration order is read, and the rest of the method dereferences
		// itemTemp, so groupedItems needs at least one ID.
		foreach ( int itemID in groupedItems.Keys ) {
			itemTemp = DB.ItemDB.GetItem ( itemID );
			break;
		}

        item.m_GroupedItems = groupedItems;
        item.m_TxtName.text = itemTemp.localizedDisplayName;
        item.m_TxtDesc.text = itemTemp.localizedDisplayDescription;
        item.m_Resp = resp;
        if (item.m_SkeletonAnimKey.Skeleton != null)
        {
            try
            {
                // If the item's img is not usable as a skin name, SetSkin throws and the "default"
                // skin is applied instead.
                item.m_SkeletonAnimKey.Skeleton.SetSkin(itemTemp.img);
            }
            catch
            {
                item.m_SkeletonAnimKey.Skeleton.SetSkin("default");
            }
        }
        else
        {
            Debug.LogError("SKELETEN IS NULL: itemID: " + itemTemp.ID);
        }

        NotificationHandler.SetAssociatedID(item.gameObject, itemTemp.ID);


        if (IntroTutorialManager.isTutorial)
        {
            // During the intro tutorial every Button under this row is made non-interactable.
            Button[] buttons = item.gameObject.GetComponentsInChildren<Button>();
            foreach (Button button in buttons)
            {
                button.interactable = false;
            }
        }

        item.m_FreeSummonBanner.SetActive(false);
        item.m_NewSummonBanner.SetActive(false);

        if (item.IsFreeKey())
        {
            // Seconds left until the next boundary of a 28800-second (8-hour) period, taken from
            // the DB clock; Update counts this down and shows the banner while it is positive.
            item.freeTimeLeft = DBTimeHelper.NextUTCAlignedPeriod(8 * 3600) - DBTimeHelper.GetCurrentDBTimestamp();
        }


        if (item.IsStarKey())
        {
            // The row starts inactive, and Unity cannot start a coroutine on an inactive object,
            // so the delayed reveal runs on VillageManager; OnEnable then plays the zoop when the
            // row is switched on.
            item.gameObject.SetActive(false);
            VillageManager.Instance.StartCoroutine(VillageManager.Instance.DelayZoopForStarKey(item));
        }

        // Needed even though OnEnable calls UpdateQuantity, because that call may have run before
        // m_GroupedItems was set and shown zero.
        item.UpdateQuantity();
        return item;
    }

    /// <summary>
    /// First ID greater than zero, whatever its quantity; null if there is none.
    /// </summary>
    public GSItem GetFirstItem()
    {
        foreach (int item in m_GroupedItems.Keys)
        {
            if (item > 0)
                return DB.ItemDB.GetItem(item);
        }

        return null;
    }

    /// <summary>
    /// First ID whose quantity is above zero; null if every quantity is zero or less.
    /// </summary>
    public GSItem GetItemWithQuantity()
    {
        foreach (int item in m_GroupedItems.Keys)
        {
            if (m_GroupedItems[item] > 0)
                return DB.ItemDB.GetItem(item);
        }

        return null;
    }

    public void ToggleState()
    {
        base.ToggleState();
        // The sound and callback happen only when a callback was passed to Instantiate.
        if (m_Resp != null)
        {
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            m_Resp(this);
        }
    }

    public void ButtonInfo()
    {
        if (ignoreInputForTutorial || m_GroupedItems == null)
            return;

        if (m_GroupedItems.Keys.Count > 0)
        {
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
            // GetFirstItem can return null if no ID is positive, and that null is passed on as it
            // is.
            VillageManager.Instance.GetMenu<menu_HeroSummoner>(VillageManager.MenuType.Menu_HeroSummoner).KeyInfoSelected(GetFirstItem());
        }
    }

    private void UpdateQuantity()
    {
        // With keys owned, the animation runs, material 0 is used, the key graphic takes input and
        // the stone background does not. With none, the animation freezes, material 1 is used and
        // only the stone background is clickable, so the materials array needs at least two
        // entries.
        currentQuantity = GetItemQuantity();
        m_TxtQuantity.text = "x" + currentQuantity;
        if (m_SkeletonAnimKey.AnimationState != null)
            m_SkeletonAnimKey.AnimationState.TimeScale = currentQuantity > 0 ? 1 : 0;

        m_SkeletonAnimKey.material = currentQuantity > 0 ?  m_GreyscaleStateMaterials[0] : m_GreyscaleStateMaterials[1];
        m_StoneBackground.interactable = currentQuantity < 1;
        m_KeyGraphicTrigger.enabled = currentQuantity > 0;
    }
    private void OnEnable()
    {
        UpdateQuantity();
        if (IsStarKey())
            ZoopAnimation.StartZoop(gameObject, true);
        
    }

    private void Update()
    {
        if (freeTimeLeft > 0 && !m_FreeSummonBanner.activeInHierarchy)
        {
            m_FreeSummonBanner.SetActive(true);
        }

        // Once the "new" banner replaces the free banner, this block stops running, so the
        // countdown and text stop updating.
        if (m_FreeSummonBanner.activeInHierarchy)
        {
            if (freeTimeLeft > 0)
            {
                freeTimeLeft -= Time.unscaledDeltaTime;

                // Owning any key switches to the "new" banner instead of showing the time left.
                if (GetItemQuantity() > 0)
                {
                    LocUtil.AssignText(m_TxtFreeSummonTime, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_New.ToUpper());
                    m_NewSummonBanner.SetActive(true);
                    m_FreeSummonBanner.SetActive(false);
                }
                else
                {
                    m_TxtFreeSummonTime.text = TimeStringConverter.SecToString((int)freeTimeLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
                }


                // This runs right after the decrement, so it fires on the frame the countdown
                // crosses zero (e.g. 0.01 minus a 0.02 frame gives -0.01). After that the outer
                // check is false, and checkingTimedKey also blocks a second request while the
                // reply is pending.
                if (freeTimeLeft < 0 && GetItemQuantity() <= 0 && !checkingTimedKey)
                {
                    checkingTimedKey = true;
                    ServerManager.Instance.SendMSG_checkTimedKey((ServerObjects.ServerObj_Response resp) =>
                    {
                        checkingTimedKey = false;
                        UpdateQuantity();
                    });
                }
            }
        }
    }
}

/*
 * Shows one guild gift row and redeems it through the server. Init binds the gift, its static
 * definition and the owning menu, then fills the title, giver text, image and reward preview.
 * Gifts that hide the giver are stacked, and IncrementCounter raises their count. ClaimGift plays
 * the collect effect and sends the redeem request; on the response it notifies the parent menu and
 * opens the reward sequence screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using ServerObjects;


public class listItem_GuildGifts : MonoBehaviour
{
    [SerializeField]
    private Text            m_GiftTitle;
    [SerializeField]
    private Text            m_GiftGiver;
    [SerializeField]
    private SpriteSwapper   m_GiftImage;
    [SerializeField]
    private Transform       m_ItemObject;
    [SerializeField]
    private GameObject      m_CountContainer;
    [SerializeField]
    private Text            m_Count;
    /// <summary>
    /// The count is shown and sent only for gifts whose definition hides the giver.
    /// </summary>
    private int             count;

    private GuildGift       m_Gift;
    private GSGuildGifts    m_GsGift;
    private menu_GuildGifts m_ParentMenu;
    public SkeletonGraphic m_CollectButtonFX;
    public SkeletonGraphic m_CollectOutroFX;

    public GuildGift Gift
    {
        get { return m_Gift; }
    }

    public string GiftID
    {
        // This reads m_GsGift, so Init must have run first.
        get { return m_GsGift.name_id; }
    }

    public void Init( GuildGift gift, menu_GuildGifts parent, GSGuildGifts gsgift )
    {
        m_CollectButtonFX.gameObject.SetActive(true);
        m_CollectOutroFX.gameObject.SetActive(false);

        m_ParentMenu = parent;
        m_Gift = gift;

        m_GsGift = gsgift;

        m_GiftImage.SetSprite(gsgift.img);
        // show_giver selects between naming the giver and showing a stack count.
        bool showCount = !m_GsGift.show_giver;
        if (showCount)
        {
            count = 1;
            m_Count.text = count.ToString();
        }
        m_CountContainer.SetActive(showCount);

        m_GiftGiver.text = string.Empty;
        // The decoded giver name is passed as the argument to both localized strings, or an empty
        // string when the giver is hidden.
        LocUtil.LocalizeAndAssignText(m_GiftTitle,m_GsGift.title,m_GsGift.show_giver ? GameUtil.DecodeNonAsciiString(m_Gift.giverName) : string.Empty);
        LocUtil.LocalizeAndAssignText(m_GiftGiver,m_GsGift.desc,m_GsGift.show_giver ? GameUtil.DecodeNonAsciiString(m_Gift.giverName) : string.Empty);
        var item = DB.ItemDB.GetItem(m_GsGift.reward_item_id);
        listItem_HorizontalReward.CreateRewardItems(item, 1, m_ItemObject);
    }

    public void IncrementCounter()
    {
        count++;
        m_Count.text = count.ToString();
    }

    public void ClaimGift()
    {
        m_CollectButtonFX.gameObject.SetActive(false);
        m_CollectOutroFX.gameObject.SetActive(true);
        m_CollectOutroFX.AnimationState.SetAnimation(0, "Outro_Button_FX", false);

        // The amount is 1 when the giver is shown, otherwise the stack count; for example, three
        // stacked anonymous gifts redeem with 3.
        ServerManager.Instance.SendMSG_redeemGuildItem(m_Gift.guildGiftId, m_GsGift.show_giver ? 1 : count, ( ServerObj_Response resp ) => 
            {
                // The second argument is true for stacked gifts.
                m_ParentMenu.GiftRedeemed(this, !m_GsGift.show_giver);

                VillageManager.Instance.OpenMenu<RewardSequenceScreen>( VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen menu ) =>
                    {
                        menu.Setup( resp, m_GsGift.chestArt, null, null);
                    } 
                );

            }
        );
    }
}

/*
 * Shows one card in the tiered gacha menu. Init fills cost labels, colors them by affordability,
 * records the shortfall, and sets images, tooltip and spine animation. Clicking the card opens its
 * buy view; purchasing either sends a buy request or asks the controller for a resupply that
 * retries the purchase. The server reply opens a reward sequence whose close callback stores the
 * event progress, re-initializes the controller and refreshes currency. The input blocker turned
 * on before the request is turned off on both reply paths.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using DB;
using Spine.Unity;

public class listItem_Card : MonoBehaviour
{
	[SerializeField]
    private SpriteSwapper[] m_CardBack;
    [SerializeField]
    private SpriteSwapper[] m_CostImage;
	[SerializeField]
	private Text m_Cost;
    [SerializeField]
    private Text m_CostOnButton;
    [SerializeField]
    private Button m_BuyButton;
    [SerializeField]
    private GameObject m_ActiveObject;
    [SerializeField]
    private CanvasGroup m_Transparency;
    [SerializeField]
    private GameObject m_CardObject;
    [SerializeField]
    private ZoopAnimation m_BuyZoop;
    [SerializeField]
    private TooltipButton m_TT;
    [SerializeField]
    private UI.UISpineAnimationHandler m_Spine;

	private GSTieredGachaItems m_Data;
    private Menu_TieredGacha m_Controller;
    private int m_Diff;

	public void Init(GSTieredGachaItems data, Menu_TieredGacha parent)
	{
        m_Controller = parent;
        m_Data = data;
        m_Cost.text = m_Data.GetAmountRequired().ToString();
        m_CostOnButton.text = m_Data.GetAmountRequired().ToString();
        bool enough = false;
        int owned = m_Data.GetOwnedAmount();
        enough = owned >= m_Data.item_required_qty;
        m_Cost.color = enough ? Color.white : ColorConstants.outOfResources;        
        m_CostOnButton.color = enough ? Color.white : ColorConstants.outOfResources;
        // m_Diff is the shortfall: required 50 with 20 owned gives 30, and it is 0 when
        // affordable.
        m_Diff = enough ? 0 : m_Data.GetAmountRequired();
        if (!enough)
            m_Diff -= owned;

        for (int i = 0; i < m_CardBack.Length; i++)
        {
            m_CardBack[i].SetSprite(data.object_image);
		}

        for (int i = 0; i < m_CostImage.Length; i++)
        {
            m_CostImage[i].SetSprite(m_Data.GetIcon());
        }

        if (m_TT != null)
            m_Data.SetTooltip(m_TT);

        if (!String.IsNullOrEmpty(m_Data.spine_animation))
        {
            m_Spine.m_AnimationName = m_Data.spine_animation;
            m_Spine.PlayAnimation(true);
        }
	}
    public void ClickPurchase()
    {
        if (m_Data != null)
        {
            int owned = m_Data.GetOwnedAmount();
            bool enough = owned >= m_Data.GetAmountRequired();
            if (enough)
            {
                LoadingManager.Instance.EnableInputBlocker();
                // The card's sibling index is sent as its position in the row of cards.
                ServerManager.Instance.SendMSG_BuyTieredGacha(m_Data.id, transform.GetSiblingIndex(), GachaCallback);
                CloseBuy();
            }
           else
            {
                m_Diff = enough ? 0 : m_Data.GetAmountRequired();
                if (!enough)
                    m_Diff -= owned;
                // Passes the shortfall and ClickPurchase as the retry. The last argument is 0 when
                // an item is required, 1 when only a crown cost is above zero, and 0 otherwise.
                m_Controller.ShowRessuply(m_Diff, ClickPurchase, m_Data.item_required_id > 0 ? 0 : m_Data.crown_cost > 0 ? 1 : 0 );
            }
        }
    }
    /// <summary>
    /// Recolors both cost labels after owned amounts change, without touching m_Diff.
    /// </summary>
    public void RefreshCost()
    {
        int owned = m_Data.GetOwnedAmount();
        bool enough = owned >= m_Data.GetAmountRequired();
        m_Cost.color = enough ? Color.white : ColorConstants.outOfResources;
        m_CostOnButton.color = enough ? Color.white : ColorConstants.outOfResources;
    }
    /// <summary>
    /// The controller closes cards before this card plays its buy zoop forward and hides its card
    /// face.
    /// </summary>
    public void ClickCard()
    {
        m_Controller.CloseCards();
        m_BuyZoop.ZoopEvent(true);
        m_CardObject.SetActive(false);
    }
    public void CloseBuy()
    {
        // Runs only while the card face is hidden, so repeated calls do not replay the zoop
        // backward.
        if (!m_CardObject.activeSelf)
        {
            m_BuyZoop.ZoopEvent(false);
            m_CardObject.SetActive(true);
        }
    }
    private void GachaCallback(ServerObjects.ServerObj_Response respObj)
    {
        if (respObj != null && respObj.success)
        {
            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen menu) =>
            {
                RewardSequenceScreen.Skintype skintype = RewardSequenceScreen.Skintype.GotachBox;
                if (!String.IsNullOrEmpty(m_Data.sequence_box))
                {
                    // sequence_box must exactly match a Skintype member name, since Enum.Parse
                    // throws otherwise; an empty value keeps GotachBox.
                    skintype = (RewardSequenceScreen.Skintype)Enum.Parse(typeof(RewardSequenceScreen.Skintype), m_Data.sequence_box);
                }
                menu.Setup(respObj, skintype, () =>
                {
                    LoadingManager.Instance.DisableInputBlocker();
                    // The first purchase in an event creates its progress entry before the
                    // positions and completion count are copied from the reply.
                    if (!BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(m_Data.event_id))
                        BlitzHelper.currentUser.m_TieredGachaProgress.Add(m_Data.event_id, new ServerObjects.TieredGachaProgress());
                    BlitzHelper.currentUser.m_TieredGachaProgress[m_Data.event_id].positions = respObj.positions;
                    BlitzHelper.currentUser.m_TieredGachaProgress[m_Data.event_id].num_completed = respObj.num_completed;

                    if (respObj.event_reset)
                    {
                        // After a reset the just-copied positions are cleared, and ReInit is told
                        // about the reset.
                        BlitzHelper.currentUser.m_TieredGachaProgress[m_Data.event_id].positions.Clear();
                    }
                    m_Controller.ReInit(m_Data.event_id, respObj.event_reset);
                    CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "CardTable");
                });
            });
        }
        else
        {
            // A failed or null reply only releases the input blocker; no progress or currency is
            // touched.
            LoadingManager.Instance.DisableInputBlocker();
        }
    }
    public void SetBought(bool bought)
    {
        // A bought card has its button disabled, drops to half alpha, stops blocking raycasts and
        // hides its spine animation.
        m_BuyButton.interactable = !bought;
        m_ActiveObject.SetActive(bought);
        m_Transparency.alpha = bought ? 0.5f : 1;
        m_Transparency.blocksRaycasts = !bought;
        m_Spine.gameObject.SetActive(!bought);
    }
    public void CloseCards()
    {
        m_Controller.CloseCards();
    }
}

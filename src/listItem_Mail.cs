/*
 * Builds one mail row and handles its claim button. Instantiate uses a prefab with a reward scroll
 * box when the mail includes items, and a text-only prefab otherwise; only the first kind is
 * filled with reward cells by AddAttachedItems. ButtonReadPresed sends a server request that
 * depends on isMailEx, shows any returned rewards, and tells menu_Mail to mark the mail as read.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
using Core;

public class listItem_Mail : MonoBehaviour
{
    [SerializeField]
    private Text m_TxtHead;

    [SerializeField]
    private Text m_TxtBody;

    [SerializeField]
    private Button m_ButtonRead;

    [SerializeField]
    private ScrollBox m_RewardScrollBox;

    [SerializeField]
    private Text m_DateText;

    private Mail m_MailObj;

    public static listItem_Mail Instantiate(Mail mailObj)
    {
        if (mailObj == null)
        {
            // A null mail produces no row, so callers receive null.
            return null;
        }

        listItem_Mail item = null;

        if (mailObj.IncludesItems())
        {
            item = GameObject.Instantiate(Resources.Load<listItem_Mail>("UI/ListItems/listItem_Mail"));
            AddAttachedItems(mailObj, item);
        }
        else
        {
            item = GameObject.Instantiate(Resources.Load<listItem_Mail>("UI/ListItems/listItem_MailNoItems"));
        }

        item.m_MailObj = mailObj;
        item.m_TxtHead.text = mailObj.localizedHead;
        item.m_TxtBody.text = mailObj.localizedBody;

        // Mail that already has a read timestamp hides its claim button.
        if (mailObj.readTS > 0)
        {
            item.m_ButtonRead.gameObject.SetActive(false);
        }

        item.m_DateText.gameObject.SetActive(false);

        item.gameObject.SetActive(true);

        return item;
    }

    private static void AddAttachedItems(Mail mailObj, listItem_Mail item)
    {
        if (mailObj.items != null)
        {
            for (int i = 0; i < mailObj.items.Count; ++i)
            {
                GSItem gsItem = DB.ItemDB.GetItem(mailObj.items[i].itemID);

                // Hero pieces use listItem_HeroPiece, heroes use a horizontal reward cell looked
                // up by name_id, and every other category uses a generic item cell.
                if (gsItem.category == (int)ItemCategory.HeroPiece)
                {
                    listItem_HeroPiece newCell = listItem_HeroPiece.Instantiate(GSCharacter.ByTokenID(gsItem.ID), mailObj.items[i].quantity, true, false);
                    item.m_RewardScrollBox.AddItem(newCell.GetComponent<RectTransform>());
                }
                else if (gsItem.category == (int)ItemCategory.Hero)
                {
                    listItem_HorizontalReward newCell = listItem_HorizontalReward.InstantiateAsHero(GSCharacter.ByID(gsItem.name_id), mailObj.items[i].quantity);
                    item.m_RewardScrollBox.AddItem(newCell.GetComponent<RectTransform>());
                }
                else
                {
                    listItem_GenericItem newCell = listItem_GenericItem.InstantiateAsItem(gsItem.ID, mailObj.items[i].quantity, true, false, 0);
                    item.m_RewardScrollBox.AddItem(newCell.GetComponent<RectTransform>());
                }
            }

            // The 0.8 scale is applied only when the mail has an item list.
            item.m_RewardScrollBox.SetContentBoxScale(new Vector3(0.8f, 0.8f, 1));
        }

        if (mailObj.currencies != null)
        {
            // Walks every currency index from 0 up to and including coins. Only crowns and coins
            // get a sprite, so any other positive entry gets a cell with an empty sprite name.
            for (int i = 0; i <= (int)LocalUser.CurrencyEnum.coins; ++i)
            {
                if (mailObj.currencies.ContainsKey(i) && mailObj.currencies[i] > 0)
                {
                    string spriteName = string.Empty;

                    if (i == (int)LocalUser.CurrencyEnum.crowns)
                    {
                        spriteName = DB.ItemDB.CurrencySpritePath(LocalUser.CurrencyEnum.crowns);
                    }
                    else if (i == (int)LocalUser.CurrencyEnum.coins)
                    {
                        spriteName = DB.ItemDB.CurrencySpritePath(LocalUser.CurrencyEnum.coins);
                    }

                    // Passing a null item makes SetupAsGeneric choose the tooltip from the sprite
                    // name.
                    listItem_HorizontalReward newCell = listItem_HorizontalReward.InstantiateAsGeneric(spriteName, mailObj.currencies[i], null);
                    item.m_RewardScrollBox.AddItem(newCell.GetComponent<RectTransform>());
                }
            }
        }

        if (mailObj.trophies > 0)
        {
            // Trophies and experience are added after the currencies, each with a fixed sprite
            // name.
            listItem_HorizontalReward newCell = listItem_HorizontalReward.InstantiateAsGeneric("Ico_Trophy02", mailObj.trophies, null);
            item.m_RewardScrollBox.AddItem(newCell.GetComponent<RectTransform>());
        }
        if (mailObj.exp > 0)
        {
            listItem_HorizontalReward newCell = listItem_HorizontalReward.InstantiateAsGeneric("xp_v3", mailObj.exp, null);
            item.m_RewardScrollBox.AddItem(newCell.GetComponent<RectTransform>());
        }
    }

    public void ButtonReadPresed()
    {
        if (!m_MailObj.isMailEx)
        {
            // For regular mail, the server marks the mail read, and the callback shows the
            // response's rewards and refreshes the currency display.
            ServerManager.Instance.SendMSG_setMailRead(m_MailObj.userMailID, m_MailObj.mailID, delegate (ServerObjects.ServerObj_Response resp)
            {
                menu_ShowRewards.ShowRewards(resp);
                CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "shopItem");
            });
        }
        else
        {
            ServerManager.Instance.SendMSG_getMailRewards(m_MailObj.mailID, delegate (ServerObjects.ServerObj_Response resp)
            {
                // For isMailEx mail, rewards are shown only for a successful response that added
                // currency, items or units.
                if (resp != null && resp.success)
                {
                    if (null != resp.curAdded || null != resp.itemsAdded || null != resp.unitsAdded)
                    {
                        menu_ShowRewards.ShowRewards(resp);
                    }
                }
            });
        }

        // Runs in both branches and does not use either response.
        VillageManager.Instance.GetMenu<menu_Mail>(VillageManager.MenuType.Menu_Mail).MarkMailRead(m_MailObj.userMailID);
    }
}

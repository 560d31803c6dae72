/*
 * Fills one shop row from a GSStoreItems record and turns a tap on it into a purchase or a menu.
 * Setup clears the row, then redraws its text, banners and price. It computes the crafting cost
 * that CurrencyChanged later rechecks to tint the price, and when the record has an IAPID it
 * switches the row to a store-priced Android product. Update counts the offer timer down each
 * frame while the timer banner is visible. Button_buy sends gem-tab rows to the platform purchase
 * calls and other rows to gacha menus, the pack preview or the callback passed to Setup, and the
 * currency handler is subscribed only while the row is enabled.
 */
using UnityEngine;
using DB;
using UnityEngine.UI;
using System;
using ECGIAP;
using UnityEngine.Purchasing;
using I2.Loc;

/// <summary>
/// Populating each individual craft item within the GemShop and GoldShop BlitzLists (listItem_Shop populates one row within the BlitzList)
/// <list type="bullet">
///   <item>Handles currency costs via StoreDB</item>
///   <item>Handles crafting items and crafting instances</item>
/// </list>
/// </summary>
public class listItem_Shop : MonoBehaviour 
{
    #region Public Members
    /// <summary>
    /// The record the row was last set up with; Button_buy and GetStoreObj read it, so Setup must
    /// run before the buy button is used.
    /// </summary>
    public GSStoreItems m_StoreObj;
    /// <summary>
    /// Set only by SetupIOSIAP; when it is non-null and has a product ID, Button_buy uses the iOS
    /// purchase path.
    /// </summary>
    public GSIAPDataIOS m_IAPObj;
    /// <summary>
    /// Set by SetupIAPAndroid when Setup finds an Android IAP record for the store record's IAPID.
    /// </summary>
    public GSIAPDataAndroid m_IAPAndroid;
    #endregion

    #region Private Members
    [SerializeField] private Image imgBanner;

    [SerializeField] private Text txtName;
    [SerializeField] private Text txtDesc;
    [SerializeField] private Text txtQuantity;
    [SerializeField] private Text txtQuantityOverrideSlashed;
    [SerializeField] private Text txtQuantityOverride;
    [SerializeField] private Text txtCost;

    [SerializeField] private Text txtDescBanner;
    [SerializeField] private Text txtLimitBanner;
    [SerializeField] private Text txtTimeBanner;
    [SerializeField] private Text txtBonusBanner;

    [SerializeField] private GameObject descBanner;
    [SerializeField] private GameObject timeBanner;
    [SerializeField] private GameObject limitBanner;
    [SerializeField] private GameObject bonusBanner;

    [SerializeField] private SpriteSwapper spriteCurrencyType;
    [SerializeField] private SpriteSwapper itemAvatar;

    private ServerCallHandler m_callbackHold;
    /// <summary>
    /// Callback from Setup, invoked with this row when a tap is not handled by a purchase call or a
    /// menu.
    /// </summary>
    private itemSelected myCallBack = null;
    /// <summary>
    /// Crafting cost from StoreDB. While it is null, CurrencyChanged and CurrencyUpdated leave the
    /// price color unchanged.
    /// </summary>
    private CraftingDB.CraftCosts buyCost = null;

    /// <summary>
    /// Seconds left on the offer, decremented in Update; once the value reaches zero or below, the
    /// banner shows the last-chance text.
    /// </summary>
    private float limitTime;
    /// <summary>
    /// When true, Button_buy returns before any sound, purchase or menu.
    /// </summary>
    private bool tutorialLocked = false;

    /// <summary>
    /// Static, so one value is shared by all rows: the transform of the row whose buy button was
    /// pressed last, set even when the tutorial lock blocks the tap.
    /// </summary>
    private static Transform current;
    #endregion
    // Use this for initialization
    public void Setup(GSStoreItems so, bool useFrontImage, itemSelected aCall, bool tutorialLocked = false)
    {
        // The cost panel is shown only when GSTieredGachaItems.IsTiered returns null or empty for
        // this ID.
        txtCost.transform.parent.gameObject.SetActive(string.IsNullOrEmpty(GSTieredGachaItems.IsTiered(so.ID)));
        this.tutorialLocked = tutorialLocked;
        m_StoreObj = so;

        if (txtName != null && so.localizedDisplayName != null)
            txtName.text = so.localizedDisplayName.ToUpper();
        if (txtDesc != null && so.localizedDescription != null)
            txtDesc.text = so.localizedDescription;
        if (txtQuantity != null && so.descQuantity > 0)
            txtQuantity.text = "x" + so.descQuantity.ToString().FormatStoreCostString();

        if (imgBanner != null)
        {
            // A bgColor that differs from Core.Str.EMPTY is parsed as hex; otherwise the banner
            // falls back to the store light blue.
            if (so.bgColor != Core.Str.EMPTY)
            {
                imgBanner.color = ColorConstants.FromHex(so.bgColor);
            }
            else
            {
                imgBanner.color = ColorConstants.storeLightBlue;
            }
        }

        // All banners and quantity texts are reset first so a reused row never keeps text or
        // visibility from an earlier offer; later steps turn back on only what this offer needs.
        txtDescBanner.text = string.Empty;
        descBanner.SetActive(false);

        txtLimitBanner.text = string.Empty;
        limitBanner.SetActive(false);

        txtTimeBanner.text = string.Empty;
        timeBanner.SetActive(false);

        if (bonusBanner != null)
            bonusBanner.SetActive(false);
        if (txtQuantity != null)
            txtQuantity.gameObject.SetActive(true);
        if (txtQuantityOverrideSlashed != null)
            txtQuantityOverrideSlashed.gameObject.SetActive(false);
        if (txtQuantityOverride != null)
            txtQuantityOverride.gameObject.SetActive(false);

        // The description banner comes back only when there is non-empty localized banner text; an
        // event with a slashed quantity hides it again below.
        if (!string.IsNullOrEmpty(so.localizedBannerText))
        {
            descBanner.SetActive(true);
            txtDescBanner.text = so.localizedBannerText;
        }

        GSStoreEventItem eventItem = so.storeEventItem;
        if (eventItem != null)
        {
            // Example: descQuantity 500 and quantitySlashed 400 hide the plain quantity, show x400
            // in the slashed label and copy the already formatted x500 from txtQuantity into the
            // override label. With quantitySlashed 0 the plain quantity stays.
            bool hasOverride = eventItem.quantitySlashed > 0;

            if (txtQuantity != null)
                txtQuantity.gameObject.SetActive(!hasOverride);

            if (txtQuantityOverrideSlashed != null)
            {
                txtQuantityOverrideSlashed.gameObject.SetActive(hasOverride);
                txtQuantityOverrideSlashed.text = "x" + eventItem.quantitySlashed.ToString().FormatStoreCostString();
            }

            if (txtQuantityOverride != null)
            {
                txtQuantityOverride.gameObject.SetActive(hasOverride);
                // This copy relies on txtQuantity having been filled earlier in Setup, so the
                // descQuantity step must stay before this block.
                txtQuantityOverride.text = txtQuantity.text;
            }

            if (descBanner != null && hasOverride)
            {
                descBanner.SetActive(false);
            }

            if (bonusBanner != null)
            {
                // The bonus banner needs both bonus text and a positive bonus percent.
                bonusBanner.SetActive(eventItem.bonusText != null && eventItem.bonusPercent > 0);
            }

            if (txtBonusBanner != null)
            {
                txtBonusBanner.text = eventItem.localizedBonusText;
            }

            if (eventItem.bonusBgColor != null && bonusBanner != null)
            {
                bonusBanner.GetComponent<Image>().color = ColorConstants.FromHex(eventItem.bonusBgColor);
            }

            if (eventItem.timerBgColor != null && timeBanner != null)
            {
                timeBanner.GetComponent<Image>().color = ColorConstants.FromHex(eventItem.timerBgColor);
            }
        }

        // A negative time left hides the timer banner; zero or more shows it, and Update then
        // counts it down.
        this.limitTime = so.GetTimeLeft();
        this.timeBanner.SetActive(limitTime > -Mathf.Epsilon);

        // Example: limit 3 shows the localized limit label, a space and 3; limit 0 leaves the
        // banner hidden by the reset.
        if (so.limit > 0)
        {
            limitBanner.SetActive(true);
            this.txtLimitBanner.text = ScriptLocalization.TXT_SCRIPTS_Shop_Limit + " " + so.limit;
        }

        // The cost must be computed before the IAP branch, because SetupIAPAndroid ends with
        // CurrencyChanged, which reads buyCost.
        this.buyCost = StoreDB.CalculateCraftCosts(so.craftingID);
        if (this.buyCost != null)
            StoreDB.DisplayCost(buyCost, spriteCurrencyType, txtCost);

        myCallBack = aCall;

        // A non-zero IAPID makes the row a real-money product: the currency icon is hidden and the
        // Android product record supplies the price.
        if (so.IAPID != 0)
        {
            spriteCurrencyType.gameObject.SetActive(false);
            GSIAPDataAndroid androidIAP = DB.StoreDB.GetAndroidIAP(so.IAPID);
            if (androidIAP != null)
            {
                // FindObjectOfType returns null when no IAPPurchaser is loaded, so this call needs
                // one to be present.
                this.SetupIAPAndroid(so, androidIAP, GameObject.FindObjectOfType<IAPPurchaser>().GetProductMetadata(androidIAP.productID));
            }
            else
            {
                Debug.LogError("[listItem_Shop.cs] no android IAP found for IAPID: " + so.IAPID);
            }
        }

        UI.Util.SetShopItemImage(this.itemAvatar, so, useFrontImage);
    }

    /// <summary>
    /// True when either stored IAP record has a positive IAPID; a row set up without any IAP record
    /// returns false.
    /// </summary>
    public bool IsIAPItem()
    {
        if (m_IAPAndroid != null || m_IAPObj != null)
        {
            if (m_IAPAndroid != null && m_IAPAndroid.IAPID > 0) return true;
            if (m_IAPObj != null && m_IAPObj.IAPID > 0) return true;
        }

        return false;
    }

    /// <summary>
    /// Same steps as SetupIAPAndroid, but stores the iOS record, which Button_buy checks before the
    /// Android one.
    /// </summary>
    private void SetupIOSIAP(GSStoreItems storeObj, GSIAPDataIOS iosiap, UnityEngine.Purchasing.ProductMetadata metadata)
    {
        m_IAPObj = iosiap;

        this.txtQuantity.text = string.Empty;

        if (txtName != null && storeObj.displayName != null)
            txtName.text = storeObj.localizedDisplayName;
        if (txtDesc != null && storeObj.desc != null)
            txtDesc.text = storeObj.desc;
        if (txtQuantity != null && storeObj.descQuantity > 0)
            txtQuantity.text = "x" + storeObj.descQuantity;

        // hide the gem/coin earning currency image
        spriteCurrencyType.gameObject.SetActive(false);

        // attempt to set the cost text to the server cost
        if (metadata != null)
        {
            this.txtCost.text = metadata.localizedPriceString;
        }

        this.itemAvatar.SetSprite("Shop_CrownHeap", true);

        this.CurrencyChanged(0, 0, string.Empty);
    }

    /// <summary>
    /// Rewrites the row for a store product. It shows the name without upper-casing, the raw desc
    /// text, an unformatted quantity, the store's localized price when metadata is available and a
    /// fixed avatar sprite. The final CurrencyChanged call recolors the price right away instead of
    /// waiting for a currency event.
    /// </summary>
    private void SetupIAPAndroid(GSStoreItems storeObj, GSIAPDataAndroid androidIAP, UnityEngine.Purchasing.ProductMetadata metadata)
    {
        m_IAPAndroid = androidIAP;

        this.txtQuantity.text = string.Empty;

        if (txtName != null && storeObj.displayName != null)
            txtName.text = storeObj.localizedDisplayName;
        if (txtDesc != null && storeObj.desc != null)
            txtDesc.text = storeObj.desc;
        if (txtQuantity != null && storeObj.descQuantity > 0)
            txtQuantity.text = "x" + storeObj.descQuantity;

        // hide the gem/coin earning currency image
        spriteCurrencyType.gameObject.SetActive(false);

        // attempt to set the cost text to the server cost
        if (metadata != null)
        {
            this.txtCost.text = metadata.localizedPriceString;
        }

        this.itemAvatar.SetSprite("Shop_CrownHeap", true);

        this.CurrencyChanged(0, 0, string.Empty);
    }

    private void Update()
    {
        // Only a visible timer is counted, so a row whose GetTimeLeft was negative never changes
        // this text.
        if (this.timeBanner.activeSelf)
        {
            if (this.limitTime >= 0)
            {
                // Example: 3661.5 seconds left minus a 0.02-second frame gives 3661.48, shown as
                // SecToString(3661) in the day-hour-minute-second letter format.
                this.limitTime -= Time.deltaTime;
                txtTimeBanner.text = TimeStringConverter.SecToString((int)limitTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            }
            // This is not an else. On the frame the value crosses zero, the countdown text written
            // above is replaced at once by the last-chance text. After that the value stays
            // negative, so only this branch runs.
            if (this.limitTime <= 0)
            {
                txtTimeBanner.text = ScriptLocalization.TXT_SCRIPTS_Shop_LastChance;
            }
        }
    }

    public GSStoreItems GetStoreObj()
    {
        return m_StoreObj;
    }
    //------------------------------------------------------------------------------------------------
    //------------------------------------------------------------------------------------------------
    public void Button_buy()
    {
        current = transform;

        if (tutorialLocked)
        {
            Debug.LogWarning("[IAP TEST] TUTORIAL LOCK");
            return;
        }
        // the button was clicked, play sound
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        if (m_StoreObj.tabID == 3) // gem tab
        {
            // Within the gem tab the iOS product takes priority over the Android one, and a row
            // with neither falls back to the callback.
            if (m_IAPObj != null && !string.IsNullOrEmpty(m_IAPObj.productID))
            {
                Singleton<ShopPurchaseManager>.Instance.BuyGSIAPDataIOS(m_IAPObj.productID, m_StoreObj);
            }
            else if (m_IAPAndroid != null && !string.IsNullOrEmpty(m_IAPAndroid.productID))
            {
                Singleton<ShopPurchaseManager>.Instance.BuyIAPAndroid(m_IAPAndroid.productID, m_StoreObj);
            }
            else if (myCallBack != null)
            {
                myCallBack(this);
            }
        }
        else
        {
            // Any flattened item with a chance below 1 marks the pack as not guaranteed, and the
            // first such item ends the scan.
            var items = CraftingDB.FlattenItemQC(m_StoreObj.craftingID);
            var needConfirm = false;
            if (items != null && items.Count > 0)
            {
                foreach (var item in items)
                {
                    // Example: chances 1, 1 and 0.25 set needConfirm at the third item, so the
                    // pack preview below is skipped and the tap goes to the callback.
                    if (item.chance < 1)
                    {
                        Debug.Log("SKIPPING!");
                        needConfirm = true;
                        break;
                    }
                }
            }

            // Gacha boxes always open a menu and return, tiered ones in the tiered-gacha menu set
            // up with the record's name, so they never reach the callback.
            if (m_StoreObj !=null && GSGachaBox.IsGachaBox(m_StoreObj.ID))
            {
                if (GSTieredGacha.IsTiered(m_StoreObj.ID))
                {
                    VillageManager.Instance.OpenMenu<Menu_TieredGacha>(VillageManager.MenuType.Menu_EventTieredGacha,(menu)=>{
                        menu.Init(m_StoreObj.name);
                    });
                    return;
                }
                VillageManager.Instance.OpenMenu<menu_GachaBox>(VillageManager.MenuType.Menu_EventGachaBox, (menu) => {
                    menu.Setup(m_StoreObj);
                });
                return;
            }
            else
            {
                // The preview opens when the row has an iOS product or the record does not ask for
                // a text description popup, and only for guaranteed packs.
                if ((m_IAPObj != null && !string.IsNullOrEmpty(m_IAPObj.productID)) || !m_StoreObj.useTextDescriptionPopup)
                {
                    if (!needConfirm)
                    {
                        VillageManager.Instance.OpenMenu<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview, delegate (menu_ShopPackPreview preview)
                        {
                            preview.Setup(this.m_StoreObj);
                        });
                        return;
                    }
                }
                else if ((m_IAPAndroid != null && !string.IsNullOrEmpty(m_IAPAndroid.productID)) || !m_StoreObj.useTextDescriptionPopup)
                {
                    // This branch runs only when the first test failed, so useTextDescriptionPopup
                    // is true here and the Android product ID alone decides whether the preview
                    // opens.
                    if (!needConfirm)
                    {
                        VillageManager.Instance.OpenMenu<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview, delegate (menu_ShopPackPreview preview)
                        {
                            preview.Setup(this.m_StoreObj);
                        });
                        return;
                    }
                }
            }

            // if this is a crafting item call the shop manager shop purchase to go through the shop item highlighting process
            if (myCallBack != null)
            {
                myCallBack(this);
            }
        }
    }
    //------------------------------------------------------------------------------------------------
    //------------------------------------------------------------------------------------------------
    /// <summary>
    /// Recolors the cost text when the currency changes.
    /// </summary>
    /// <param name="crownChange">Crown change.</param>
    /// <param name="coinChange">Coin change.</param>
    private void CurrencyChanged(long crownChange, long coinChange, string source)
    {
        // Rows without a record or a cost keep their current color. Otherwise the deltas and
        // source are ignored and affordability is worked out again from buyCost.
        if (this.m_StoreObj == null || this.buyCost == null)
            return;

        if (!StoreDB.CanAfford(buyCost))
        {
            this.txtCost.color = ColorConstants.outOfResources;
        }
        else
        {
            this.txtCost.color = Color.white;
        }
    }

    public void CurrencyUpdated()
    {
        // Only marks the price as unaffordable and never sets it back to white; CurrencyChanged
        // does that on the next currency event.
        if (this.buyCost != null)
        {
            if (!StoreDB.CanAfford(buyCost))
            {
                this.txtCost.color = ColorConstants.outOfResources;
            }
        }
    }

    private void OnEnable()
    {
        // The handler is subscribed while the row is enabled and removed in OnDisable, so inactive
        // or destroyed rows stop receiving the static currency event.
        CurrencyManager.OnCurrencyUpdate += this.CurrencyChanged;
    }

    private void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= this.CurrencyChanged;
    }

    /// <summary>
    /// Signature of the Setup callback, which receives the tapped row.
    /// </summary>
    public delegate void itemSelected(listItem_Shop shopListItem);
}

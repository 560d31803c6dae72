/*
 * Handles real-money purchases through the store. Once the bindata bundle is loaded, Update
 * registers each row of the IAP table as a consumable product and starts store setup.
 * BuyConsumable stores the caller's success and failure callbacks under the product ID, then
 * starts the purchase. The store answers through ProcessPurchase or OnPurchaseFailed.
 * ProcessPurchase sends the receipt to the server through Validate, or queues it until
 * ProcessQueuedPurchasesFromBeforeLogin is called after login. Validate confirms the transaction
 * only when the server accepts it, and then runs whichever callback is registered.
 */
using System;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;
using UnityEngine.Purchasing;

namespace ECGIAP
{
    /// <summary>
    /// Real-money purchases through the store: a bought product is only granted (and the store's
    /// transaction closed) once the game server accepts its receipt. Purchases the store reports
    /// before login wait until the user is loaded.
    /// </summary>
    public class IAPPurchaser : Singleton<IAPPurchaser>, IStoreListener
    {
        /// <summary>
        /// Stays null until OnInitialized, so every lookup and purchase checks it first.
        /// </summary>
        private IStoreController m_Controller;
        /// <summary>
        /// Set before Initialize, so store setup starts once even though Update runs every frame;
        /// OnInitializeFailed does not reset it.
        /// </summary>
        private bool m_InitStarted;
        /// <summary>
        /// Keyed by product ID, so a second BuyConsumable for the same product replaces the earlier
        /// callbacks; Forget removes both dictionaries' entries together once either fires.
        /// </summary>
        private readonly Dictionary<string, Action<Product, ServerObj_Response>> m_OnSuccess = new Dictionary<string, Action<Product, ServerObj_Response>>();
        private readonly Dictionary<string, Action<Product, string, string>> m_OnFailure = new Dictionary<string, Action<Product, string, string>>();
        /// <summary>
        /// Holds purchases the store delivered while LoginManager.loggedIn was false.
        /// </summary>
        private readonly List<PurchaseEventArgs> m_BeforeLogin = new List<PurchaseEventArgs>();

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// The product list comes from the IAP table, so the store is set up once bindata is in.
        /// </summary>
        private void Update()
        {
            if (m_InitStarted || !MenusABM.Exists() || !MenusABM.Get().IsAssetBundleLoaded("bindata"))
            {
                return;
            }
            m_InitStarted = true;
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (GSIAPDataAndroid iap in GSIAPDataAndroid.data.Values)
            {
                builder.AddProduct(iap.productID, ProductType.Consumable);
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public bool IsInitialized()
        {
            return m_Controller != null;
        }

        public ProductMetadata GetProductMetadata(string productID)
        {
            // Null when the store is not ready or does not know the ID.
            Product product = m_Controller != null ? m_Controller.products.WithID(productID) : null;
            return product != null ? product.metadata : null;
        }

        public void BuyConsumable(string productID, Action<Product, ServerObj_Response> onSuccess, Action<Product, string, string> onFailure)
        {
            Product product = m_Controller != null ? m_Controller.products.WithID(productID) : null;
            if (product == null || !product.availableToPurchase)
            {
                // Here product may be null, which is why the ID is passed separately.
                onFailure(product, productID, PurchaseFailureReason.ProductUnavailable.ToString());
                return;
            }
            // Stored before InitiatePurchase because the store's answer arrives later through
            // ProcessPurchase or OnPurchaseFailed and looks them up by ID.
            m_OnSuccess[productID] = onSuccess;
            m_OnFailure[productID] = onFailure;
            m_Controller.InitiatePurchase(product);
        }

        public void ProcessQueuedPurchasesFromBeforeLogin()
        {
            // Copied and cleared first, so each queued purchase is sent once per call and the loop
            // walks a fixed list.
            List<PurchaseEventArgs> queued = new List<PurchaseEventArgs>(m_BeforeLogin);
            m_BeforeLogin.Clear();
            foreach (PurchaseEventArgs args in queued)
            {
                Validate(args);
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            m_Controller = controller;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogWarning("IAPPurchaser: store setup failed: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            if (LoginManager.loggedIn)
            {
                Validate(args);
            }
            else
            {
                m_BeforeLogin.Add(args);
            }
            // Always Pending: the store keeps the transaction open until Validate's success path
            // calls ConfirmPendingPurchase.
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            Fail(product, reason.ToString());
        }

        /// <summary>
        /// A refused receipt leaves the transaction open, so the store offers it again later.
        /// </summary>
        private void Validate(PurchaseEventArgs args)
        {
            Product product = args.purchasedProduct;
            string productID = product.definition.id;
            // A null response counts as a failure, with the error text "no response".
            ServerManager.Instance.SendMSG_buyIAP(productID, product.receipt, product.transactionID, resp =>
            {
                if (resp == null || !resp.success)
                {
                    AnalyticsManager.Instance.IAPFailed(args);
                    Fail(product, resp != null ? resp.error : "no response");
                    return;
                }
                // Purchases with no registered callback, such as those queued before login, are
                // still confirmed and logged but notify no caller.
                m_Controller.ConfirmPendingPurchase(product);
                AnalyticsManager.Instance.IAPPurchased(args);
                Action<Product, ServerObj_Response> onSuccess;
                if (m_OnSuccess.TryGetValue(productID, out onSuccess))
                {
                    Forget(productID);
                    onSuccess(product, resp);
                }
            });
        }

        /// <summary>
        /// Notifies only if a failure callback is registered for this product; otherwise the
        /// failure passes silently.
        /// </summary>
        private void Fail(Product product, string error)
        {
            string productID = product.definition.id;
            Action<Product, string, string> onFailure;
            if (m_OnFailure.TryGetValue(productID, out onFailure))
            {
                Forget(productID);
                onFailure(product, productID, error);
            }
        }

        private void Forget(string productID)
        {
            m_OnSuccess.Remove(productID);
            m_OnFailure.Remove(productID);
        }
    }
}

// Stand-in for Prime31's GoogleIABManager: the billing events the game listens to.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        /// <summary>
        /// Nothing here raises this or consumePurchaseSucceededEvent; the real manager does on a
        /// confirmed purchase or consume.
        /// </summary>
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void BillingSupported() => billingSupportedEvent?.Invoke();
        internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) => queryInventorySucceededEvent?.Invoke(purchases, skus);
        internal static void PurchaseFailed(string error, int response) => purchaseFailedEvent?.Invoke(error, response);
        internal static void ConsumePurchaseFailed(string error) => consumePurchaseFailedEvent?.Invoke(error);
    }
}

// Stand-in for Prime31's Google In-App Billing plug-in (GoogleIAB, GooglePurchase, GoogleSkuInfo): billing supported, every purchase answered unpaid.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Prime31
{
    public class GooglePurchase
    {
        public string productId;
        public string purchaseToken;
    }

    public class GoogleSkuInfo
    {
        public string productId;
        public string title;
    }

    public static class GoogleIAB
    {
        static readonly HashSet<string> testBought = new HashSet<string>();

        public static void init(string publicKey)
        {
            Debug.Log("GoogleIAB: billing supported");
            Later.Run(0f, GoogleIABManager.BillingSupported);
        }

        // Inventory: no product details; purchases only for products a test marked bought.
        public static void queryInventory(string[] skus)
        {
            var owned = skus.Where(testBought.Contains).Select(s => new GooglePurchase { productId = s, purchaseToken = "test-" + s }).ToList();
            Debug.Log("GoogleIAB: inventory of " + string.Join(",", skus) + ": " + owned.Count + " owned");
            Later.Run(0f, () => GoogleIABManager.QueryInventorySucceeded(owned, new List<GoogleSkuInfo>()));
        }

        // No payment is ever taken, so every purchase fails.
        public static void purchaseProduct(string sku)
        {
            Debug.Log("GoogleIAB: purchase of " + sku + " not paid");
            Later.Run(0f, () => GoogleIABManager.PurchaseFailed("Purchase of " + sku + " was not paid", 6));
        }

        public static void consumeProduct(string sku)
        {
            Debug.Log("GoogleIAB: consume of " + sku + " failed");
            Later.Run(0f, () => GoogleIABManager.ConsumePurchaseFailed("Consume of " + sku + " failed: no paid purchase"));
        }

        /// <summary>TEST ONLY: a test marks a product as owned, so queryInventory lists it. Nothing in the game, the host or the stand-ins calls this.</summary>
        public static void TestMarkBought(string sku) => testBought.Add(sku);

        /// <summary>TEST ONLY: forgets every product marked by TestMarkBought.</summary>
        public static void TestClearBought() => testBought.Clear();
    }
}

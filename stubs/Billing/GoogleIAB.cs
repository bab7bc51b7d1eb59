// Stand-in for the outside store billing plug-in (GoogleIAB, GoogleIABManager and its events,
// GoogleSkuInfo, GooglePurchase, Prime31.Utils). There is no store on this host: billing is not
// supported, nothing is bought and nothing is pending. Only a host's own calls (Host*) can make the
// store support billing, list products, hold a pending purchase, or complete the purchase asked for.
using System;
using System.Collections.Generic;
using System.Linq;

public class GoogleSkuInfo
{
    public string productId;
    public string price;
    public string priceCurrencyCode;
    public long priceAmountMicros;
}

public class GooglePurchase
{
    public string productId;
    public string orderId;
    public string purchaseToken;
    public string developerPayload;
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void BillingSupported(bool aSupported)
    {
        if (aSupported) { if (billingSupportedEvent != null) billingSupportedEvent(); }
        else if (billingNotSupportedEvent != null) billingNotSupportedEvent("Billing is not available on this host.");
    }

    internal static void QueryInventorySucceeded(List<GooglePurchase> aPurchases, List<GoogleSkuInfo> aSkus)
    {
        if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(aPurchases, aSkus);
    }

    internal static void PurchaseSucceeded(GooglePurchase aPurchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(aPurchase); }

    internal static void PurchaseFailed(string aError, int aResponse) { if (purchaseFailedEvent != null) purchaseFailedEvent(aError, aResponse); }

    internal static void ConsumeSucceeded(GooglePurchase aPurchase) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(aPurchase); }

    internal static void ConsumeFailed(string aError) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(aError); }
}

public static class GoogleIAB
{
    static bool s_Supported;
    static readonly List<GoogleSkuInfo> s_Products = new List<GoogleSkuInfo>();
    static readonly List<GooglePurchase> s_Owned = new List<GooglePurchase>();
    static int s_NextOrder;
    static GooglePurchase s_Asked;

    /// <summary>Host-facing: the product ids the game queried, in order.</summary>
    public static readonly List<string> HostQueried = new List<string>();

    /// <summary>Host-facing: the store supports billing and sells these products.</summary>
    public static void HostOpenStore(params GoogleSkuInfo[] aProducts)
    {
        s_Supported = true;
        s_Products.AddRange(aProducts);
    }

    /// <summary>Host-facing: the player pays for the purchase the game asked for, which the store answers with the game's payload; null when none was asked.</summary>
    public static GooglePurchase HostCompletePurchase()
    {
        GooglePurchase purchase = s_Asked;
        if (purchase == null) return null;
        s_Asked = null;
        purchase.orderId = "order." + (++s_NextOrder);
        purchase.purchaseToken = Guid.NewGuid().ToString();
        s_Owned.Add(purchase);
        GoogleIABManager.PurchaseSucceeded(purchase);
        return purchase;
    }

    /// <summary>Host-facing: a purchase made before the game started and not consumed yet; the store holds it as pending.</summary>
    public static GooglePurchase HostHoldPendingPurchase(string aProductId, string aPayload)
    {
        GooglePurchase purchase = new GooglePurchase { productId = aProductId, orderId = "order." + (++s_NextOrder), purchaseToken = Guid.NewGuid().ToString(), developerPayload = aPayload };
        s_Owned.Add(purchase);
        return purchase;
    }

    /// <summary>Host-facing: back to a host with no store.</summary>
    public static void HostReset()
    {
        s_Supported = false;
        s_Products.Clear();
        s_Owned.Clear();
        s_Asked = null;
        HostQueried.Clear();
    }

    public static void enableLogging(bool aShouldEnable) { }

    public static void init(string aPublicKey) { GoogleIABManager.BillingSupported(s_Supported); }

    public static void queryInventory(string[] aSkus)
    {
        HostQueried.AddRange(aSkus);
        GoogleIABManager.QueryInventorySucceeded(new List<GooglePurchase>(s_Owned), s_Products.Where(p => aSkus.Contains(p.productId)).ToList());
    }

    /// <summary>The player is asked to pay; no answer comes until a host completes the purchase.</summary>
    public static void purchaseProduct(string aSku) { purchaseProduct(aSku, string.Empty); }

    public static void purchaseProduct(string aSku, string aDeveloperPayload)
    {
        if (!s_Supported) GoogleIABManager.PurchaseFailed("Billing is not available on this host.", 3);
        else s_Asked = new GooglePurchase { productId = aSku, developerPayload = aDeveloperPayload };
    }

    /// <summary>Consumes an owned purchase, found by its payload or product id.</summary>
    public static void consumeProduct(string aSku)
    {
        GooglePurchase purchase = s_Owned.FirstOrDefault(p => p.developerPayload == aSku || p.productId == aSku);
        if (purchase == null)
        {
            GoogleIABManager.ConsumeFailed("Item not owned: " + aSku);
            return;
        }
        s_Owned.Remove(purchase);
        GoogleIABManager.ConsumeSucceeded(purchase);
    }
}

namespace Prime31
{
    public static class Utils
    {
        public static void logObject(object aObject) { }
    }
}

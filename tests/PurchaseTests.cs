/*
 * Drives in-app purchase handling against a scripted billing host and a fake transaction call that
 * records server reports. The constructor resets both and sets the currency rate to 1. It then
 * loads shop templates through a census built in memory: a 100-currency pack, two one-time
 * articles, and a promotion adding 20 to the pack. Each test starts the IAP manager through
 * StartIAP, which records every purchase event as a success flag and a product id. Tests then
 * check prices, timeouts, pending purchases, consumption, server reports and currency grants.
 */
using System.Collections.Generic;
using System.Linq;
using com.garrarel.mobs.module.shop.template;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.template.loaders;
using com.garrarel.snowstorm.versioning;
using UnityEngine;
using Xunit;

public class PurchaseTests : EngineTest
{
    /// <summary>
    /// Holds purchase events in arrival order; tests compare the whole list, so any duplicate
    /// report makes them fail.
    /// </summary>
    readonly List<(bool, string)> m_Results = new List<(bool, string)>();

    public PurchaseTests()
    {
        GoogleIAB.HostReset();
        TransactionCall.HostCalls.Clear();
        CurrencyRateManager.CurrencyRate = 1.0;
        TemplateManager.Instance.TemplateCache.Clear();
        TableLoader loader = new TableLoader();
        string[] templates =
        {
            "small|" + typeof(ShopArticleTemplate).FullName + "|{\"id\":\"small\",\"externalProductId\":\"mobs.hc.small\",\"hardCurrency\":100}",
            "starter|" + typeof(ShopArticleTemplate).FullName + "|{\"id\":\"starter\",\"externalProductId\":\"mobs.starter\",\"hardCurrency\":500,\"oneTimePurchase\":true}",
            "noads|" + typeof(ShopArticleTemplate).FullName + "|{\"id\":\"noads\",\"externalProductId\":\"mobs.noads\",\"oneTimePurchase\":true}",
            "promo|" + typeof(QuantityPromotionTemplate).FullName + "|{\"id\":\"promo\",\"articleId\":\"small\",\"bonusQuantity\":20,\"active\":true}",
        };
        // Builds the census from the same rows, one TEMPLATE element each, using the row's type
        // full name as canonical name and id.json as path. Each row's JSON is stored under that
        // path, the census is loaded at version 1, and the template loader then fetches the listed
        // files.
        loader.m_Json["census.json"] = "{\"elements\":[" + string.Join(",", templates.Select(t => t.Split('|')).Select(t =>
            "{\"id\":\"" + t[0] + "\",\"path\":\"" + t[0] + ".json\",\"version\":1,\"type\":\"TEMPLATE\",\"canonicalName\":\"" + t[1] + "\"}")) + "]}";
        foreach (string[] t in templates.Select(t => t.Split('|'))) loader.m_Json[t[0] + ".json"] = t[2];
        CensusLoadingUtils.Load("census.json", 1, loader, ok => Assert.True(ok));
        new TemplateLoader(2, false).Load(loader, s => { }, (i, t) => { });
    }

    /// <summary>
    /// Resets the billing host and empties the template cache after the base cleanup, so the next
    /// test builds its own shop.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        GoogleIAB.HostReset();
        TemplateManager.Instance.TemplateCache.Clear();
    }

    IAPManager StartIAP()
    {
        IAPManager iap = IAPManager.Instance;
        iap.OnPurchaseEvent.Register((success, product) => m_Results.Add((success, product)));
        return iap;
    }

    /// <summary>
    /// Each SKU gives its price both as display text and in micros, so 1250000 stands for 1.25;
    /// every SKU uses CAD as its currency code.
    /// </summary>
    static GoogleSkuInfo Sku(string aId, string aPrice, long aMicros) { return new GoogleSkuInfo { productId = aId, price = aPrice, priceAmountMicros = aMicros, priceCurrencyCode = "CAD" }; }

    [Fact]
    public void WithoutBillingTheStoreIsReadyWithNothingAndPurchasesFail()
    {
        // With no store opened, the manager still initializes but queries no products. It reports
        // N/A and the invalid price marker, and a purchase reports failure at once with an empty
        // product id.
        IAPManager iap = StartIAP();
        Assert.True(iap.Initialized);
        Assert.False(iap.Store.IsBillingSupported);
        Assert.Empty(GoogleIAB.HostQueried);
        Assert.False(iap.IsPendingPurchase());
        Assert.Equal("N/A", iap.Store.GetPriceCurrencyCode());
        Assert.Equal(AbstractIAP.INVALID_LOCALIZED_PRICE, iap.Store.GetLocalizedPriceString("mobs.hc.small"));
        Assert.Equal(0, iap.GetPriceInUSD("mobs.hc.small"));
        Assert.False(iap.UserCanRestore());

        iap.PurchaseProduct("mobs.hc.small");
        Assert.Equal(new[] { (false, "") }, m_Results);
    }

    [Fact]
    public void WithBillingTheStoreListsPricesAndAPurchaseTimesOut()
    {
        GoogleIAB.HostOpenStore(Sku("mobs.hc.small", "$1.25", 1250000), Sku("other", "$9", 9000000));
        IAPManager iap = StartIAP();
        Assert.True(iap.Initialized);
        // Initialization queries exactly the external ids of the loaded articles, in template
        // order; the extra SKU is never asked for, so its price reads -1.
        Assert.Equal(new[] { "mobs.hc.small", "mobs.starter", "mobs.noads" }, GoogleIAB.HostQueried);
        CurrencyRateManager.CurrencyRate = 0.8;
        // Converting 1250000 micros gives 1.25, and 1.25 × 0.8 equals 1.0, the expected USD price.
        Assert.Equal(1.0, iap.GetPriceInUSD("mobs.hc.small"), 6);
        Assert.Equal(1.25f, iap.Store.GetLocalizedPrice("mobs.hc.small"));
        Assert.Equal("$1.25", iap.Store.GetLocalizedPriceString("mobs.hc.small"));
        Assert.Equal("CAD", iap.Store.GetPriceCurrencyCode());
        Assert.Equal(-1f, iap.Store.GetLocalizedPrice("other"));

        // An unanswered purchase keeps the store busy. After four 1-second frames nothing is
        // reported; after two more, the purchase fails with its product id and the busy flag
        // clears.
        iap.PurchaseProduct("mobs.hc.small");
        Assert.True(iap.Store.IsBusy);
        EngineHost.RunFrames(4, 1f);
        Assert.Empty(m_Results);
        EngineHost.RunFrames(2, 1f);
        Assert.Equal(new[] { (false, "mobs.hc.small") }, m_Results);
        Assert.False(iap.Store.IsBusy);
    }

    [Fact]
    public void PendingPurchasesAreConsumedOnceOrActivatedAtTheMainScreen()
    {
        GoogleIAB.HostOpenStore(Sku("mobs.hc.small", "$1", 1000000));
        // Two purchases are held before the manager starts, so the manager finds them pending on
        // startup.
        GooglePurchase pending = GoogleIAB.HostHoldPendingPurchase("mobs.hc.small", "mobs.hc.small");
        GoogleIAB.HostHoldPendingPurchase("mobs.noads", "");
        MainFlowTests.RegisterScreens();
        EngineHost.Start(typeof(MainManager).Assembly);
        IAPManager iap = StartIAP();
        Assert.True(iap.IsPendingPurchase());
        int hardCurrency = CurrencyManager.Instance.HardCurrency;

        // Pending purchases are handled once the main screen loads. The pack is reported once,
        // sent to the transaction call as token/product/order, and credited; the one-time article
        // is activated without a purchase event.
        MainManager.Instance.LoadMainScreen();
        EngineHost.RunFrames(30);
        Assert.Equal(new[] { (true, "mobs.hc.small") }, m_Results);
        Assert.Equal(new[] { pending.purchaseToken + "/mobs.hc.small/" + pending.orderId }, TransactionCall.HostCalls);
        Assert.True(ShopManager.Instance.IsOneTimePurchaseActive("mobs.noads"));
        Assert.Single(LogCapture.Entries, e => e.Message.StartsWith("Analytics event RealMoney_Purchase_HCPack {Player_Persona=New, Spender_Persona=NonSpender"));
        Assert.Contains(LogCapture.Entries, e => e.Message.StartsWith("Analytics event NonSpender_New_CurrencyPack_Purchase {Pack_ID=mobs.hc.small, Price=1, Promotion=True"));
        Assert.Contains(LogCapture.Entries, e => e.Message == "Purchase tracked mobs.hc.small 1 CAD");
        // The credited amount is the article's 100 plus the active promotion's 20, and it is added
        // to both the balance and the bought total.
        Assert.Equal(20 + 100, ShopManager.Instance.GetHardCurrencyValueByExternalProductId("mobs.hc.small"));
        Assert.Equal((hardCurrency + 20 + 100, 20 + 100), (CurrencyManager.Instance.HardCurrency, CurrencyManager.Instance.HardCurrencyBought));
    }

    [Fact]
    public void ABoughtProductIsConsumedAndReportedToTheServer()
    {
        GoogleIAB.HostOpenStore(Sku("mobs.hc.small", "$1", 1000000), Sku("mobs.starter", "$5", 5000000));
        MainManager.Instance.GetType();
        IAPManager iap = StartIAP();
        ((IAPAndroid)iap.Store).PurchaseAndConsumeProduct("mobs.hc.small");
        GooglePurchase bought = GoogleIAB.HostCompletePurchase();
        EngineHost.RunFrames(2);
        Assert.Equal(new[] { (true, "mobs.hc.small") }, m_Results);
        Assert.Single(TransactionCall.HostCalls, c => c.StartsWith(bought.purchaseToken));
        // Another 400 frames bring no further event, so the purchase is never reported twice.
        EngineHost.RunFrames(400);
        Assert.Single(m_Results);

        iap.PurchaseProduct("mobs.starter");
        GoogleIAB.HostCompletePurchase();
        EngineHost.RunFrames(2);
        // The one-time article turns active within two frames, but its success event arrives only
        // after six more 1-second frames; the bought total then reads 500.
        Assert.True(ShopManager.Instance.IsOneTimePurchaseActive("mobs.starter"));
        EngineHost.RunFrames(6, 1f);
        Assert.Equal(new[] { (true, "mobs.hc.small"), (true, "mobs.starter") }, m_Results);
        Assert.Equal(500, CurrencyManager.Instance.HardCurrencyBought);

        // The cheat with TestTransaction sends a fixed token/product/order triple, while an
        // unknown argument makes RunCheat return false.
        Assert.True(CheatManager.RunCheat("IPOP", "TestTransaction"));
        Assert.Equal("purchaseToken/productID/orderID", TransactionCall.HostCalls.Last());
        Assert.False(CheatManager.RunCheat("IPOP", "Unknown"));
    }
}

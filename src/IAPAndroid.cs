/*
 * Drives Google Play in-app billing for the shop. Init subscribes to the billing manager's events
 * and starts billing; a supported result triggers an inventory query of every shop product id, and
 * that query's callback stores prices and owned purchases and reports the manager ready. A
 * purchase request starts a five-second timeout coroutine. The success, failure and consume
 * callbacks stop that timeout, grant hard currency or activate one-time purchases, and report the
 * result through OnTransactionCompleted. Consumed purchase tokens are also sent to the game
 * server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BelmeZa;
using com.garrarel.mobs.module.shop.template;

public class IAPAndroid : AbstractIAP
{
	private const string TEST_PURCHASE_01="mobs_android_purchase_test_01";
	
	bool m_BillingSupported;

	List<GoogleSkuInfo> m_SKUs;
	List<GooglePurchase> m_Purchases;
	
	private Coroutine m_Timeout;
	
	/// <summary>
	/// Coroutines for this class run on the IAPManager singleton, since StartCoroutine needs a
	/// MonoBehaviour; SafeStop must be given the same host to stop m_Timeout.
	/// </summary>
	MonoBehaviour CoroutineMonoBehaviour { get {return MonoSingleton<IAPManager>.Instance;} }

	/// <summary>
	/// Purchase tokens already credited in this run. It lives only in memory, so a consume callback
	/// repeated within the session grants currency at most once per token.
	/// </summary>
	List<string> listSessionPurchases = new List<string>();

	DateTime m_LastPurchase = DateTime.Now;

	public IAPAndroid()
	{
	}
	
	public override bool IsBillingSupported 
	{
		get {return m_BillingSupported;}
	}

	/// <summary>
	/// Handlers are attached before GoogleIAB.init so the billing-supported or not-supported
	/// callback cannot be missed. Calling Init twice without Destroy would attach every handler
	/// twice.
	/// </summary>
	public override void Init()
	{
		GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
		
		GoogleIAB.enableLogging(false);
		
		string publicKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
		
		GoogleIAB.init ( publicKey );
	}

	/// <summary>
	/// Must detach exactly the delegates attached in Init; otherwise the static manager events keep
	/// calling into this instance.
	/// </summary>
	public override void Destroy()
	{
		GoogleIABManager.billingSupportedEvent -= BillingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= BillingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}

	/// <summary>
	/// The timeout is started before the store request. If billing is unsupported the failure is
	/// reported at once with an empty product id, and no timeout runs.
	/// </summary>
	public override void PurchaseProduct(string aProductId)
	{
		if(m_BillingSupported)
		{
			m_IsBusy = true;
			
			m_Timeout = CoroutineMonoBehaviour.StartCoroutine(StartTimeout(aProductId));	
			GoogleIAB.purchaseProduct ( aProductId );
		}
		else
		{
			OnTransactionCompleted(false, string.Empty);
		}		
	}
	
	/// <summary>
	/// The product id is also passed as the second argument to purchaseProduct. The consume calls
	/// below pass purchase.developerPayload.
	/// </summary>
	public void PurchaseAndConsumeProduct(string aProductId)
	{
		if(m_BillingSupported)
		{
			m_IsBusy = true;
			
			m_Timeout = CoroutineMonoBehaviour.StartCoroutine(StartTimeout(aProductId));	
			GoogleIAB.purchaseProduct ( aProductId, aProductId );
		}
		else
		{
			OnTransactionCompleted(false, string.Empty);
		}		
	}

	/// <summary>
	/// Counts down five seconds of scaled game time, about 300 frames at 60 fps. Time.deltaTime is
	/// zero while Time.timeScale is zero, so a paused game never expires it. Unless a callback
	/// stops it first, the transaction is reported as failed.
	/// </summary>
	IEnumerator StartTimeout(string aProductId)
	{
		float timeout = 5;
		while(timeout > 0)
		{
			timeout -= Time.deltaTime;
			yield return null;
		}
		
		m_IsBusy = false;
		OnTransactionCompleted(false, aProductId);
	}
	
	/// <summary>
	/// Reads the currency code of the first SKU only, so it assumes all SKUs share one currency;
	/// "N/A" is returned before inventory arrives.
	/// </summary>
	public override string GetPriceCurrencyCode()
	{
		if(m_SKUs != null && m_SKUs.Count > 0)
		{
			return m_SKUs[0].priceCurrencyCode;
		}
		
		return "N/A";
	}

	public override double GetPriceInUSD(string aProductId)
	{
		if(m_SKUs != null && m_SKUs.Count > 0)
		{
			for(int i = 0; i < m_SKUs.Count; ++i)
			{
				if (m_SKUs[i].productId == aProductId)
				{
					// Store prices come in micros. For example, 4990000 micros becomes 4.99 and is
					// then multiplied by CurrencyRateManager.CurrencyRate.
					double price = (double)m_SKUs[i].priceAmountMicros / 1000000 * CurrencyRateManager.CurrencyRate;
					return price;
				}
			}
		}
		
		return 0;
	}

	public override float GetLocalizedPrice(string aProductId)
	{
		if(m_SKUs != null && m_SKUs.Count > 0)
		{
			for(int i = 0; i < m_SKUs.Count; ++i)
			{
				if (m_SKUs[i].productId == aProductId)
				{
					return (float)((double)m_SKUs[i].priceAmountMicros / 1000000);
				}
			}
		}
		
		// -1 means no price: inventory is missing or the id is unknown.
		return -1;
	}

	public override string GetLocalizedPriceString(string aProductId)
	{
		if(m_SKUs != null && m_SKUs.Count > 0)
		{
			for(int i = 0; i < m_SKUs.Count; ++i)
			{
				if (m_SKUs[i].productId == aProductId)
				{
					return m_SKUs[i].price;
				}
			}
		}
		
		return INVALID_LOCALIZED_PRICE;
	}

	/// <summary>
	/// The SKU list joins shop article external ids with one-time purchase ids. The same id may
	/// appear in both.
	/// </summary>
	void QueryInventory()
	{
		System.Collections.Generic.List<string> skuList = new List<string>();
		
		List<KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>> shopArticles = MonoSingleton<ShopManager>.Instance.GetPromoAndArticles();
		shopArticles.ForEach( (shopArt)=>{ skuList.Add(shopArt.Key.externalProductId); } );
		
		Dictionary<string, int> mapIdsAndOneTimePurchase = MonoSingleton<ShopManager>.Instance.GetOneTimePurchasesShop_ProductID();		
		foreach(string productId in mapIdsAndOneTimePurchase.Keys)
		{
			skuList.Add(productId);
		}
		
		// Stays false until queryInventorySucceededEvent or queryInventoryFailedEvent sets it
		// back.
		m_Initialized = false;
		GoogleIAB.queryInventory(skuList.ToArray());
	}

	#region Events
		
	void BillingSupportedEvent()
	{
		m_BillingSupported = true;
		QueryInventory();
	}

	/// <summary>
	/// Initialization is marked done even without billing, so code waiting on ManagerReady is not
	/// left hanging.
	/// </summary>
	void BillingNotSupportedEvent( string error )
	{		
		m_BillingSupported = false;
		m_Initialized = true;
		ManagerReady();
	}

	void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		Prime31.Utils.logObject( purchases );
		Prime31.Utils.logObject( skus );
		m_SKUs = skus;
		m_ProductListFetched = true;

		// Purchases the store still holds unconsumed. IsPendingPurchase, ConsumePendingPurchase
		// and the consume callback read this list.
		m_Purchases = purchases;

		m_IsCurrencyCodeFetched = true;

		m_Initialized = true;
		ManagerReady();
	}

	/// <summary>
	/// A failed query still ends initialization. m_SKUs stays null, so the price getters return
	/// their fallback values.
	/// </summary>
	void queryInventoryFailedEvent( string error )
	{
		m_IsCurrencyCodeFetched = true;
		m_Initialized = true;
		ManagerReady();
	}
	
	void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
	{
	}
	
	/// <summary>
	/// Expects m_SKUs to be set; it is only assigned by a successful inventory query.
	/// </summary>
	GoogleSkuInfo GetSKUByProductId(string aProductId)
	{
		for(int i = 0; i < m_SKUs.Count; ++i)
		{
			if(aProductId == m_SKUs[i].productId)
				return m_SKUs[i];
		}
		return null;
	}
	
	public bool IsPendingPurchase()
	{
		return (m_Purchases != null && m_Purchases.Count > 0);
	}

	/// <summary>
	/// i is not advanced after a consume request, and the request is asynchronous, so the next pass
	/// sees the same entry. Its id equals lastProcessedProductID and the loop breaks. With [A
	/// currency pack, B], only A is consumed. With [X one-time, A], X is skipped and activated,
	/// then A is consumed.
	/// </summary>
	public void ConsumePendingPurchase(bool aForseEvenNonConsumable = false)
	{
		if(m_Purchases != null)
		{
			int i = 0;
			string lastProcessedProductID = string.Empty;
			while(i < m_Purchases.Count)
			{
				GooglePurchase purchase = m_Purchases[i];
				if(purchase.productId == lastProcessedProductID)
				{
					break;
				}
				
				lastProcessedProductID = purchase.productId;
				// A positive hard-currency value marks a consumable currency pack; zero sends the
				// purchase to the skip branch unless forced.
				int quantity = MonoSingleton<ShopManager>.Instance.GetHardCurrencyValueByExternalProductId(purchase.productId);
				
				// consume everything
				if(quantity > 0 || aForseEvenNonConsumable)
				{
					if(MonoSingleton<ShopManager>.Instance.IsOneTimePurchase(purchase.productId))
					{
						// do nothing and consume
					}					

					ConsumeProduct(purchase.developerPayload);
				}
				// jump everything
				else
				{
					++i;
					// but activate one-time purchase if necessary
					if(MonoSingleton<ShopManager>.Instance.IsOneTimePurchase(purchase.productId))
					{
						// Activation waits until ShopManager exists and is initialized.
						MonoSingleton<MainManager>.Instance.StartCoroutine(waitShopReadyThen(()=>{
							DoConsumeOrActivate(purchase);
						}));
					}					
				}
			}
		}		
	}
	
	// this event is called when a purchase succeeds
	void purchaseSucceededEvent( GooglePurchase purchase )
	{
		m_IsBusy = false;		
		// Consumables are only sent to consume here. Their completion, and the stopping of the
		// timeout, happen in consumePurchaseSucceededEvent. One-time purchases finish inside this
		// callback.
		MonoSingleton<MainManager>.Instance.StartCoroutine(waitShopReadyThen(()=>{
			DoConsumeOrActivate(purchase);
			// a one-time purchase is not consumed: activated, it ends here
			if(MonoSingleton<ShopManager>.Instance.IsOneTimePurchase(purchase.productId))
			{
				CoroutineExtensions.SafeStop(m_Timeout, CoroutineMonoBehaviour);
				OnTransactionCompleted(true, purchase.productId);
			}
		}));		
	}
	
	/// <summary>
	/// Polls once per frame with no limit, so the callback runs only after ShopManager reports
	/// Initialized.
	/// </summary>
	IEnumerator waitShopReadyThen(Action aCallback)
	{
		while(MonoSingleton<ShopManager>.Instance == null 
			|| !MonoSingleton<ShopManager>.Instance.Initialized)
		{			
			yield return null;
		}
		
		if (aCallback != null)
		{
			aCallback();
		}
	}
	
	void DoConsumeOrActivate(GooglePurchase purchase)
	{
		if(MonoSingleton<ShopManager>.Instance.IsOneTimePurchase(purchase.productId))
		{
			MonoSingleton<ShopManager>.Instance.ActivateOneTimePurchase(purchase.productId);
		}
		else
		{
			GoogleIAB.consumeProduct(purchase.developerPayload);
		}		
	}
	
	void purchaseFailedEvent( string error, int response )
	{		
		OnTransactionCompleted(false, string.Empty);
		m_IsBusy = false;
		CoroutineExtensions.SafeStop(m_Timeout, CoroutineMonoBehaviour);
	}

	/// <summary>
	/// Sets busy because the consume result arrives later in a callback; GiveProductToPlayer or the
	/// shop-only branch clears it.
	/// </summary>
	public void ConsumeProduct(string aSKU)
	{
		GoogleIAB.consumeProduct(aSKU);
		m_IsBusy = true;
	}
	
	void consumePurchaseSucceededEvent( GooglePurchase purchase )
	{
		// Removes every pending entry with this product id. Currency is granted only when pending
		// purchases existed; otherwise only completion is reported.
		if (purchase != null && purchase.purchaseToken != null)
		{
			if(m_Purchases != null && m_Purchases.Count > 0)
			{
				for(int i=0; i < m_Purchases.Count; ++i)
				{
					if(m_Purchases[i].productId == purchase.productId)
					{
						m_Purchases.RemoveAt(i);
					}
				}

				if(!listSessionPurchases.Contains(purchase.purchaseToken))
				{
					listSessionPurchases.Add(purchase.purchaseToken);
					GiveProductToPlayer(purchase.productId);
				}
			}
			else
			{	// shop only 
				OnTransactionCompleted(true, purchase.productId);
				m_IsBusy = false;
			}
			
			GoogleSkuInfo skuinfo = GetSKUByProductId(purchase.productId);
			if(skuinfo != null)
			{
			}
			
			
			// Every consumed purchase is sent to the server with its token, product id and order
			// id, with an empty string when there is no order id. The answer callback ignores the
			// result.
			MonoSingleton<ServerManager>.Instance.StartCoroutine (
				TransactionCall.GetInstance()
				.CallTransactionAndroid(purchase.purchaseToken.ToString(), 
			                        	purchase.productId.ToString(), 
			                        	purchase.orderId != null ? purchase.orderId.ToString() : string.Empty, 
			                        	OnTransactionServiceAnswer)
			);
		}
		
		// Runs even when purchase or its token is null, so the timeout never fires after any
		// consume callback.
		CoroutineExtensions.SafeStop(m_Timeout, CoroutineMonoBehaviour);
	}
	
	void OnTransactionServiceAnswer()
	{
		// do nothing.
	}

	void consumePurchaseFailedEvent( string error )
	{
		CoroutineExtensions.SafeStop(m_Timeout, CoroutineMonoBehaviour);
		OnTransactionCompleted(false, string.Empty);
	}
	
	/// <summary>
	/// Analytics are sent before the currency is added, and completion is reported last.
	/// </summary>
	void GiveProductToPlayer(string aProductId)
	{
		int quantity = MonoSingleton<ShopManager>.Instance.GetHardCurrencyValueByExternalProductId(aProductId);
		
		SendAnalyticOnPurchase(aProductId);
		MonoSingleton<CurrencyManager>.Instance.AddHardCurrency(quantity, true);

		m_IsBusy = false;
		OnTransactionCompleted(true, aProductId);
	}
	
	#endregion
	
	private void SendAnalyticOnPurchase(string aProductId)
	{
		// The promotion flag is true when ShopManager has an active promo for this external id.
		Promo promo = MonoSingleton<ShopManager>.Instance.GetActivePromoByExternalProductId(aProductId);
		bool HasPromotion = promo != null;
		
		{
			Dictionary<string, object> eventArgs = new Dictionary<string, object>();		
			eventArgs.Add( MonoSingleton<AnalyticsManager>.Instance.PlayerPersonaID, MonoSingleton<AnalyticsManager>.Instance.PlayerPersona );
			eventArgs.Add( MonoSingleton<AnalyticsManager>.Instance.SpenderPersonaID, MonoSingleton<AnalyticsManager>.Instance.SpenderPersona );
			eventArgs.Add( MonoSingleton<AnalyticsManager>.Instance.GameAgeID, MonoSingleton<AnalyticsManager>.Instance.GameAge );
			eventArgs.Add( MonoSingleton<AnalyticsManager>.Instance.SessionPlayedID, MonoSingleton<AnalyticsManager>.Instance.SessionPlayed );
			eventArgs.Add( "Pack_ID", aProductId );
			eventArgs.Add( "Promotion", HasPromotion );
			eventArgs.Add( MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestigeID, MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestige );
			eventArgs.Add( MonoSingleton<AnalyticsManager>.Instance.CurrentLevelID, MonoSingleton<AnalyticsManager>.Instance.CurrentLevel );
			eventArgs.Add( "Price", MonoSingleton<IAPManager>.Instance.GetPriceInUSD( aProductId ) );
            eventArgs.Add(MonoSingleton<AnalyticsManager>.Instance.PerfectWaveRatioID, MonoSingleton<AnalyticsManager>.Instance.GetPerfectWaveRatio());
			
			ReportingUtil.SendEvent( "RealMoney_Purchase_HCPack", eventArgs, true );
		}
		
		{
			Dictionary<string, object> eventArgs = new Dictionary<string, object>();		
			eventArgs.Add( "Pack_ID", aProductId );
			eventArgs.Add( "Price", MonoSingleton<IAPManager>.Instance.GetPriceInUSD( aProductId ) );
			eventArgs.Add( "Promotion", HasPromotion );
            eventArgs.Add(MonoSingleton<AnalyticsManager>.Instance.PerfectWaveRatioID, MonoSingleton<AnalyticsManager>.Instance.GetPerfectWaveRatio());
			
			// The event name is built from the spender and player persona values joined with "_"
			// plus a fixed suffix.
			ReportingUtil.SendEvent( MonoSingleton<AnalyticsManager>.Instance.SpenderPersona + "_" + MonoSingleton<AnalyticsManager>.Instance.PlayerPersona + "_CurrencyPack_Purchase", eventArgs, true );
		}

		// Reports the localized store price, which is -1 if the SKU is unknown, with the first
		// SKU's currency code.
		FacebookEventTracker.Instance().ReportPurchase(aProductId, GetPriceCurrencyCode(), GetLocalizedPrice(aProductId));
	}

	#region cheat

    /// <summary>
    /// Registered through the BelmeZa Cheat attribute as "IPOP" / "TestTransaction". It sends fixed
    /// literal strings through the same server transaction call with a no-op callback.
    /// </summary>
    [BelmeZa.Cheat("IPOP", "TestTransaction", false)]
    static void CheatCallIPOPTransaction()
    {
        MonoSingleton<ServerManager>.Instance.StartCoroutine(
									TransactionCall.GetInstance()
									.CallTransactionAndroid(
										"purchaseToken", 
										"productID", 
										"orderID", 
										() => { } )
            				 );
    }
	#endregion
}

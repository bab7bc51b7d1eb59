using System;
using BelmeZa;

/// <summary>
/// A platform's store, as the IAP manager uses it.
/// </summary>
public abstract class AbstractIAP
{
    public const string INVALID_LOCALIZED_PRICE = "-";

    protected bool m_IsBusy;
    protected bool m_Initialized;
    protected bool m_ProductListFetched;
    protected bool m_IsCurrencyCodeFetched;

    public bool IsBusy { get { return m_IsBusy; } }
    public bool Initialized { get { return m_Initialized; } }

    public abstract bool IsBillingSupported { get; }
    public abstract void Init();
    public abstract void Destroy();
    public abstract void PurchaseProduct(string aProductId);
    public abstract string GetPriceCurrencyCode();
    public abstract double GetPriceInUSD(string aProductId);
    public abstract float GetLocalizedPrice(string aProductId);
    public abstract string GetLocalizedPriceString(string aProductId);

    /// <summary>
    /// A purchase ended: its success and product go to the IAP manager's purchase event.
    /// </summary>
    protected void OnTransactionCompleted(bool aSuccess, string aProductId)
    {
        MonoSingleton<IAPManager>.Instance.OnPurchaseEvent.Invoke(aSuccess, aProductId);
    }

    protected void ManagerReady()
    {
        MonoSingleton<IAPManager>.Instance.StoreReady();
    }
}

/// <summary>
/// In-app purchases through the platform's store.
/// </summary>
public class IAPManager : MonoSingleton<IAPManager>
{
    public AllalorEvent<bool, string> OnPurchaseEvent = new AllalorEvent<bool, string>();
    public AllalorEvent OnReadyEvent = new AllalorEvent();

    AbstractIAP m_Store;

    public AbstractIAP Store { get { return m_Store; } }
    public bool Initialized { get; private set; }

    protected override void Init()
    {
        m_Store = new IAPAndroid();
        m_Store.Init();
    }

    protected override void OnDestroy()
    {
        m_Store.Destroy();
        base.OnDestroy();
    }

    internal void StoreReady()
    {
        Initialized = true;
        OnReadyEvent.Invoke();
    }

    public void PurchaseProduct(string aProductId)
    {
        m_Store.PurchaseProduct(aProductId);
    }

    public bool IsPendingPurchase()
    {
        return ((IAPAndroid)m_Store).IsPendingPurchase();
    }

    public void VerifyPendingPurchase()
    {
        ((IAPAndroid)m_Store).ConsumePendingPurchase();
    }

    public double GetPriceInUSD(string aProductId)
    {
        return m_Store.GetPriceInUSD(aProductId);
    }

    /// <summary>
    /// Restoring purchases is for the iOS store; this store has nothing to restore.
    /// </summary>
    public bool UserCanRestore()
    {
        return false;
    }
}

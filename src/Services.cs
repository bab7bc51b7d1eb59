using System;
using System.Collections.Generic;
using System.Linq;
using BelmeZa;
using UnityEngine;

/// <summary>
/// The player's online profile.
/// </summary>
public class ProfileManager : MonoSingleton<ProfileManager>
{
}

/// <summary>
/// The game's server side: the internet's availability and the moment it comes back; what runs
/// against the server runs on it.
/// </summary>
public class ServerManager : MonoSingleton<ServerManager>
{
    bool m_WasAvailable;

    public event Action OnInternetOnline;

    public bool InternetAvailable
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    void Update()
    {
        bool available = InternetAvailable;
        if (available && !m_WasAvailable && OnInternetOnline != null)
        {
            OnInternetOnline();
        }
        m_WasAvailable = available;
    }
}

public static class CurrencyRateManager
{
    /// <summary>
    /// US dollars for one unit of the store's currency.
    /// </summary>
    public static double CurrencyRate = 1.0;
}

/// <summary>
/// Sends the game's analytics events; here, to the engine log.
/// </summary>
public static class ReportingUtil
{
    public static void SendEvent(string aEventName)
    {
        SendEvent(aEventName, new Dictionary<string, object>(), false);
    }

    public static void SendEvent(string aEventName, Dictionary<string, object> aArgs, bool aImportant)
    {
        Debug.Log("Analytics event " + aEventName + " {" + string.Join(", ", aArgs.Select(a => a.Key + "=" + a.Value).ToArray()) + "}");
    }
}

/// <summary>
/// Reports purchases to the ad network's tracker; here, to the engine log.
/// </summary>
public class FacebookEventTracker
{
    static readonly FacebookEventTracker m_Instance = new FacebookEventTracker();

    public static FacebookEventTracker Instance()
    {
        return m_Instance;
    }

    public void ReportPurchase(string aProductId, string aCurrencyCode, float aPrice)
    {
        Debug.Log("Purchase tracked " + aProductId + " " + aPrice + " " + aCurrencyCode);
    }
}

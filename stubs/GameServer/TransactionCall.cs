// Stand-in for the game server's transaction call: no server is reached. Each call is kept for the
// host to read, and the answer callback runs at once.
using System;
using System.Collections;
using System.Collections.Generic;

public class TransactionCall
{
    static readonly TransactionCall s_Instance = new TransactionCall();

    /// <summary>Host-facing: each call made, as "token/productId/orderId".</summary>
    public static readonly List<string> HostCalls = new List<string>();

    public static TransactionCall GetInstance() { return s_Instance; }

    public IEnumerator CallTransactionAndroid(string aPurchaseToken, string aProductId, string aOrderId, Action aOnAnswer)
    {
        HostCalls.Add(aPurchaseToken + "/" + aProductId + "/" + aOrderId);
        if (aOnAnswer != null) aOnAnswer();
        yield break;
    }
}

// Stand-in for the AppsFlyer attribution SDK (global AppsFlyer class): each event and receipt handed
// to it is logged as one line; nothing is sent.
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The AppsFlyer calls the game makes. Events and receipts are logged; no callbacks are sent.
/// </summary>
public static class AppsFlyer
{
    public static void init(string devKey)
    {
    }

    public static void setAppID(string appId)
    {
    }

    public static void setIsDebug(bool isDebug)
    {
    }

    public static void createValidateInAppListener(string callbackObject, string successMethod, string failureMethod)
    {
    }

    public static void loadConversionData(string callbackObject, string successMethod, string failureMethod)
    {
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        UnityEngine.Debug.Log("AppsFlyer: " + eventName + " " + string.Join(", ", (eventValues ?? new Dictionary<string, string>()).Select(pair => pair.Key + "=" + pair.Value)));
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParameters)
    {
        UnityEngine.Debug.Log("AppsFlyer: receipt " + price + " " + currency);
    }
}

// Stand-in for the AppsFlyer attribution SDK (global AppsFlyer class): tracks nothing, sends nothing.
using System.Collections.Generic;

/// <summary>
/// The AppsFlyer calls the game makes. Nothing is tracked and no callbacks are sent.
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
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParameters)
    {
    }
}

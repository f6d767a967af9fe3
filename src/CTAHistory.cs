/*
 * Counts how often one named call-to-action is shown and converted. The totals are loaded from
 * key-value storage when the object is built, and each increment is written straight back. The
 * per-session count and the last impression time are kept only in memory.
 */
using MelriLor.Core.Storage;

public class CTAHistory
{
    public float lastImpressionTime;
    public int numImpressionsThisSession;
    public int totalImpressions;
    
    public int totalConversions;
    
    private string eventName;
    
    public CTAHistory(string _eventName)
    {
        eventName = _eventName;
        // The storage key is built from the event name, so every instance made with the same name
        // reads and writes the same totals. 0 is passed as the fallback value.
        totalImpressions = (int) KeyValueStorage.GetValue(ImpressionProfileID, 0);
        totalConversions = (int) KeyValueStorage.GetValue(ConversionProfileID, 0);
    }
    
    private string ImpressionProfileID
    {
        get { return "cta_impression_" + eventName; }
    }

    private string ConversionProfileID
    {
        get { return "cta_conversion_" + eventName; }
    }

    public void IncrementViews()
    {
        numImpressionsThisSession++;
        totalImpressions++;
        // Real time since startup is used, so the timestamp keeps advancing while the game is
        // paused or time-scaled.
        lastImpressionTime = UnityEngine.Time.realtimeSinceStartup;
        KeyValueStorage.SetValue(ImpressionProfileID, totalImpressions);
    }

    public void IncrementConversions()
    {
        totalConversions++;
        KeyValueStorage.SetValue(ConversionProfileID, totalConversions);
    }
}

// Stand-in for the Google Analytics plugin (GoogleAnalyticsV3) that ObvoTo.GoogleSDK.GA hands events to: it logs them.
using UnityEngine;

public class GoogleAnalyticsV3
{
    public static readonly GoogleAnalyticsV3 instance = new GoogleAnalyticsV3();

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Debug.Log("GA event: " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
    }
}

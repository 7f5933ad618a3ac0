/*
 * Wraps GoogleAnalyticsV3: the ranger and Go events turn their flag into an action string and go
 * through LogEvent.
 */
namespace ObvoTo.GoogleSDK {
    /// <summary>
    /// The game's analytics events, handed to Google Analytics.
    /// </summary>
    public static class GA {
        public static void LogEvent(string category, string action) {
            // Events without a number carry value 0.
            LogEvent(category, action, 0);
        }

        public static void LogEvent(string category, string action, long value) {
            // Every event goes out with an empty label; only the value varies.
            GoogleAnalyticsV3.instance.LogEvent(category, action, string.Empty, value);
        }

        public static void OnBuyRanger(bool all) {
            LogEvent("Ranger", all ? "Buy All" : "Buy One");
        }

        public static void OnGo(bool defaultRanger) {
            LogEvent("Go", defaultRanger ? "Default Ranger" : "Changed Ranger");
        }

        public static void OnUseRangerCrystal() {
            LogEvent("Ranger", "Use Crystal");
        }
    }
}

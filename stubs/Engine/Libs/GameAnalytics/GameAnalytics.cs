// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): no network; every call is recorded in
// GameAnalytics.Events and logged as one line.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Undefined = 0,
        Start = 1,
        Complete = 2,
        Fail = 3
    }

    public enum GAResourceFlowType
    {
        Undefined = 0,
        Source = 1,
        Sink = 2
    }

    public static class GameAnalytics
    {
        /// <summary>Every call made, as a readable line ("design lobby_time 12", ...).</summary>
        public static readonly List<string> Events = new List<string>();

        public static void Initialize()
        {
            Record("initialize");
        }

        public static void SetCustomId(string customId)
        {
            Record("custom_id " + customId);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Record("design " + eventName + " " + eventValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            Record("progression " + progressionStatus + " " + progression01 + ":" + progression02);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
        {
            Record("progression " + progressionStatus + " " + progression01 + ":" + progression02 + " score " + score);
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Record("resource " + flowType + " " + currency + " " + amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + itemType + ":" + itemId);
        }

        /// <summary>
        /// Every call is recorded exactly as given, while the real GameAnalytics SDK checks event
        /// strings against its rules and drops invalid ones instead of sending them.
        /// </summary>
        private static void Record(string line)
        {
            lock (Events) Events.Add(line);
            Debug.Log("[GameAnalytics] " + line);
        }
    }
}

// Stand-in for the iOS haptics plugin (TapticPlugin): there is no vibration motor here; calls are recorded in
// TapticManager.Calls.
using System.Collections.Generic;

namespace TapticPlugin
{
    public enum ImpactFeedback
    {
        Light,
        Medium,
        Heavy
    }

    public enum NotificationFeedback
    {
        Success,
        Warning,
        Error
    }

    public static class TapticManager
    {
        /// <summary>"Impact Light", "Notification Error", ...</summary>
        public static readonly List<string> Calls = new List<string>();

        public static void Impact(ImpactFeedback feedback)
        {
            lock (Calls) Calls.Add("Impact " + feedback);
        }

        public static void Notification(NotificationFeedback feedback)
        {
            lock (Calls) Calls.Add("Notification " + feedback);
        }
    }
}

// Stand-in for the Facebook Unity SDK (Facebook.Unity.FB): never initialised here (nothing calls FB.Init), so
// IsInitialized stays false; ActivateApp only records the call.
namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Number of ActivateApp calls.</summary>
        public static int ActivateAppCalls { get; private set; }

        public static void ActivateApp()
        {
            ActivateAppCalls++;
            UnityEngine.Debug.Log("[FB] ActivateApp");
        }
    }
}

// Stand-in for the Unity engine's device API: UnityEngine.Screen (1920x1080 landscape by default; size,
// orientation and safe area kept as values), Cursor (the cursor set is recorded), SystemInfo (from the host
// machine) and the enums ScreenOrientation, CursorMode.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    /// <summary>The screen: a size (default 1920x1080), orientation and safe area kept as values.</summary>
    public static class Screen
    {
        private static int s_Width;
        private static int s_Height;
        private static Rect? s_SafeArea;
        private static ScreenOrientation s_Orientation;

        static Screen() { ResetState(); }

        internal static void ResetState()
        {
            s_Width = 1920;
            s_Height = 1080;
            s_SafeArea = null;
            s_Orientation = ScreenOrientation.LandscapeLeft;
        }

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }

        /// <summary>Current orientation; setting AutoRotation keeps the current physical one.</summary>
        public static ScreenOrientation orientation
        {
            get { return s_Orientation; }
            set { if (value != ScreenOrientation.AutoRotation) s_Orientation = value; }
        }

        /// <summary>The full screen unless a safe area was set (stand-in setter, e.g. to mimic a notch).</summary>
        public static Rect safeArea
        {
            get { return s_SafeArea ?? new Rect(0f, 0f, s_Width, s_Height); }
            set { s_SafeArea = value; }
        }
    }

    /// <summary>The mouse cursor: the texture last set is kept.</summary>
    public static class Cursor
    {
        static Cursor() { ResetState(); }

        internal static void ResetState()
        {
            currentTexture = null;
        }

        /// <summary>Texture of the last SetCursor (null = the system cursor). Stand-in record.</summary>
        public static Texture2D currentTexture { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            currentTexture = texture;
        }
    }

    /// <summary>Facts about the host machine.</summary>
    public static class SystemInfo
    {
        private static string s_Id;

        /// <summary>Stable per machine and user: SHA-1 hex of the machine and user names.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_Id == null)
                {
                    using (var sha = SHA1.Create())
                    {
                        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                        var sb = new StringBuilder();
                        foreach (var b in bytes) sb.Append(b.ToString("x2"));
                        s_Id = sb.ToString();
                    }
                }
                return s_Id;
            }
        }
    }
}

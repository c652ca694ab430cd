// Stand-in for the Unity engine's UnityEngine.ColorUtility: HTML colour strings to and from Color.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        static readonly Dictionary<string, Color> s_Named = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "red", Color.red }, { "green", new Color(0f, 0.5f, 0f) }, { "blue", Color.blue }, { "white", Color.white },
            { "black", Color.black }, { "yellow", new Color(1f, 1f, 0f) }, { "cyan", Color.cyan }, { "magenta", Color.magenta },
            { "gray", Color.gray }, { "grey", Color.gray }, { "clear", Color.clear }, { "orange", new Color(1f, 0.647f, 0f) },
            { "purple", new Color(0.5f, 0f, 0.5f) }, { "lime", new Color(0f, 1f, 0f) },
        };


        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            // Names are looked up only in s_Named, so names outside it, such as navy or teal,
            // return false here. Unity's parser accepts them.
            if (htmlString[0] != '#') return s_Named.TryGetValue(htmlString, out color);
            var h = htmlString.Substring(1);
            if (h.Length == 3 || h.Length == 4)
            {
                var e = "";
                foreach (var ch in h) e += new string(ch, 2);
                h = e;
            }
            if (h.Length != 6 && h.Length != 8) return false;
            var bytes = new byte[4] { 0, 0, 0, 255 };
            for (int i = 0; i < h.Length / 2; i++)
                if (!byte.TryParse(h.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i])) return false;
            color = new Color32(bytes[0], bytes[1], bytes[2], bytes[3]);
            return true;
        }
    }
}

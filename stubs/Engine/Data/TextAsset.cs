// Stand-in for the Unity engine's UnityEngine.TextAsset (a text file imported as an asset): holds the file's text.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() : this("") { }

        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }
}

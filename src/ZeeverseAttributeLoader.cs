/*
 * Fetches PNG textures by name and caches each one in an Attributes folder under
 * persistentDataPath. GetTexture tries the cached file first; otherwise it downloads from the base
 * URL and writes the result to the cache. CheckSize and ClearFiles measure and empty that folder,
 * and keep the static size in step.
 */
using System.Threading.Tasks;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class ZeeverseAttributeLoader
{
     /// <summary>
     /// Each file is requested as this base, a slash, the name and .png.
     /// </summary>
     private const string AWSBucket = "https://cdn.example/attributes";

    /// <summary>
    /// Total bytes last measured by CheckSize, or 0 after ClearFiles; downloads do not update it.
    /// </summary>
    public static float size;

    public static async Task<Texture2D> GetTexture(string name)
    {
        //Check Local
        var localFile = LoadFile(name);
        if (localFile != null)
        {
            return localFile;
        }

        try
        {
            using var uwr = UnityWebRequestTexture.GetTexture(AWSBucket + "/" + name + ".png");
            await uwr.SendWebRequest();
            localFile = DownloadHandlerTexture.GetContent(uwr);
            SaveFile(name, localFile.EncodeToPNG());
        }      
        catch (System.Exception e)
        {
            // Any failure is logged. If the download fails, the result is null, but a texture
            // already decoded before saving failed is still returned.
            Debug.LogError(string.Format("Error downloading file: {0}. \n{1}", name, e));
        }

        return localFile;
    }

    private static void SaveFile(string name, byte[] bytes)
    {
        Directory.CreateDirectory(RootDirectoryPath);
        File.WriteAllBytes(RootDirectoryPath + "/" + name + ".png", bytes);
    }

    private static Texture2D LoadFile(string name)
    {
        var path = RootDirectoryPath + "/" + name + ".png";

        if (File.Exists(path))
        {
            var bytes = File.ReadAllBytes(path);
            // LoadImage replaces the 256 by 256 size and the format with those of the PNG.
            var tex = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            tex.LoadImage(bytes);
            return tex;
        }

        return null;
    }

    public static void CheckSize()
    {
        var bytes = 0f;
        var parentDir = RootDirectoryPath ?? "";
        if (!Directory.Exists(parentDir))
        {
            Directory.CreateDirectory(parentDir);
        }
        DirectoryInfo directory = new DirectoryInfo(parentDir);
        var files = directory.GetFiles();

        // Counts only files directly in the folder, not those in subfolders.
        for (int i = 0; i < files.Length; i++)
        {
            bytes += files[i].Length;
        }

        size = bytes;
    }

    public static void ClearFiles()
    {
        size = 0;
        DirectoryInfo directory = new DirectoryInfo(RootDirectoryPath ?? "");
        var files = directory.GetFiles();

        for (int i = files.Length - 1; i >= 0; i--)
        {
            files[i].Delete();
        }
    }

    static string RootDirectoryPath => Application.persistentDataPath + "/Attributes";
}

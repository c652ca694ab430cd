using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class ZeeverseAvatarLoader
{
    public const string largeFolder = "l";
    public const string smallFolder = "s";

    public static void LoadAvatar(string imageLink, Action<Texture2D> textureCallback, AvatarAsyncLoader.AvatarSize size)
    {
        // The cache key is a hex SHA-1 of the link, 40 characters; an empty link gives an empty
        // key.
        var inFile = LoadFile(GetStringSha256Hash(imageLink), size);
        if (inFile == null)
        {
            // On a cache miss, TextureCallback2 is passed in so a successful download is written
            // to disk for the next call.
            ZeeverseApi.LoadAvatar(imageLink,textureCallback,TextureCallback2, size);
            return;
        }
        
        textureCallback.Invoke(inFile);
    }

    private static string GetStringSha256Hash(string text)
    {
        if (String.IsNullOrEmpty(text))
            return String.Empty;

        using (var sha1 = new SHA1Managed())
        {
            var textData = Encoding.UTF8.GetBytes(text);
            var hash = sha1.ComputeHash(textData);
            var hexadecimal = BitConverter.ToString(hash).Replace("-", String.Empty);
            return hexadecimal;
        }
    }

    private static void TextureCallback2(string imageLink, Texture2D texutre, AvatarAsyncLoader.AvatarSize size)
    {
        SaveFile(GetStringSha256Hash(imageLink) +".png",texutre.EncodeToPNG(), size);
    } 

    private static void SaveFile(string name, byte[] bytes, AvatarAsyncLoader.AvatarSize size)
    {
        // Only Big goes to the "l" folder; every other size shares "s".
        var sizeString = size == AvatarAsyncLoader.AvatarSize.Big ? largeFolder : smallFolder;
        
        Directory.CreateDirectory(RootDirectoryPath+"/" + sizeString );
        File.WriteAllBytes(RootDirectoryPath + "/"+sizeString+"/"+ name,bytes);
    }
    
    private static Texture2D LoadFile(string name, AvatarAsyncLoader.AvatarSize size)
    {
        var sizeString = size == AvatarAsyncLoader.AvatarSize.Big ? largeFolder : smallFolder;
        var fileDir =  RootDirectoryPath + "/"+sizeString+"/"+ name+".png";
        if (File.Exists(fileDir))
        {
            var bytes = File.ReadAllBytes(fileDir);
            // The 256x256 size is a placeholder; LoadImage resizes the texture to the PNG's real
            // dimensions.
            var t = new Texture2D(256,256, TextureFormat.RGBA32, false);
            t.LoadImage(bytes);
            return t;
        }
        return null;
    }

    /// <summary>
    /// Total bytes of both cache folders, set by CheckSize and reset by ClearFiles; float loses
    /// precision on very large totals.
    /// </summary>
    public static float size = 0;
    public static void CheckSize()
    {
        // Get File Size
        float fileSize = 0;
        string inFolder = RootDirectoryPath + "/"+largeFolder+"/";
        // Creates the folders first, so GetFiles does not throw before any avatar has been saved.
        if (!Directory.Exists(inFolder)){
            Directory.CreateDirectory(inFolder);
        }
        DirectoryInfo inDirectory = new DirectoryInfo(inFolder);
        FileInfo[] files = inDirectory.GetFiles();
        for (int i = 0; i < files.Length; i++){
            fileSize = fileSize + files[i].Length;
        }

        // Get File Size
        float fileSize2 = 0;
        string inFolder2 = RootDirectoryPath + "/"+smallFolder+"/";
        if (!Directory.Exists(inFolder2)){
            Directory.CreateDirectory(inFolder2);
        }
        DirectoryInfo inDirectory2 =  new DirectoryInfo (inFolder2);
        FileInfo[] files2 = inDirectory2.GetFiles();
        for (int i = 0; i < files2.Length; i++){
            fileSize2 = fileSize2 + files2[i].Length;
        }

        size = fileSize+fileSize2;
    }
    public static void ClearFiles()
    {
        size = 0;
        // Folders are not created here; if CheckSize or SaveFile has not run yet, GetFiles throws
        // DirectoryNotFoundException.
        DirectoryInfo inDirectory = new DirectoryInfo(RootDirectoryPath + "/"+largeFolder+"/");
        FileInfo[] files = inDirectory.GetFiles();
        for (int i = files.Length - 1; i >= 0; i--){
            files[i].Delete();
        }

        DirectoryInfo inDirectory2 = new DirectoryInfo(RootDirectoryPath + "/"+smallFolder+"/");
        FileInfo[] files2 = inDirectory2.GetFiles();
        for (int i = files2.Length - 1; i >= 0; i--){
            files2[i].Delete();
        }
    }

    private static string RootDirectoryPath => Application.persistentDataPath + "/Avatars";
}

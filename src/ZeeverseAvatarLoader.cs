/*
 * Keeps a disk cache of avatar textures under persistentDataPath/Avatars. Big textures go in an l
 * folder and any other size in an s folder, and each file is named by the hex SHA-1 of the image
 * link plus .png. LoadAvatar answers from disk when it can. Otherwise ZeeverseApi.LoadAvatar
 * downloads the image and is handed SaveDownloadedTexture to store the result. CheckSize totals
 * the bytes in both folders into size, and ClearFiles deletes those files and resets size.
 */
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
        var inFile = LoadFile(GetStringSha1Hash(imageLink), size);
        if (inFile == null)
        {
            // On a cache miss, SaveDownloadedTexture is passed in so a successful download is written
            // to disk for the next call.
            ZeeverseApi.LoadAvatar(imageLink,textureCallback,SaveDownloadedTexture, size);
            return;
        }
        
        textureCallback.Invoke(inFile);
    }

    /// <summary>
    /// Returns the 20-byte SHA-1 as 40 uppercase hex characters, with BitConverter's dashes
    /// removed. A null or empty link gives an empty string instead of a hash.
    /// </summary>
    private static string GetStringSha1Hash(string text)
    {
        if (String.IsNullOrEmpty(text))
            return String.Empty;

        using (var sha1 = new SHA1Managed())
        {
            var textData = Encoding.UTF8.GetBytes(text);
            var hash = sha1.ComputeHash(textData);
            return BitConverter.ToString(hash).Replace("-", String.Empty);
        }
    }

    private static void SaveDownloadedTexture(string imageLink, Texture2D texture, AvatarAsyncLoader.AvatarSize size)
    {
        SaveFile(GetStringSha1Hash(imageLink) +".png",texture.EncodeToPNG(), size);
    } 

    private static void SaveFile(string name, byte[] bytes, AvatarAsyncLoader.AvatarSize size)
    {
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
            // The 256x256 size is a placeholder; LoadImage resizes the texture to the PNG's own
            // dimensions.
            var t = new Texture2D(256,256, TextureFormat.RGBA32, false);
            t.LoadImage(bytes);
            return t;
        }
        return null;
    }

    /// <summary>
    /// Total bytes of both cache folders as last measured by CheckSize; ClearFiles sets it to 0.
    /// </summary>
    public static float size = 0;
    public static void CheckSize()
    {
        // Get File Size
        float largeSize = 0;
        string largeFolderPath = RootDirectoryPath + "/"+largeFolder+"/";
        // Creating the folders first keeps GetFiles from throwing when nothing of that size has
        // been saved yet.
        if (!Directory.Exists(largeFolderPath)){
            Directory.CreateDirectory(largeFolderPath);
        }
        DirectoryInfo largeDirectory = new DirectoryInfo(largeFolderPath);
        FileInfo[] largeFiles = largeDirectory.GetFiles();
        for (int i = 0; i < largeFiles.Length; i++){
            largeSize = largeSize + largeFiles[i].Length;
        }

        // Get File Size
        float smallSize = 0;
        string smallFolderPath = RootDirectoryPath + "/"+smallFolder+"/";
        if (!Directory.Exists(smallFolderPath)){
            Directory.CreateDirectory(smallFolderPath);
        }
        DirectoryInfo smallDirectory =  new DirectoryInfo (smallFolderPath);
        FileInfo[] smallFiles = smallDirectory.GetFiles();
        for (int i = 0; i < smallFiles.Length; i++){
            smallSize = smallSize + smallFiles[i].Length;
        }

        size = largeSize+smallSize;
    }
    /// <summary>
    /// Unlike CheckSize, this does not create the folders. Both must already exist, as they do
    /// after CheckSize, or DirectoryInfo.GetFiles throws DirectoryNotFoundException.
    /// </summary>
    public static void ClearFiles()
    {
        size = 0;
        DirectoryInfo largeDirectory = new DirectoryInfo(RootDirectoryPath + "/"+largeFolder+"/");
        FileInfo[] largeFiles = largeDirectory.GetFiles();
        for (int i = largeFiles.Length - 1; i >= 0; i--){
            largeFiles[i].Delete();
        }

        DirectoryInfo smallDirectory = new DirectoryInfo(RootDirectoryPath + "/"+smallFolder+"/");
        FileInfo[] smallFiles = smallDirectory.GetFiles();
        for (int i = smallFiles.Length - 1; i >= 0; i--){
            smallFiles[i].Delete();
        }
    }

    private static string RootDirectoryPath => Application.persistentDataPath + "/Avatars";
}

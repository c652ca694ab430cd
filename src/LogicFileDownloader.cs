/*
 * Syncs data files from a remote bucket into persistentDataPath/Files. Init fetches index.json and
 * parses it as a Fingerprint. CheckFiles then queues downloads only for files that are missing or
 * whose local SHA-1 differs from the listed hash. Each download task goes into a shared static
 * list that Init awaits as a whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using System.Threading.Tasks;

public class LogicFileDownloader
{
    /// <summary>
    /// Static and shared by every Init call. DownloadFile appends to it and Init awaits it.
    /// </summary>
    static List<Task> _downloadTasks = new List<Task>();

    [Serializable]
    public class Fingerprint
    {
        [Serializable]
        public class File
        {
            public string hash;
            public string file;
        }

        public string hash;
        public File[] files;
        public int size;
    }


    public static async Task Init(string bucket)
    {
        // CheckFiles runs inside the success callback before Get returns, so every download is
        // already queued when WhenAll runs. A failed index fetch queues nothing.
        await Get("index.json", (response) =>
        {
            CheckFiles(response, bucket);
        }, bucket);

        await Task.WhenAll(_downloadTasks);
    }

    private static async Task<UnityWebRequest> Get(string file, Action<string> onSuccess, string bucket)
    {
        string path = bucket + file;

        using (var request = UnityWebRequest.Get(path))
        {
            await request.SendWebRequest();

            // Only the last path segment labels the error log. "a/b/c.json" logs as "c.json".
            string[] pages = path.Split('/');
            int page = pages.Length - 1;

            switch (request.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                default:
                    Debug.LogError(pages[page] + ": Error: " + request.error);
                    break;

                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(pages[page] + ": HTTP Error: " + request.error);
                    break;

                case UnityWebRequest.Result.Success:
                    // The callback runs only on success. Errors are logged, and the request is
                    // returned either way.
                    onSuccess?.Invoke(request.downloadHandler.text);
                    break;
            }

            return request;
        }
    }



    static void CheckFiles(string data, string bucket)
    {
        string path = Application.persistentDataPath + "/Files";
        Directory.CreateDirectory(path);

        var fingerprint = JsonUtility.FromJson<Fingerprint>(data);

        foreach (var item in fingerprint.files)
        {
            var filePath = path + "/" + item.file;

            // Entries such as "../x" resolve outside the Files folder and are skipped, so nothing
            // is written outside it.
            if (!IsInsideFolder(path, filePath))
            {
                Debug.LogError(item.file + ": Error: path is outside of the files folder");
                continue;
            }

            CreateFileDirectoryTree(item.file);

            if (!File.Exists(filePath))
            {
                DownloadFile(item, filePath, bucket);
            }
            else if (!GetHash(File.ReadAllText(filePath)).Equals(item.hash))
            {
                DownloadFile(item, filePath, bucket);
            }
        }
    }

    private static bool IsInsideFolder(string folder, string filePath)
    {
        // Adding a trailing separator keeps a sibling such as "Files2/x" from passing a plain
        // prefix test against "Files".
        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(filePath).StartsWith(root, StringComparison.Ordinal);
    }

    private static void CreateFileDirectoryTree(string file)
    {
        string currentPath = Application.persistentDataPath + "/Files";
        string[] subfolders = file.Split('/');

        // The last segment is the file name and is skipped. "a/b/c.json" creates Files/a and then
        // Files/a/b.
        for (int i = 0; i < subfolders.Length - 1; i++)
        {
            Directory.CreateDirectory(currentPath = currentPath + "/" + subfolders[i]);
        }
    }

    static void DownloadFile(Fingerprint.File item, string path, string bucket)
    {
        _downloadTasks.Add(Get(item.file, (response) =>
        {
            // The body is written as text, replacing any older copy at that path.
            File.WriteAllText(path, response);
        }, bucket));
    }

    public static string GetHash(string data)
    {
        UTF8Encoding utf8 = new UTF8Encoding();

        byte[] bytes = utf8.GetBytes(data);

        SHA1Managed sha1 = new SHA1Managed();

        // Each SHA-1 byte becomes two lowercase hex digits, with 0x0a giving "0a", for 40
        // characters in all.
        return string.Concat(sha1.ComputeHash(bytes).Select(b => Convert.ToString(b, 16).PadLeft(2, '0')));
    }
}

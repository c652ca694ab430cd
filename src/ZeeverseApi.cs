/*
 * Wraps the game's HTTP calls to its backend in UnityWebRequest and keeps the login session. Each
 * verb method joins mainUrl with a relative path and lets AddHeaders set the JSON content type,
 * body and bearer token. It then sends the request, wraps the outcome in a ZeeverseAPIResponse and
 * hands that to the callback. The methods are async void, so they return at the first await and
 * the callback runs when the request finishes. Each read or write of a session value picks
 * PlayerPrefs or a static field, according to SessionRememberMe.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using static ZeeverseContracts;

public static class ZeeverseApi
{
    public static CombatServerEnum TargetServer;
    /// <summary>
    /// Only Prod maps to the production URL; Stage, Localhost, CustomServer and any other value
    /// fall through to the stage URL. The URL is read on every request, so a change to TargetServer
    /// applies from the next call.
    /// </summary>
    public static string mainUrl
    {
        get
        {
            switch (TargetServer)
            {
                case CombatServerEnum.Stage:
                    return GameManager.Instance.connectionProfile.mainUrlStage;
                case CombatServerEnum.Localhost:
                    return GameManager.Instance.connectionProfile.mainUrlStage;
                case CombatServerEnum.Prod:
                    return GameManager.Instance.connectionProfile.mainUrlProd;
                case CombatServerEnum.CustomServer:
                    return GameManager.Instance.connectionProfile.mainUrlStage;
            }

            return GameManager.Instance.connectionProfile.mainUrlStage;
        }
    }

    /// <summary>
    /// Pixel width and height that LoadAvatar sends as query values: small for the default avatar
    /// size, large for any other size.
    /// </summary>
    public const string small = "50";
    public const string large = "200";

    public const string ZEE_ID_KEY = "ZEE_ID";
    public const string ZEE_ACCESS_TOKEN_KEY = "ZEE_ACCESS_TOKEN";
    public const string ZEE_REFRESH_TOKEN_KEY = "ZEE_REFRESH_TOKEN";
    public const string ZEE_LAST_USERNAME_KEY = "ZEE_LAST_USERNAME";
    public const string ZEE_REMEMEBER_ME = "ZEE_REMEMBER_ME";

    /// <summary>
    /// Wraps the single callback in a one-item list so that both overloads share one request path.
    /// </summary>
    public static void Get(string api, Dictionary<string, string> headers, Action<ZeeverseAPIResponse> callback)
    { 
        var callbacks = new List<Action<ZeeverseAPIResponse>>(); 
        callbacks.Add(callback);
         
        Get(api, headers, callbacks);   
    }


    /// <summary>
    /// Every callback in the list gets the same response object, in list order. The list and its
    /// entries are invoked without null checks.
    /// </summary>
    public static async void Get(string api, Dictionary<string, string> headers, List<Action<ZeeverseAPIResponse>>  callbacks)
    {
        using (var webRequest = UnityWebRequest.Get(GetUrl(api)))
        {
            AddHeaders(webRequest, "", headers);
            LogOutgoing(api, "",false);
            await webRequest.SendWebRequest();
            var response = new ZeeverseAPIResponse() { text = webRequest.downloadHandler.text, error = webRequest.downloadHandler.error, status = webRequest.result.ToString()};
            LogIncoming(webRequest);
            for (int i = 0; i < callbacks.Count; i++)
            {
                callbacks[i].Invoke(response);
            }

            DisposeWebRequest(webRequest);
        }
    }

    private static string _sessionId;
    private static string _sessionAccessToken;
    private static string _sessionRefreshToken;
    private static string _sessionLastUsername;
    /// <summary>
    /// With remember-me on, the id is read from and written to PlayerPrefs. With it off, the static
    /// field holds the id and each write blanks the stored key. The store is picked on every
    /// access. So if a value is written with remember-me off and remember-me is then turned on,
    /// reads return the emptied PlayerPrefs key, not the field.
    /// </summary>
    public static string SessionId
    {
        get => SessionRememberMe ? PlayerPrefs.GetString(ZEE_ID_KEY, "") : _sessionId;
        set
        {
            if (SessionRememberMe)
            {
                PlayerPrefs.SetString(ZEE_ID_KEY, value);
            }
            else
            {
                PlayerPrefs.SetString(ZEE_ID_KEY, "");
                _sessionId = value;
            }
        }
    }
    /// <summary>
    /// Splits storage between PlayerPrefs and the static field in the same way as SessionId.
    /// </summary>
    public static string SessionAccessToken
    {
        get => SessionRememberMe ? PlayerPrefs.GetString(ZEE_ACCESS_TOKEN_KEY, "") : _sessionAccessToken;
        set
        {
            if (SessionRememberMe)
            {
                PlayerPrefs.SetString(ZEE_ACCESS_TOKEN_KEY, value);
            }
            else
            {
                PlayerPrefs.SetString(ZEE_ACCESS_TOKEN_KEY, "");
                _sessionAccessToken = value;
            }
        }
    }

    public static string SessionRefreshToken
    {
        get => SessionRememberMe ? PlayerPrefs.GetString(ZEE_REFRESH_TOKEN_KEY, "") : _sessionRefreshToken;
        set
        {
            if (SessionRememberMe)
            {
                PlayerPrefs.SetString(ZEE_REFRESH_TOKEN_KEY, value);
            }
            else
            {
                PlayerPrefs.SetString(ZEE_REFRESH_TOKEN_KEY, "");
                _sessionRefreshToken = value;
            }
        }
    }

    /// <summary>
    /// The last username always lives in PlayerPrefs, whatever remember-me says, and Logout leaves
    /// it in place.
    /// </summary>
    public static string SessionLastUsername
    {
        get => PlayerPrefs.GetString(ZEE_LAST_USERNAME_KEY, "");
        set => PlayerPrefs.SetString(ZEE_LAST_USERNAME_KEY, value);
    }

    /// <summary>
    /// Stored as 1 or 0. Any other stored number reads as false, and a missing key defaults to 0,
    /// which is off.
    /// </summary>
    public static bool SessionRememberMe
    {
        get => PlayerPrefs.GetInt(ZEE_REMEMEBER_ME, 0) == 1 ? true : false;
        set
        {
            PlayerPrefs.SetInt(ZEE_REMEMEBER_ME, value == true ? 1 : 0);
        }
    }

    /// <summary>
    /// Unlike Post, a failure with no error text is passed on as it is, without reading the body.
    /// </summary>
    public static async void Put(string api, Dictionary<string, string> headers, string jsonContent, Action<ZeeverseAPIResponse> callback)
    {
        using (var webRequest = UnityWebRequest.Put(GetUrl(api), jsonContent))
        {
            AddHeaders(webRequest, jsonContent, headers);
            LogOutgoing(api, jsonContent,false);
            await webRequest.SendWebRequest();
            var response = new ZeeverseAPIResponse() { text = webRequest.downloadHandler.text, error = webRequest.downloadHandler.error, status = webRequest.result.ToString()};
            LogIncoming(webRequest);
            callback?.Invoke(response);
            DisposeWebRequest(webRequest);
        }
    }

    public static async void Post(string api, Dictionary<string, string> headers, string jsonContent, Action<ZeeverseAPIResponse> callback, bool secureLogs = false)
    {
        // UnityWebRequest.Post with a string body form-encodes it, so AddHeaders replaces the
        // upload handler with the raw UTF-8 JSON. An empty jsonContent keeps Unity's own handler.
        using (var webRequest = UnityWebRequest.Post(GetUrl(api), jsonContent))
        {
            AddHeaders(webRequest, jsonContent, headers);
            LogOutgoing(api, jsonContent, secureLogs);
            await webRequest.SendWebRequest();
            var  response = new ZeeverseAPIResponse() { text = webRequest.downloadHandler.text, error = webRequest.downloadHandler.error, status = webRequest.result.ToString() };
            if (!response.Success && string.IsNullOrEmpty(response.error)) 
            {
                ReadErrorBody(webRequest, response);
            }
            LogIncoming(webRequest);
            callback?.Invoke(response);
            DisposeWebRequest(webRequest);
        }
    }

    public static async void Delete(string api, Dictionary<string, string> headers, Action<ZeeverseAPIResponse> callback, bool secureLogs = false)
    {
        using (var webRequest = UnityWebRequest.Delete(GetUrl(api)))
        {
            // UnityWebRequest.Delete creates no download handler, so without this buffer
            // ReadErrorBody would have no body text to read.
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            AddHeaders(webRequest, "", headers);
            LogOutgoing(api, "", secureLogs);
            await webRequest.SendWebRequest();
            // Unlike the other verbs, neither text nor error is read from the download handler, so
            // error starts null and the fallback below always runs on failure; as in Post, an empty
            // or non-JSON body leaves the error empty.
            var response = new ZeeverseAPIResponse() { status = webRequest.result.ToString() };
            if (!response.Success && string.IsNullOrEmpty(response.error))
            {
                ReadErrorBody(webRequest, response);
            }
            LogIncoming(webRequest);
            callback?.Invoke(response);
            DisposeWebRequest(webRequest);
        }
    }

    // JsonUtility (not Newtonsoft) parses the body; an empty or non-JSON body leaves the error as it
    // was and the callback is still called.
    private static void ReadErrorBody(UnityWebRequest webRequest, ZeeverseAPIResponse response)
    {
        try
        {
            var json = JsonUtility.FromJson<ErrorJson>(webRequest.downloadHandler.text);
            response.error = json?.message;
        }
        catch (ArgumentException) { }
    }


    [Serializable]
    public class ErrorJson
    {
        public string message;
    }
 
    [Serializable]
    public class GameSettingsContract
    {
        public string GAME_VERSION;
        public bool GAME_DISABLED;
        public float DAILY_QUEST_MASK_BONUS;
        public int WITHDRAW_MINIMUM;


        public void GetVersion(out int major, out int minor, out int revision, out int package) 
        {
            var v = GAME_VERSION.Split(".");
            major = int.Parse(v[0]);
            minor = int.Parse(v[1]);
            revision = int.Parse(v[2]);
            package = int.Parse(v[3]);
        }
    }

    public static async void LoadAvatar(string imgUrl, Action<Texture2D> textureCallback,Action<string, Texture2D,AvatarAsyncLoader.AvatarSize> cacheCallback, AvatarAsyncLoader.AvatarSize size)
    {
        // Example: with the default size the request asks for width=50 and height=50 after the
        // link; any other size asks for 200.
        var s = size == default(AvatarAsyncLoader.AvatarSize) ? small : large;
        var textureUrl = imgUrl + "?width="+s+"&height="+s;
        using (var webRequest = UnityWebRequestTexture.GetTexture(textureUrl))
        {
            AddHeaders(webRequest, "", null);
            await webRequest.SendWebRequest();
            // On failure only the texture callback runs, with null, and nothing is cached. On
            // success the texture goes to the caller first. It then goes to cacheCallback under
            // the link without the size query.
            if (webRequest.result != UnityWebRequest.Result.Success)
            { 
                LogIncoming(webRequest);
                textureCallback.Invoke(null);
            }
            
            else
            {
                var texture = ((DownloadHandlerTexture)webRequest.downloadHandler).texture;
                textureCallback.Invoke(texture);
                cacheCallback.Invoke(imgUrl, texture, size);
            }
        }
    }

    private static string RootDirectoryPath => Application.persistentDataPath + "/Attributes";

    /// <summary>
    /// Marks the certificate, download and upload handlers to be disposed with the request, so that
    /// handlers set by AddHeaders are released too. The enclosing using block calls Dispose again
    /// when it exits.
    /// </summary>
    private static void DisposeWebRequest(UnityWebRequest webRequest)
    {
        webRequest.disposeCertificateHandlerOnDispose = true;
        webRequest.disposeDownloadHandlerOnDispose = true;
        webRequest.disposeUploadHandlerOnDispose = true;
        webRequest.Dispose();
    }

    /// <summary>
    /// The path is appended directly, so mainUrl has to end with a slash for game/settings to sit
    /// under it. The bearer token is still added when one exists.
    /// </summary>
    public static void GetGameHealth(Action<ZeeverseAPIResponse> callback)
    {
        var url = "game/settings";
        Get(url, null, callback);
    }

    /// <summary>
    /// With remember-me on, a property write blanks only PlayerPrefs, so the backing fields are
    /// also cleared directly. Save then writes the blanks to disk. Remember-me and the last
    /// username are kept.
    /// </summary>
    public static void Logout()
    {
        
        _sessionId = "";
        SessionId = "";
        _sessionAccessToken = "";
        SessionAccessToken = "";
        _sessionRefreshToken = "";
        SessionRefreshToken = "";
        PlayerPrefs.Save();
    }

    private static void AddHeaders(UnityWebRequest webRequest, string jsonContent, Dictionary<string,string> headers)
    {
        webRequest.SetRequestHeader("content-type", "application/json");
        if(!string.IsNullOrEmpty(jsonContent))
        {
            var uploadHandlerRaw = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(jsonContent));
            uploadHandlerRaw.contentType = "application/json";
            webRequest.uploadHandler = uploadHandlerRaw;
        }
        
        // The token is read through SessionAccessToken, so it comes from whichever store
        // remember-me selects. An empty token sends no Authorization header.
        if(!string.IsNullOrEmpty(SessionAccessToken))
        {
            webRequest.SetRequestHeader("Authorization", $"Bearer {SessionAccessToken}");
        }
        // Caller headers are applied last, after content-type and Authorization.
        if (headers != null)
        {
            foreach (var h in headers)
            {
                webRequest.SetRequestHeader(h.Key, h.Value);
            } 
        } 
    }

    private static string GetUrl(string api)
    { 
        return mainUrl + api;
    }

    private static void LogOutgoing(string request, string content, bool secureLogs = false)
    {
        if (secureLogs)
        {
            ZeeLogger.LogZeeverseApi("OUT: " + request + $" | -- content hidden ---", true);
            return;
        }
        ZeeLogger.LogZeeverseApi("OUT: " + request + $" | " + content, true);
    }

    private static void LogIncoming(UnityWebRequest webRequest)
    { 
    }
} 

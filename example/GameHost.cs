// The start, callable in process: loads the data assets, starts (or joins) the stand-in server, points the client
// at it, registers the scene builders and loads the first scene. Program.Main adds the console and the frame loop;
// tests drive EngineLoop and EngineConsole.Execute themselves.
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public static class GameHost
{
    /// <summary>Base URL of the server the client talks to ("http://127.0.0.1:PORT/").</summary>
    public static string ServerUrl { get; private set; }

    static bool s_OwnServer;

    /// <summary>The lobby's walk-on objects' layer: the project's collision settings let only MyPlayer (7) meet it.</summary>
    public const int WalkOnLayer = 8;

    /// <summary>
    /// Boots the game: serverUrl null starts the stand-in server on a free port; dataPath null keeps the engine's
    /// persistentDataPath (GAME_DATA_PATH or the default folder). Returns the server's base URL.
    /// </summary>
    public static string Boot(string serverUrl = null, string dataPath = null)
    {
        if (!string.IsNullOrEmpty(dataPath)) Application.SetPersistentDataPath(dataPath);

        Assets.LoadAll();
        for (int layer = 0; layer < 32; layer++) Physics.IgnoreLayerCollision(WalkOnLayer, layer, layer != 7);

        if (string.IsNullOrEmpty(serverUrl))
        {
            StandInServer.GameServer.GameVersion = Assets.Profile.GetVersionForBackend();
            serverUrl = StandInServer.GameServer.Start(0);
            s_OwnServer = true;
        }
        if (!serverUrl.EndsWith("/")) serverUrl += "/";
        ServerUrl = serverUrl;
        PointAt(serverUrl);

        SceneManager.RegisterBuilder("Loading", Scenes.LoadingScene);
        SceneManager.RegisterBuilder("Main", Scenes.MainScene);
        SceneManager.RegisterBuilder("Combat", Scenes.CombatScene);
        SceneManager.RegisterBuilder("Creator", Scenes.CreatorScene);
        SceneManager.RegisterBuilder("VfxPreview", Scenes.VfxPreviewScene);
        SceneManager.LoadScene("Loading");
        return serverUrl;
    }

    /// <summary>Every address the client uses goes to the server at baseUrl.</summary>
    static void PointAt(string baseUrl)
    {
        var uri = new Uri(baseUrl);
        string rooms = "ws://" + uri.Authority;
        var p = Assets.Profile;
        p.mainUrlStage = p.mainUrlProd = baseUrl + "api/";
        p.stageFileBucket = p.prodFileBucket = baseUrl + "files/";
        p.gameServerStage = p.gameServerProd = p.gameServerLocalhost = rooms;
        p.websiteStage = p.websiteProd = baseUrl;
        Amazon.Translate.AmazonTranslateClient.ServiceUrl = baseUrl + "translate";
        lock (UnityWebRequest.HostMap) UnityWebRequest.HostMap["https://cdn.example/"] = baseUrl + "images/";
    }

    /// <summary>Stops the stand-in server if Boot started it.</summary>
    public static void Shutdown()
    {
        if (s_OwnServer) StandInServer.GameServer.Stop();
        s_OwnServer = false;
    }
}

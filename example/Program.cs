// The start: does the engine's part (builds the scenes, runs the frame loop) on the stand-ins.
// Usage: dotnet run --project example [-- --server URL] [--data PATH] [--scene NAME]
//   --server URL  use a running stand-in server (e.g. one another player uses) instead of starting one
//   --data PATH   the folder for saved settings and downloaded files (default: GAME_DATA_PATH or ~/.game-data)
//   --scene NAME  open that scene (e.g. VfxPreview) once the game data is in place, as the editor opens a scene
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        string server = null, data = null, scene = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
            else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
            else
            {
                Console.Error.WriteLine("usage: Example [--server URL] [--data PATH] [--scene NAME]");
                return 2;
            }
        }

        string url = GameHost.Boot(server, data);
        Console.WriteLine("server " + url + "  data " + Application.persistentDataPath);
        Console.WriteLine("type 'help' for the console commands, 'screen' to see the texts shown");
        ShowBootSequence();
        if (scene != null) OpenWhenDataIsIn(scene);
        EngineConsole.RunStdin();
        EngineLoop.RunForever();
        GameHost.Shutdown();
        return 0;
    }

    /// <summary>Prints each scene load and each step of the loading screen (its status text) as it happens.</summary>
    static void ShowBootSequence()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[scene] " + scene.name);
        string last = null;
        EngineLoop.OnFrame += () =>
        {
            var ui = UILoading.Instance;
            if (ui == null || ui.loadingText == null) return;
            var text = ui.loadingText.text;
            if (text == last) return;
            last = text;
            Console.WriteLine("[loading] " + text);
        };
    }

    /// <summary>Loads the scene once the loading screen has downloaded the game data (its own steps stop there);
    /// from then on prints each effect (ZeeVfxSystem) as it starts and as it ends.</summary>
    static void OpenWhenDataIsIn(string scene)
    {
        Action open = null;
        open = () =>
        {
            if (UILoading.Instance == null || !UILoading.Instance.fileManager.IsDone) return;
            EngineLoop.OnFrame -= open;
            SceneManager.LoadScene(scene);
            var playing = new Dictionary<ZeeVfxSystem, string>();
            EngineLoop.OnFrame += () =>
            {
                foreach (var fx in UnityEngine.Object.FindObjectsOfType<ZeeVfxSystem>())
                    if (playing.TryAdd(fx, fx.name)) Console.WriteLine("[vfx] " + fx.name + " plays");
                foreach (var fx in new List<ZeeVfxSystem>(playing.Keys))
                    if (fx == null && playing.Remove(fx, out var name)) Console.WriteLine("[vfx] " + name + " ends");
            };
        };
        EngineLoop.OnFrame += open;
    }
}

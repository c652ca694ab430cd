// The start: does the engine's part (builds the scenes, runs the frame loop) on the stand-ins.
// Usage: dotnet run --project example [-- --server URL] [--data PATH]
//   --server URL  use a running stand-in server (e.g. one another player uses) instead of starting one
//   --data PATH   the folder for saved settings and downloaded files (default: GAME_DATA_PATH or ~/.game-data)
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string server = null, data = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
            else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else
            {
                Console.Error.WriteLine("usage: Example [--server URL] [--data PATH]");
                return 2;
            }
        }

        string url = GameHost.Boot(server, data);
        Console.WriteLine("server " + url + "  data " + Application.persistentDataPath);
        Console.WriteLine("type 'help' for the console commands, 'screen' to see the texts shown");
        ShowBootSequence();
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
}

// Stand-in for the game's servers: entry point for running it alone.
// Usage: dotnet run --project stubs/Server -- [port]   (0 or nothing = a free port)
// Env GAME_VERSION / GAME_DISABLED=1 set what game/settings answers (the client's health popups).
using System;
using System.Threading;

namespace StandInServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 0;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Server [port]");
                return;
            }

            GameServer.GameVersion = Environment.GetEnvironmentVariable("GAME_VERSION") ?? GameServer.GameVersion;
            GameServer.GameDisabled = Environment.GetEnvironmentVariable("GAME_DISABLED") == "1";
            string url = GameServer.Start(port);
            Console.WriteLine(url);
            Console.WriteLine("REST " + GameServer.ApiUrl + "  files " + GameServer.FilesUrl + "  rooms " + GameServer.RoomsUrl);
            Console.WriteLine("Press Ctrl+C to stop.");

            var done = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            done.Wait();
            GameServer.Stop();
        }
    }
}

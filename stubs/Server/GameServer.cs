// Stand-in for the game's servers: starts the REST API ({base}api/), the file bucket ({base}files/),
// the image host ({base}images/), the translate route ({base}translate) and the rooms
// (ws://127.0.0.1:PORT, matchmake + /rooms/{id}) on 127.0.0.1, all state in memory.
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace StandInServer
{
    public static class GameServer
    {
        // ---- settings (set before or after Start; read at request time) ----

        /// <summary>GAME_VERSION of game/settings; the client's default ConnectionProfile is 0.0.0.0.</summary>
        public static string GameVersion { get; set; } = "0.0.0.0";
        public static bool GameDisabled { get; set; }
        public static float DailyQuestMaskBonus { get; set; } = 1.5f;
        public static int WithdrawMinimum { get; set; } = 50;
        /// <summary>Delay before an enemy/autoplay turn is played, while the client plays the last action (2.5 s + 0.33 s) (ms).</summary>
        public static int BotDelayMs { get; set; } = 3000;
        /// <summary>Extra delay after a dungeon stage is cleared, while the client plays the last hit (~1.5 s) and moves
        /// to the next tile (4.5 s) (ms).</summary>
        public static int StageDelayMs { get; set; } = 6000;
        /// <summary>Seconds a player has for a turn before the server plays it.</summary>
        public static int TurnTimeSeconds { get; set; } = 30;
        /// <summary>Seconds a dropped battle seat is kept for Reconnect (and a new seat waits for its socket).</summary>
        public static int ReconnectSeconds { get; set; } = 30;
        /// <summary>Seconds without a lobby message before the lobby closes the socket with 4700.</summary>
        public static int LobbyInactivitySeconds { get; set; } = 900;
        /// <summary>Data folder to serve; null = files/ beside the binaries, else stubs/Server/files.</summary>
        public static string FilesRoot { get; set; }

        // ---- addresses (valid after Start) ----

        public static int Port { get; private set; }
        /// <summary>"http://127.0.0.1:PORT/"</summary>
        public static string BaseUrl { get; private set; } = "http://127.0.0.1/";
        public static string ApiUrl { get { return BaseUrl + "api/"; } }
        public static string FilesUrl { get { return BaseUrl + "files/"; } }
        public static string ImagesUrl { get { return BaseUrl + "images/"; } }
        public static string TranslateUrl { get { return BaseUrl + "translate"; } }
        /// <summary>Endpoint for the room client: "ws://127.0.0.1:PORT".</summary>
        public static string RoomsUrl { get { return "ws://127.0.0.1:" + Port; } }

        internal static readonly object Gate = new object();
        internal static GameData Data = new GameData();
        internal static AccountStore Accounts = new AccountStore();

        static readonly object StartGate = new object();
        static WebApplication _app;
        static Timer _timer;

        /// <summary>Starts the server on 127.0.0.1:port (0 = a free port) with fresh state; returns the base URL.</summary>
        public static string Start(int port)
        {
            lock (StartGate)
            {
                if (_app != null) Stop();

                lock (Gate)
                {
                    Data = GameData.Load(Files.Root());
                    Accounts = new AccountStore();
                    Rooms.Reset();
                }

                var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory, Args = new string[0] });
                builder.Logging.ClearProviders();
                builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
                builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
                var app = builder.Build();
                app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(30) });

                app.Map("/api/{**rest}", new RequestDelegate(Rest.Handle));
                app.MapGet("/files/{**path}", new RequestDelegate(Files.Handle));
                app.MapGet("/images/{**path}", new RequestDelegate(Images.Handle));
                app.MapPost("/translate", new RequestDelegate(Rest.Translate));
                app.MapPost("/matchmake/{action}/{name}", new RequestDelegate(Rooms.Matchmake));
                app.Map("/rooms/{roomId}", new RequestDelegate(Rooms.Socket));
                app.MapGet("/", new RequestDelegate(ctx => J.Write(ctx, Reply.Ok(new { message = "Stand-in game server", api = ApiUrl, files = FilesUrl, rooms = RoomsUrl }))));

                app.StartAsync().GetAwaiter().GetResult();
                var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
                Port = new Uri(address).Port;
                BaseUrl = "http://127.0.0.1:" + Port + "/";
                _app = app;
                _timer = new Timer(_ => Rooms.Tick(), null, 100, 100);
                return BaseUrl;
            }
        }

        /// <summary>Closes every room socket and stops listening. State is dropped.</summary>
        public static void Stop()
        {
            lock (StartGate)
            {
                if (_app == null) return;
                _timer?.Dispose();
                _timer = null;
                lock (Gate) Rooms.Reset();
                try
                {
                    // Open sockets may keep the host from stopping: give each step 3 s at most.
                    Task.WhenAny(_app.StopAsync(TimeSpan.FromSeconds(3)), Task.Delay(3000)).GetAwaiter().GetResult();
                    Task.WhenAny(_app.DisposeAsync().AsTask(), Task.Delay(3000)).GetAwaiter().GetResult();
                }
                catch (Exception e) { Console.Error.WriteLine("[server] stop: " + e.Message); }
                _app = null;
            }
        }

        /// <summary>Leaves Ctrl+C and process signals to the hosting program.</summary>
        class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) { return Task.CompletedTask; }
            public Task StopAsync(CancellationToken cancellationToken) { return Task.CompletedTask; }
        }
    }
}

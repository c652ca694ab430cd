using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Server = StandInServer.GameServer;

public class BootTests : EngineTest
{
    [Fact]
    public void BootRegisterReachesLobby()
    {
        BootAndRegister("alice");
        Assert.Equal("alice", UIMain.Instance.username.text);
    }

    /// <summary>Health: the consent's text on a first run, a disabled game, then (restarted) an outdated client; the restart asks no consent and fetches only changed files.</summary>
    [Fact]
    public void HealthPopupsAndSecondRun()
    {
        Server.GameDisabled = true;
        try
        {
            var url = Boot();
            WaitFor(() => Shown("Accept"));
            Assert.Contains("description: Please accept the privacy policy to continue.", Do("screen")); // shipped before the download
            Do("click Accept");
            WaitFor(() => Shown("Discord"));
            Assert.False(Shown("LoginButton"));
            Assert.False(EngineLoop.RunUntil(() => !Shown("Discord"), 12f)); // past the health step's 10 s timeout: no restart

            var files = Directory.GetFiles(Path.Combine(DataPath, "Files"), "*", SearchOption.AllDirectories);
            var old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.WriteAllText(files[0], "changed");
            foreach (var f in files) File.SetLastWriteTimeUtc(f, old);
            Server.GameDisabled = false;
            Server.GameVersion = "99.0.0.0";
            EngineLoop.Reset();
            Boot(url);
            WaitFor(() => Shown("Positive"));
            Assert.Contains(GameManager.Localization.GetLocalizedValue("version_mismatch"), Do("screen"));
            Assert.False(EngineLoop.RunUntil(() => !Shown("Positive"), 12f));
            Assert.False(Shown("Accept") || Shown("LoginButton"));
            Assert.NotEqual("changed", File.ReadAllText(files[0]));
            Assert.All(files.Skip(1), f => Assert.Equal(old, File.GetLastWriteTimeUtc(f)));
        }
        finally { Server.GameDisabled = false; }
    }

    /// <summary>Manual server selection: the custom server needs CUSTOM_SERVER (else a popup and the panel again).</summary>
    [Fact]
    public void ServerSelectionWithCustomServer()
    {
        Boot();
        WaitFor(() => Shown("Accept"));
        Assets.Profile.SetDefaultServer(CombatServerEnum.Stage);
        Do("click Accept");
        WaitFor(() => Shown("CustomServer"));
        Do("click CustomServer");
        WaitFor(() => Shown("Positive"));
        Assert.False(Shown("CustomServer"));
        Do("click Positive");
        WaitFor(() => Shown("CustomServer"));
        PlayerPrefs.SetString("CUSTOM_SERVER", "127.0.0.1");
        Do("click CustomServer");
        WaitFor(() => Shown("LoginButton"));
        Assert.Equal(CombatServerEnum.CustomServer, ZeeverseApi.TargetServer);
    }
}

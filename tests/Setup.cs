using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine and a fresh persistent-data folder for each test; the game's server is stopped after it.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataPath;

    protected EngineTest()
    {
        // The test thread is the engine's loop thread, as the start's main thread is.
        System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        EngineLoop.Reset();
        SceneManager.ClearBuilders();
        PlayerPrefs.DeleteAll();
        DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Application.SetPersistentDataPath(DataPath);
        ZeeverseApi.Logout();
    }

    public virtual void Dispose()
    {
        GameHost.Shutdown();
    }

    protected static void LoadScene(string name, Action build)
    {
        SceneManager.RegisterBuilder(name, build);
        SceneManager.LoadScene(name);
        EngineLoop.RunFrames(3);
    }

    /// <summary>Starts the program as the start does, on its own stand-in server (or the one given).</summary>
    protected string Boot(string server = null)
    {
        return GameHost.Boot(server, DataPath);
    }

    /// <summary>A console line, as a person types it; fails when the console refuses it.</summary>
    protected static string Do(string line)
    {
        var result = EngineConsole.Execute(line);
        Assert.DoesNotContain("no active object", result);
        return result;
    }

    protected static void WaitFor(Func<bool> condition, float seconds = 30f)
    {
        Assert.True(EngineLoop.RunUntil(condition, seconds), "timed out");
    }

    protected static bool Shown(string name) => GameObject.Find(name) != null;

    /// <summary>Consent, then sign up with a new account: the game logs in and loads the lobby.</summary>
    protected void BootAndRegister(string name = "alice", string password = "secret123")
    {
        Boot();
        WaitFor(() => Shown("Accept"));
        Do("click Accept");
        WaitFor(() => Shown("RegisterTabButton"));
        Do("click RegisterTabButton");
        WaitFor(() => Shown("registerEmail"));
        Do("type registerEmail " + name + "@example.com");
        Do("type registerUsername " + name);
        Do("type registerPassword " + password);
        Do("type registerRepeatPassword " + password);
        Do("click RegisterButton");
        WaitForLobby();
    }

    /// <summary>Consent, then the login form.</summary>
    protected void LogIn(string name)
    {
        WaitFor(() => Shown("Accept"));
        Do("click Accept");
        LogInOnForm(name);
    }

    /// <summary>The login form: email and password, then the lobby.</summary>
    protected static void LogInOnForm(string name)
    {
        WaitFor(() => Shown("Email"));
        Do("type Email " + name + "@example.com");
        Do("type Password secret123");
        Do("click LoginButton");
        WaitForLobby();
    }

    /// <summary>The lobby with the player joined and the team loaded (it comes after the lobby).</summary>
    protected static void WaitForLobby()
    {
        WaitFor(() => UIMain.Instance != null && GameManager.LobbyRoomManager.ContextUserHasJoined && GameManager.Data.Team != null, 60f);
    }
}

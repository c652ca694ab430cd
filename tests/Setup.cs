using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine and a fresh persistent-data folder for each test.</summary>
public abstract class EngineTest
{
    protected readonly string DataPath;

    protected EngineTest()
    {
        EngineLoop.Reset();
        SceneManager.ClearBuilders();
        DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
        Application.SetPersistentDataPath(DataPath);
    }

    protected static void LoadScene(string name, System.Action build)
    {
        SceneManager.RegisterBuilder(name, build);
        SceneManager.LoadScene(name);
        EngineLoop.RunFrames(3);
    }
}

using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on an empty engine with its own data folder. Boot runs the game's start as
/// the player does, for tests that need the loaded databases.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataFolder;

    protected GameTest()
    {
        EngineLoop.Reset();
        dataFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Program.UseDataFolder(dataFolder);
        ItemCreator.directoryCustom = null;
    }

    protected void Boot()
    {
        Program.BuildStartupScene();
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 10000));
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(dataFolder))
        {
            Directory.Delete(dataFolder, true);
        }
    }
}

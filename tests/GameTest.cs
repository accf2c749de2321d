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
        // The game sets these folders once a run; each test has its own data folder.
        ItemCreator.directoryCustom = null;
        ItemDatabase.loadoutDirectory = null;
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

/// <summary>
/// Builds the objects a scene would hold: a child with a RectTransform and the given components.
/// </summary>
public static class SceneBuilder
{
    public static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        gameObject.transform.SetParent(parent.transform, false);
        foreach (Type component in components)
        {
            gameObject.AddComponent(component);
        }
        return gameObject;
    }

    public static Transform Child(Transform parent, string name, params Type[] components)
    {
        return Child(parent.gameObject, name, components).transform;
    }
}

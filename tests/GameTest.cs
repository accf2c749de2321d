using System;
using System.IO;
using UnityEngine;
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
        Assert.True(Program.RunUntilMainMenu(() => { }));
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
/// Builds the objects a scene would hold: the children along a path ("A/B/C"), each with a RectTransform, made
/// where missing; the last gets the given components.
/// </summary>
public static class SceneBuilder
{
    public static GameObject Child(GameObject parent, string path, params Type[] components)
    {
        return Child(parent.transform, path, components).gameObject;
    }

    public static Transform Child(Transform parent, string path, params Type[] components)
    {
        foreach (string name in path.Split('/'))
        {
            Transform child = parent.Find(name);
            if (child == null)
            {
                child = new GameObject(name, typeof(RectTransform)).transform;
                child.SetParent(parent, false);
            }
            parent = child;
        }
        foreach (Type component in components)
        {
            parent.gameObject.AddComponent(component);
        }
        return parent;
    }

    /// <summary>
    /// A plain child (no RectTransform) at a local position, as a prefab's parts are built.
    /// </summary>
    public static Transform Part(Transform parent, string name, Vector3 localPosition)
    {
        Transform t = new GameObject(name).transform;
        t.parent = parent;
        t.localPosition = localPosition;
        return t;
    }
}

// The start: does the host's part for the game's first scene (Startup) on the stand-in engine,
// then runs the frame loop until the main menu is loaded.
using System;
using System.Diagnostics;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Usage: Player [data folder]. The game writes Settings.json, Languages/, Loadouts/, Addons/
    /// and export_temp/ in the data folder, its progress and the stand-in Workshop there too.
    /// </summary>
    public static int Main(string[] args)
    {
        string dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : Environment.CurrentDirectory);
        UseDataFolder(dataFolder);
        Console.WriteLine("Data folder: " + dataFolder);

        BuildStartupScene();
        // The loading bar shows each phase with its loaded / found counts: its text is printed as
        // it changes, as a screen would show it.
        TextMeshProUGUI loadingText = GameObject.Find("UI/Canvas/LoadingBar/Text").GetComponent<TextMeshProUGUI>();
        string shownText = loadingText.text;
        bool loaded = RunUntilMainMenu(() =>
        {
            if (loadingText != null && loadingText.text != shownText)
            {
                shownText = loadingText.text;
                Console.WriteLine(shownText);
            }
        });
        EngineLoop.Frame();
        Console.WriteLine(loaded ? "MainMenu loaded" : "MainMenu not loaded");
        return loaded ? 0 : 1;
    }

    /// <summary>
    /// Runs frames until the main menu is the active scene, for at most a minute: the loaders work
    /// on worker threads in real time, while a frame here takes next to none.
    /// </summary>
    public static bool RunUntilMainMenu(Action eachFrame)
    {
        Stopwatch watch = Stopwatch.StartNew();
        EngineLoop.RunUntil(() =>
        {
            eachFrame();
            return SceneManager.GetActiveScene().name == "MainMenu" || watch.Elapsed.TotalSeconds > 60;
        }, int.MaxValue);
        return SceneManager.GetActiveScene().name == "MainMenu";
    }

    /// <summary>
    /// Points the engine's data paths into the folder; dataPath is a subfolder, as in a player
    /// build, since the game writes beside it.
    /// </summary>
    public static void UseDataFolder(string dataFolder)
    {
        Application.dataPath = Path.Combine(dataFolder, "Data");
        Application.persistentDataPath = dataFolder;
        Directory.CreateDirectory(Application.dataPath);
    }

    /// <summary>
    /// Creates the Startup scene's objects that the code looks up, StartupControl last.
    /// </summary>
    public static void BuildStartupScene()
    {
        GameObject audio = new GameObject("AudioControl");
        audio.AddComponent<AudioControl>().audioMixer = new AudioMixer();
        child(audio, "BackgroundMusic").AddComponent<AudioSource>();
        GameObject soundEffect = child(child(audio, "SoundEffects"), "SoundEffect_Template");
        soundEffect.AddComponent<AudioSource>();
        soundEffect.AddComponent<AudioEchoFilter>();
        soundEffect.SetActive(false);

        new GameObject("LanguageDatabase").AddComponent<LanguageDatabase>();
        new GameObject("ParticleControl").AddComponent<ParticleControl>();
        new GameObject("ItemTraitDatabase").AddComponent<ItemTraitDatabase>();
        new GameObject("ItemDatabase").AddComponent<ItemDatabase>();
        new GameObject("GameProgressControl").AddComponent<GameProgressControl>();
        new GameObject("SteamManager").AddComponent<SteamManager>();
        new GameObject("ControllerControl").AddComponent<ControllerControl>();

        GameObject infoUI = new GameObject("Info UI");
        GameObject infoCanvas = child(infoUI, "Canvas");
        child(infoCanvas, "BlockingOverlay_Template").SetActive(false);
        child(infoCanvas, "TransitionOverlay").SetActive(false);
        loadingBar(infoCanvas);
        infoUI.AddComponent<InfoUIControl>();

        GameObject ui = new GameObject("UI");
        loadingBar(child(ui, "Canvas"));

        new GameObject("StartupControl").AddComponent<StartupControl>();
    }

    /// <summary>
    /// A LoadingBar with the children ProgressBarControl finds.
    /// </summary>
    private static void loadingBar(GameObject parent)
    {
        GameObject bar = child(parent, "LoadingBar");
        child(bar, "Frame").GetComponent<RectTransform>().sizeDelta = new Vector2(200, 20);
        GameObject fill = child(bar, "Fill");
        child(bar, "Text").AddComponent<TextMeshProUGUI>();
        child(child(fill, "Anchor"), "TextOverlap").AddComponent<TextMeshProUGUI>();
        bar.AddComponent<ProgressBarControl>();
    }

    private static GameObject child(GameObject parent, string name)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        gameObject.transform.SetParent(parent.transform, false);
        return gameObject;
    }
}

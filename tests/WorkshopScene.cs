using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Builds what the Workshop jobs find: the settings menu's Graphics and Language pages with the
/// upload popups, a running battle as far as SteamController and TogglePause read it, and items in
/// the stand-in's local Workshop. Plays the Steam client's part for the overlay callback.
/// </summary>
public static class WorkshopScene
{
    private static readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>
    /// Tabs and Menus for Graphics (the page OnEnable opens) and Language, whose
    /// ExportTranslationToWorkshop_Popup and UploadProgress_Popup (Title/Text, Title/Message/Text,
    /// Title/Message/Close_Button) start hidden.
    /// </summary>
    public static SettingsControl BuildSettingsMenu()
    {
        GameObject settings = root("Settings_Menu");
        GameObject tabs = SceneBuilder.Child(settings, "Tabs");
        GameObject menus = SceneBuilder.Child(settings, "Menus");
        SceneBuilder.Child(tabs, "Graphics");
        SceneBuilder.Child(tabs, "Language");
        GameObject graphics = SceneBuilder.Child(menus, "Graphics");
        GameObject language = SceneBuilder.Child(menus, "Language");
        foreach (string name in new[] { "QualityPreset", "AntiAliasing", "Shadows", "SSAO", "SlowmoBlur", "Resolution" })
        {
            SceneBuilder.Child(graphics, name + "_Dropdown", typeof(TMP_Dropdown));
        }
        foreach (string name in new[] { "Fullscreen", "VSync", "ShowCursor" })
        {
            SceneBuilder.Child(graphics, name + "_Toggle", typeof(Toggle));
        }
        SceneBuilder.Child(language, "Language_Dropdown", typeof(TMP_Dropdown));
        SceneBuilder.Child(language, "UploadToWorkshop_Button", typeof(Button));
        SceneBuilder.Child(language, "ExportTranslationToWorkshop_Popup").SetActive(false);
        GameObject popup = SceneBuilder.Child(language, "UploadProgress_Popup");
        GameObject title = SceneBuilder.Child(popup, "Title");
        SceneBuilder.Child(title, "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        GameObject message = SceneBuilder.Child(title, "Message");
        SceneBuilder.Child(message, "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        SceneBuilder.Child(message, "Close_Button", typeof(CanvasGroup));
        popup.SetActive(false);
        return settings.AddComponent<SettingsControl>();
    }

    /// <summary>
    /// BattleControl past its start (its own Start, which builds the whole battle, is kept from
    /// running), with what TogglePause reaches: UI (UIControl) Canvas/PauseMenuControl and the Main
    /// Camera's reverb and blur.
    /// </summary>
    public static BattleControl BuildBattle()
    {
        GameObject camera = root("Main Camera");
        camera.AddComponent<AudioReverbFilter>();
        camera.AddComponent<BlurOptimized>();
        GameObject ui = root("UI");
        GameObject pauseMenu = SceneBuilder.Child(SceneBuilder.Child(ui, "Canvas"), "PauseMenuControl", typeof(AudioSource));
        SceneBuilder.Child(pauseMenu, "Pause_Menu").SetActive(false);
        SceneBuilder.Child(pauseMenu, "Settings_Menu").SetActive(false);
        pauseMenu.AddComponent<PauseMenuControl>();
        ui.AddComponent<UIControl>();
        BattleControl battle = root("BattleControl").AddComponent<BattleControl>();
        battle.enabled = false;
        typeof(BattleControl).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(battle, true);
        battle.canPause = true;
        return battle;
    }

    public static SteamController BuildSteamController()
    {
        return root("SteamController").AddComponent<SteamController>();
    }

    /// <summary>
    /// The Steam client opening or closing its overlay: the callback is queued as the stand-in
    /// queues its own and SteamManager delivers it on the next frame.
    /// </summary>
    public static void Overlay(bool active)
    {
        GameOverlayActivated_t callback = new GameOverlayActivated_t();
        callback.m_bActive = (byte)(active ? 1 : 0);
        typeof(SteamAPI).GetMethod("PostCallback", BindingFlags.NonPublic | BindingFlags.Static)
            .MakeGenericMethod(typeof(GameOverlayActivated_t))
            .Invoke(null, new object[] { new Func<GameOverlayActivated_t>(() => callback) });
        EngineLoop.Frame();
    }

    /// <summary>
    /// Destroys what the builders made, so that event subscriptions and the battle's pause end
    /// with the test.
    /// </summary>
    public static void DestroyAll()
    {
        foreach (GameObject gameObject in roots)
        {
            if (gameObject != null)
            {
                UnityEngine.Object.DestroyImmediate(gameObject);
            }
        }
        roots.Clear();
    }

    public static string WorkshopFolder
    {
        get { return Path.Combine(Application.persistentDataPath, "Workshop"); }
    }

    /// <summary>
    /// A subscribed item in the local Workshop; null content leaves it not installed.
    /// </summary>
    public static string Subscribe(ulong id, string fileName, string content, bool needsUpdate = false)
    {
        string folder = Path.Combine(WorkshopFolder, id.ToString());
        Directory.CreateDirectory(folder);
        File.AppendAllText(Path.Combine(WorkshopFolder, "subscriptions.txt"), id + Environment.NewLine);
        if (content != null)
        {
            Directory.CreateDirectory(Path.Combine(folder, "content"));
            File.WriteAllText(Path.Combine(folder, "content", fileName), content);
        }
        if (needsUpdate)
        {
            File.WriteAllText(Path.Combine(folder, "needs_update"), "");
        }
        return folder;
    }

    /// <summary>
    /// An exported armour file as the item creator writes it (serialized, then ed).
    /// </summary>
    public static string ArmorFile(string itemName)
    {
        Armor armor = new Armor();
        armor.itemName = itemName;
        armor.armatureName = "Human";
        return ItemCreator.ed(JsonConvert.SerializeObject(armor));
    }

    private static GameObject root(string name)
    {
        GameObject gameObject = new GameObject(name);
        roots.Add(gameObject);
        return gameObject;
    }
}

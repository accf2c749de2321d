using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Builds the menu objects that MainMenuControl, SettingsControl and PauseMenuControl find, as the
/// MainMenu and Battle scenes hold them, and destroys them after a test so that their device
/// event subscriptions end with it.
/// </summary>
public static class MenuScene
{
    public static readonly string[] SettingsMenus = { "Graphics", "Sound", "Controls", "ControllerSetup", "Language" };

    private static readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>
    /// UI/Canvas with FadeIn_Panel, Main_Menu (Logo, Menu_Buttons), Play_Menu, ControllerSetup_Menu
    /// (Player1-4 dropdowns) and the PauseMenuControl whose Settings_Menu holds SettingsControl;
    /// the Main Camera; MainMenuControl.
    /// </summary>
    public static MainMenuControl BuildMainMenu()
    {
        root("Main Camera");
        GameObject canvas = SceneBuilder.Child(root("UI"), "Canvas");
        SceneBuilder.Child(canvas, "FadeIn_Panel", typeof(Image));
        GameObject mainMenu = SceneBuilder.Child(canvas, "Main_Menu");
        SceneBuilder.Child(mainMenu, "Logo", typeof(Image));
        SceneBuilder.Child(mainMenu, "Menu_Buttons", typeof(CanvasGroup));
        SceneBuilder.Child(canvas, "Play_Menu").SetActive(false);
        GameObject controllerSetup = SceneBuilder.Child(canvas, "ControllerSetup_Menu");
        for (int i = 1; i <= 4; i++)
        {
            SceneBuilder.Child(controllerSetup, "Player" + i + "_Dropdown", typeof(TMP_Dropdown));
        }
        controllerSetup.SetActive(false);
        buildPauseMenu(canvas, true);
        return root("MainMenuControl").AddComponent<MainMenuControl>();
    }

    /// <summary>
    /// A running battle as its start leaves it: Main Camera with reverb and blur, UI (UIControl)
    /// with Canvas/PauseMenuControl, and BattleControl past its start (its own Start, which builds
    /// the whole battle, is kept from running).
    /// </summary>
    public static PauseMenuControl BuildBattle()
    {
        GameObject camera = root("Main Camera");
        camera.AddComponent<AudioReverbFilter>();
        camera.AddComponent<BlurOptimized>();
        GameObject ui = root("UI");
        PauseMenuControl pauseMenu = buildPauseMenu(SceneBuilder.Child(ui, "Canvas"), false);
        ui.AddComponent<UIControl>();
        BattleControl battle = root("BattleControl").AddComponent<BattleControl>();
        battle.enabled = false;
        typeof(BattleControl).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(battle, true);
        battle.canPause = true;
        return pauseMenu;
    }

    /// <summary>
    /// The settings menu on its own, as the Workshop jobs use it.
    /// </summary>
    public static SettingsControl BuildSettingsMenu()
    {
        return buildSettingsMenu(root("Settings_Menu"));
    }

    public static void DestroyAll()
    {
        if (ControllerControl.instance != null)
        {
            roots.Add(ControllerControl.instance.gameObject);
        }
        foreach (GameObject gameObject in roots)
        {
            if (gameObject != null)
            {
                UnityEngine.Object.DestroyImmediate(gameObject);
            }
        }
        roots.Clear();
    }

    private static GameObject root(string name)
    {
        GameObject gameObject = new GameObject(name);
        roots.Add(gameObject);
        return gameObject;
    }

    private static PauseMenuControl buildPauseMenu(GameObject canvas, bool withSettings)
    {
        GameObject pauseMenu = SceneBuilder.Child(canvas, "PauseMenuControl", typeof(AudioSource));
        SceneBuilder.Child(pauseMenu, "Background").SetActive(false);
        SceneBuilder.Child(pauseMenu, "Pause_Menu").SetActive(false);
        GameObject settings = SceneBuilder.Child(pauseMenu, "Settings_Menu");
        settings.SetActive(false);
        if (withSettings)
        {
            buildSettingsMenu(settings);
        }
        SceneBuilder.Child(pauseMenu, "Credits_Menu").SetActive(false);
        return pauseMenu.AddComponent<PauseMenuControl>();
    }

    /// <summary>
    /// Tabs and Menus with the same children in the same order, each menu with the controls
    /// UpdateCurrentSettingsMenu fills; the Language menu's ExportTranslationToWorkshop_Popup and
    /// UploadProgress_Popup (Title/Text, Title/Message/Text, Title/Message/Close_Button) start hidden.
    /// </summary>
    private static SettingsControl buildSettingsMenu(GameObject settings)
    {
        GameObject tabs = SceneBuilder.Child(settings, "Tabs");
        GameObject menus = SceneBuilder.Child(settings, "Menus");
        foreach (string name in SettingsMenus)
        {
            SceneBuilder.Child(tabs, name);
            SceneBuilder.Child(menus, name);
        }
        Transform graphics = menus.transform.Find("Graphics");
        foreach (string name in new[] { "QualityPreset", "AntiAliasing", "Shadows", "SSAO", "SlowmoBlur", "Resolution" })
        {
            SceneBuilder.Child(graphics.gameObject, name + "_Dropdown", typeof(TMP_Dropdown));
        }
        foreach (string name in new[] { "Fullscreen", "VSync", "ShowCursor" })
        {
            SceneBuilder.Child(graphics.gameObject, name + "_Toggle", typeof(Toggle));
        }
        foreach (string name in new[] { "MasterVolume", "MusicVolume", "SFXVolume" })
        {
            Slider slider = SceneBuilder.Child(menus.transform.Find("Sound").gameObject, name + "_Slider", typeof(Slider)).GetComponent<Slider>();
            slider.maxValue = 100;
            slider.wholeNumbers = true;
        }
        for (int i = 1; i <= 8; i++)
        {
            SceneBuilder.Child(menus.transform.Find("ControllerSetup").gameObject, "Player" + i + "_Dropdown", typeof(TMP_Dropdown));
        }
        GameObject language = menus.transform.Find("Language").gameObject;
        SceneBuilder.Child(language, "Language_Dropdown", typeof(TMP_Dropdown));
        SceneBuilder.Child(language, "UploadToWorkshop_Button", typeof(Button));
        SceneBuilder.Child(language, "ExportTranslationToWorkshop_Popup").SetActive(false);
        GameObject popup = SceneBuilder.Child(language, "UploadProgress_Popup");
        SceneBuilder.Child(popup, "Title/Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        SceneBuilder.Child(popup, "Title/Message/Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        SceneBuilder.Child(popup, "Title/Message/Close_Button", typeof(CanvasGroup));
        popup.SetActive(false);
        return settings.AddComponent<SettingsControl>();
    }
}

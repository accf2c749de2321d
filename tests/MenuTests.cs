/*
 * Drives the game's menus through the test engine loop: the main menu, controller slots, the
 * settings tabs, the pause menu, small UI widgets and the text loader. Most tests boot the game,
 * wait for ControllerControl to initialize and build a menu through MenuScene. They then call the
 * same public handlers the UI uses and assert on scene objects, static settings, QualitySettings,
 * the audio mixer and Settings.json in the test data folder. Fake pads are attached through
 * InputManager and recorded, so Dispose can detach any that are left and reset the statics the
 * tests change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using InControl;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest, IDisposable
{
    /// <summary>
    /// Pads this test attached and has not detached yet; attach adds and detach removes, so Dispose
    /// only detaches what is still attached.
    /// </summary>
    private readonly List<InputDevice> pads = new List<InputDevice>();

    /// <summary>
    /// Every test starts with no input devices, so later pads are the only ones and the dropdown
    /// indices and slot numbers in the assertions stay predictable.
    /// </summary>
    public MenuTests()
    {
        // Loops over a copy, since detaching changes the device collection that would otherwise be
        // iterated.
        foreach (InputDevice device in new List<InputDevice>(InputManager.Devices))
        {
            InputManager.DetachDevice(device);
        }
    }

    /// <summary>
    /// Hides the base Dispose with new, does this class's cleanup, then calls base.Dispose last.
    /// </summary>
    public new void Dispose()
    {
        MenuScene.DestroyAll();
        // ToArray because detach removes each pad from pads while the loop runs.
        foreach (InputDevice pad in pads.ToArray())
        {
            detach(pad);
        }
        // Resets the statics some tests change so they do not carry into the next test.
        TextControl.language = "english";
        BattleControl.battleMode = BattleControl.BattleMode.Singleplayer;
        base.Dispose();
    }

    // ---- main menu (job 9) ----

    [Fact]
    public void MainMenuFadesInAndTogglesMenus()
    {
        bootControllers();
        MenuScene.BuildMainMenu();
        GameObject fadePanel = GameObject.Find("UI/Canvas/FadeIn_Panel");

        // Waits up to 300 frames for the fade panel to switch itself off; RunUntil returns false
        // on timeout, which fails the assert.
        Assert.True(EngineLoop.RunUntil(() => !fadePanel.activeSelf, 300));
        Assert.Equal(-18f, GameObject.Find("Main Camera").transform.position.z, 3);
        Assert.True(find<CanvasGroup>("UI/Canvas/Main_Menu/Menu_Buttons").interactable);
        Assert.Equal(AudioControl.menuTheme, AudioControl.instance.GetBackgroundMusicName());

        MainMenuControl menu = find<MainMenuControl>("MainMenuControl");
        menu.TogglePlayMenu(true);
        Assert.True(GameObject.Find("UI/Canvas/Play_Menu").activeSelf);
        Assert.False(GameObject.Find("UI/Canvas/Main_Menu").activeSelf);
        menu.TogglePlayMenu(false);
        menu.ToggleControllerSetupMenu(true);
        Assert.False(GameObject.Find("UI/Canvas/Main_Menu").activeSelf);
        // Player 1's dropdown has no None entry, so with no pads its only option is the keyboard;
        // player 4's list starts with None.
        Assert.Equal(new[] { "Keyboard & Mouse" }, optionTexts(find<TMP_Dropdown>("UI/Canvas/ControllerSetup_Menu/Player1_Dropdown")));
        Assert.Equal(new[] { "None", "Keyboard & Mouse" }, optionTexts(find<TMP_Dropdown>("UI/Canvas/ControllerSetup_Menu/Player4_Dropdown")));
    }

    /// <summary>
    /// Each row names a handler, the scene it should load and the battle mode expected afterwards.
    /// </summary>
    [Theory]
    [InlineData("GotoSingleplayerBattleSetup", "BattleSetup", BattleControl.BattleMode.Singleplayer)]
    [InlineData("GotoCoopBattleSetup", "BattleSetup", BattleControl.BattleMode.Coop)]
    [InlineData("GotoMultiplayerBattleSetup", "BattleSetup", BattleControl.BattleMode.Multiplayer)]
    [InlineData("GotoItemCreator", "ItemCreator", (BattleControl.BattleMode)9)]
    public void GotoHandlersLoadTheirScene(string handler, string scene, BattleControl.BattleMode mode)
    {
        Boot();
        // Sets a mode value the test expects only the battle setup handlers to overwrite; the
        // ItemCreator row expects the same value back, so that handler must leave the mode alone.
        BattleControl.battleMode = (BattleControl.BattleMode)9;
        MainMenuControl menu = MenuScene.BuildMainMenu();

        // Looks the handler up by name through reflection, so one test covers all four.
        typeof(MainMenuControl).GetMethod(handler).Invoke(menu, null);

        Assert.Equal(mode, BattleControl.battleMode);
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == scene, 600));
        // The loaded scene is expected to set the shadow distance: 300 in ItemCreator, 100 in
        // BattleSetup.
        Assert.Equal(scene == "ItemCreator" ? 300 : 100, QualitySettings.shadowDistance);
    }

    [Fact]
    public void QuitGameEndsTheLoop()
    {
        Boot();
        MainMenuControl menu = MenuScene.BuildMainMenu();

        menu.QuitGame();
        // After QuitGame no further frames run: RunFrames(5) must leave Time.frameCount unchanged
        // and quitRequested must be set.
        int frame = Time.frameCount;
        EngineLoop.RunFrames(5);

        Assert.True(EngineLoop.quitRequested);
        Assert.Equal(frame, Time.frameCount);
    }

    [Fact]
    public void MainMenuControllerDropdownsFollowAttachAndDetach()
    {
        bootControllers();
        MainMenuControl menu = MenuScene.BuildMainMenu();
        menu.ToggleControllerSetupMenu(true);
        TMP_Dropdown player1 = find<TMP_Dropdown>("UI/Canvas/ControllerSetup_Menu/Player1_Dropdown");
        TMP_Dropdown player2 = find<TMP_Dropdown>("UI/Canvas/ControllerSetup_Menu/Player2_Dropdown");

        InputDevice padA = attach("Pad A");
        attach("Pad B");
        // Pads are listed after the keyboard in attach order; player 1 starts on index 1, Pad A,
        // and player 2 on index 3, Pad B, because its list begins with None.
        Assert.Equal(new[] { "Keyboard & Mouse", "Pad A", "Pad B" }, optionTexts(player1));
        Assert.Equal(1, player1.value);
        Assert.Equal(3, player2.value);

        // Removing Pad A sends player 1 back to index 0, the keyboard, while player 2's index
        // drops from 3 to 2 and so keeps pointing at Pad B.
        detach(padA);
        Assert.Equal(0, player1.value);
        Assert.Equal(2, player2.value);
    }

    // ---- controllers (job 10) ----

    [Fact]
    public void KeyboardAndAttachedPadDriveTheFirstPlayersActions()
    {
        ControllerControl controllers = bootControllers();
        // With no pads attached, slot 0's set is driven by the keyboard.
        ControllerActionSet keyboard = controllers.controllerActionSets[0];
        // A gives Move.X -1, W gives Move.Y 1 and RightArrow gives Spin 1.
        Input.SetKey(KeyCode.A, true);
        Input.SetKey(KeyCode.W, true);
        Input.SetKey(KeyCode.RightArrow, true);
        Assert.Equal(ControllerControl.ControllerType.Keyboard, keyboard.ControllerType);
        Assert.Equal(-1f, keyboard.Move.X);
        Assert.Equal(1f, keyboard.Move.Y);
        Assert.Equal(1f, (float)keyboard.Spin);

        // The first pad takes over slot 0, so the set is read from the slot again below instead of
        // reusing the keyboard variable.
        InputDevice pad = attach("Pad");
        pad.GetControl(InputControlType.LeftStickRight).Value = 0.8f;
        // Action1 is expected to drive both Fire and Submit.
        pad.GetControl(InputControlType.Action1).IsPressed = true;
        ControllerActionSet gamepad = controllers.controllerActionSets[0];

        Assert.Equal(ControllerControl.ControllerType.Gamepad, gamepad.ControllerType);
        Assert.Same(pad, gamepad.Device);
        Assert.Equal(0.8f, gamepad.Move.X, 3);
        Assert.True(gamepad.Fire.IsPressed && gamepad.Submit.IsPressed);
        // Spin reads 0 because the pad presses no spin input, even though RightArrow is still held
        // on the keyboard.
        Assert.Equal(0f, (float)gamepad.Spin);
    }

    [Fact]
    public void AttachTakesTheFirstEmptySlotAndDetachMarksItNone()
    {
        ControllerControl controllers = bootControllers();
        InputDevice padA = attach("Pad A");
        InputDevice padB = attach("Pad B");
        Assert.Same(padB, controllers.controllers[1]);
        Assert.Equal(ControllerControl.ControllerType.Gamepad, controllers.controllerActionSets[1].ControllerType);
        Assert.Equal(ControllerControl.ControllerType.None, controllers.controllerActionSets[2].ControllerType);

        // Detaching only marks the slot's type None; the slot still holds Pad A's reference.
        detach(padA);
        Assert.Equal(ControllerControl.ControllerType.None, controllers.controllerActionSets[0].ControllerType);
        Assert.Same(padA, controllers.controllers[0]);

        // Pad C skips slot 0, which still holds Pad A, and takes the next empty slot, 2.
        InputDevice padC = attach("Pad C");
        Assert.Same(padC, controllers.controllers[2]);

        // Reattaches Pad A directly and records it so Dispose still detaches it; it is expected to
        // return to its old slot 0 rather than appear in a second slot.
        pads.Add(padA);
        InputManager.AttachDevice(padA);
        Assert.Equal(ControllerControl.ControllerType.Gamepad, controllers.controllerActionSets[0].ControllerType);
        Assert.Single(Array.FindAll(controllers.controllers, x => x == padA));
    }

    /// <summary>
    /// Each row gives a dropdown, the chosen index, the slot (player number minus one), the
    /// expected type and the expected device's index in InputManager.Devices, or -1 for none. With
    /// both pads attached, player 1's options are keyboard, Pad A and Pad B, so index 2 is Pad B,
    /// device 1. The other players' lists start with None, so Player8's index 2 is Pad A, device 0.
    /// </summary>
    [Theory]
    [InlineData("Player1_Dropdown", 0, 0, ControllerControl.ControllerType.Keyboard, -1)]
    [InlineData("Player1_Dropdown", 2, 0, ControllerControl.ControllerType.Gamepad, 1)]
    [InlineData("Player2_Dropdown", 0, 1, ControllerControl.ControllerType.None, -1)]
    [InlineData("Player3_Dropdown", 1, 2, ControllerControl.ControllerType.Keyboard, -1)]
    [InlineData("Player8_Dropdown", 2, 7, ControllerControl.ControllerType.Gamepad, 0)]
    public void SetPlayerControllerMapsTheDropdownToItsSlot(string dropdownName, int value, int slot, ControllerControl.ControllerType type, int deviceIndex)
    {
        ControllerControl controllers = bootControllers();
        attach("Pad A");
        attach("Pad B");
        SettingsControl settings = openSettings("ControllerSetup");
        TMP_Dropdown dropdown = settings.transform.Find("Menus/ControllerSetup/" + dropdownName).GetComponent<TMP_Dropdown>();

        dropdown.value = value;
        // The handler takes the dropdown's GameObject and reads the chosen index from it.
        settings.SetPlayerController(dropdown.gameObject);

        // The type, the controllers array and the action set's Device must all agree on the mapped
        // device.
        InputDevice device = deviceIndex < 0 ? null : InputManager.Devices[deviceIndex];
        Assert.Equal(type, controllers.controllerActionSets[slot].ControllerType);
        Assert.Same(device, controllers.controllers[slot]);
        Assert.Same(device, controllers.controllerActionSets[slot].Device);
    }

    [Fact]
    public void SettingsControllerDropdownsFollowAttachAndDetach()
    {
        bootControllers();
        SettingsControl settings = openSettings("ControllerSetup");
        Transform menu = settings.transform.Find("Menus/ControllerSetup");

        InputDevice padA = attach("Pad A");
        attach("Pad B");
        // The settings menu keeps the same indices as the main menu: player 1 on Pad A, player 2
        // on Pad B.
        Assert.Equal(1, menu.Find("Player1_Dropdown").GetComponent<TMP_Dropdown>().value);
        Assert.Equal(3, menu.Find("Player2_Dropdown").GetComponent<TMP_Dropdown>().value);
        Assert.Equal(new[] { "None", "Keyboard & Mouse", "Pad A", "Pad B" }, optionTexts(menu.Find("Player8_Dropdown").GetComponent<TMP_Dropdown>()));

        // After Pad A goes, player 1 falls back to the keyboard and player 2 follows Pad B down to
        // index 2.
        detach(padA);
        Assert.Equal(0, menu.Find("Player1_Dropdown").GetComponent<TMP_Dropdown>().value);
        Assert.Equal(2, menu.Find("Player2_Dropdown").GetComponent<TMP_Dropdown>().value);
    }

    // ---- settings menu: graphics (job 11) ----

    [Fact]
    public void GraphicsHandlersApplyAndSaveTheirSettings()
    {
        bootControllers();
        SettingsControl settings = openSettings("Sound");
        Assert.True(settings.transform.Find("Menus/Sound").gameObject.activeSelf);
        Assert.False(settings.transform.Find("Menus/Graphics").gameObject.activeSelf);
        // The selected tab is drawn wider, 160 against 140 for an unselected one.
        Assert.Equal(160, settings.transform.Find("Tabs/Sound").GetComponent<RectTransform>().sizeDelta.x);
        Assert.Equal(140, settings.transform.Find("Tabs/Graphics").GetComponent<RectTransform>().sizeDelta.x);
        settings.SwitchSettingsMenu(settings.transform.Find("Tabs/Graphics").gameObject);

        // Anti-aliasing index 1 is expected to give 2 samples in QualitySettings, while the file
        // keeps the index 1. Shadows index 0 turns shadows and cascades off, and resolution index
        // 0 is 1280x720.
        settings.SetAntiAliasing(setDropdown(settings, "AntiAliasing_Dropdown", 1));
        settings.SetShadows(setDropdown(settings, "Shadows_Dropdown", 0));
        settings.SetResolution(setDropdown(settings, "Resolution_Dropdown", 0));
        settings.ToggleFullscreen(setToggle(settings, "Fullscreen_Toggle", true));
        // The window takes its new size and mode when the frame is finished, before the next click.
        EngineLoop.Frame();
        // The fullscreen choice is already in the static settings once the frame has ended.
        Assert.True(SettingsControl.gameSettings.fullscreen);
        settings.ToggleVSync(setToggle(settings, "VSync_Toggle", false));
        settings.ToggleShowCursor(setToggle(settings, "ShowCursor_Toggle", true));

        Assert.Equal(2, QualitySettings.antiAliasing);
        Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
        Assert.Equal(0, QualitySettings.shadowCascades);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(1280, Screen.width);
        Assert.True(Screen.fullScreen);
        // Changing single options moves the quality preset dropdown to index 3.
        Assert.Equal(3, graphicsDropdown(settings, "QualityPreset_Dropdown").value);
        GameSettings saved = savedSettings();
        // Saved values are checked in the order antiAliasing, shadows, width, height, fullscreen,
        // vSync, showCursor.
        Assert.Equal(new object[] { 1, 0, 1280, 720, true, false, true },
            new object[] { saved.antiAliasing, saved.shadows, saved.width, saved.height, saved.fullscreen, saved.vSync, saved.showCursor });
    }

    /// <summary>
    /// Row 0 expects every option cleared to 0; row 3 expects the values set just before the call,
    /// 2, 1, 1 and 1, to stay.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 0, 0, 0)]
    [InlineData(3, 2, 1, 1, 1)]
    public void QualityPresetCopiesItsValues(int preset, int antiAliasing, int shadows, int ssao, int slowmoBlur)
    {
        bootControllers();
        // Starts from non-zero values so a preset that clears them is visible.
        SettingsControl.gameSettings.antiAliasing = 2;
        SettingsControl.gameSettings.shadows = 1;
        SettingsControl.gameSettings.ssao = 1;
        SettingsControl.gameSettings.slowmoBlur = 1;
        SettingsControl settings = openSettings("Graphics");

        settings.SetQualityPreset(setDropdown(settings, "QualityPreset_Dropdown", preset));

        GameSettings gameSettings = SettingsControl.gameSettings;
        Assert.Equal(new[] { antiAliasing, shadows, ssao, slowmoBlur }, new[] { gameSettings.antiAliasing, gameSettings.shadows, gameSettings.ssao, gameSettings.slowmoBlur });
        // The preset dropdown keeps the chosen index, and the option dropdowns show the copied
        // values.
        Assert.Equal(preset, graphicsDropdown(settings, "QualityPreset_Dropdown").value);
        Assert.Equal(antiAliasing, graphicsDropdown(settings, "AntiAliasing_Dropdown").value);
    }

    [Fact]
    public void QualityPresetCopiesItsValuesInATranslation()
    {
        // Writes a language whose only entry translates the low preset label; it is loaded as
        // "French (Menus)", its languageName followed by its author in brackets.
        Directory.CreateDirectory(Path.Combine(dataFolder, "Languages"));
        File.WriteAllText(Path.Combine(dataFolder, "Languages", "French.json"),
            "{\"languageName\":\"French\",\"author\":\"Menus\",\"dictionary\":{\"<SettingsMenu_Quality_Low>\":\"Bas\"}}");
        bootControllers();
        LanguageDatabase.instance.LoadLanguage("French (Menus)");
        SettingsControl.gameSettings.antiAliasing = 2;
        SettingsControl settings = openSettings("Graphics");

        // Preset 0 must still apply while its option text is translated, and the dropdown must
        // show "Bas".
        settings.SetQualityPreset(setDropdown(settings, "QualityPreset_Dropdown", 0));

        Assert.Equal(0, SettingsControl.gameSettings.antiAliasing);
        Assert.Equal("Bas", graphicsDropdown(settings, "QualityPreset_Dropdown").options[0].text);
    }

    // ---- settings menu: sound, language (job 12) ----

    [Fact]
    public void SetLanguageReappliesLabels()
    {
        Directory.CreateDirectory(Path.Combine(dataFolder, "Languages"));
        File.WriteAllText(Path.Combine(dataFolder, "Languages", "Pirate.json"),
            "{\"languageName\":\"Pirate\",\"author\":\"Menus\",\"dictionary\":{\"<Loading>\":\"Loadin'\"}}");
        bootControllers();
        MenuScene.BuildMainMenu();
        // Adds a text object with a label key; while English is loaded it shows "Loading".
        GameObject title = SceneBuilder.Child(GameObject.Find("UI/Canvas"), "Title", typeof(TextMeshProUGUI), typeof(UIObjectData));
        title.GetComponent<UIObjectData>().SetLabelKey("<Loading>");
        Assert.Equal("Loading", title.GetComponent<TextMeshProUGUI>().text);
        SettingsControl settings = openSettings("Language");
        TMP_Dropdown dropdown = settings.transform.Find("Menus/Language/Language_Dropdown").GetComponent<TMP_Dropdown>();
        Assert.Equal("English", dropdown.options[dropdown.value].text);

        // Picks the written language by its listed name rather than a fixed index.
        dropdown.value = dropdown.options.FindIndex(x => x.text == "Pirate (Menus)");
        settings.SetLanguage(dropdown.gameObject);

        // Changing language must reapply the label on the existing object, load the new language,
        // store the choice in the file and show the upload button.
        Assert.Equal("Loadin'", title.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Pirate", LanguageDatabase.instance.languageData.languageName);
        Assert.Equal("Pirate (Menus)", savedSettings().language);
        Assert.True(settings.transform.Find("Menus/Language/UploadToWorkshop_Button").gameObject.activeSelf);
    }

    /// <summary>
    /// Slider values are percentages: 10 gives 20 × log10(10 / 100) = -20 dB, and 0 is expected to
    /// give -80 dB, since log10(0) has no finite value.
    /// </summary>
    [Theory]
    [InlineData("SFXVolume", 10, -20f)]
    [InlineData("MasterVolume", 0, -80f)]
    public void VolumeSlidersSetTheMixerInDecibels(string volume, int value, float decibels)
    {
        bootControllers();
        SettingsControl settings = openSettings("Sound");
        GameObject slider = settings.transform.Find("Menus/Sound/" + volume + "_Slider").gameObject;
        slider.GetComponent<Slider>().value = value;

        // Maps each slider name to its handler; the mixer parameter is read back under the same
        // name.
        Dictionary<string, Action<GameObject>> handlers = new Dictionary<string, Action<GameObject>>
        {
            { "MasterVolume", settings.SetMasterVolume }, { "MusicVolume", settings.SetMusicVolume }, { "SFXVolume", settings.SetSFXVolume }
        };
        handlers[volume](slider);

        float mixerValue;
        Assert.True(AudioControl.instance.audioMixer.GetFloat(volume, out mixerValue));
        Assert.Equal(decibels, mixerValue, 3);
        GameSettings gameSettings = SettingsControl.gameSettings;
        // The settings store the slider's value, not the decibels.
        Assert.Equal(value, volume == "MasterVolume" ? gameSettings.masterVolume : volume == "MusicVolume" ? gameSettings.musicVolume : gameSettings.sfxVolume);
    }

    [Fact]
    public void SettingsAreWrittenOnCloseAndReadBack()
    {
        bootControllers();
        SettingsControl settings = openSettings("Sound");
        GameObject music = settings.transform.Find("Menus/Sound/MusicVolume_Slider").gameObject;
        music.GetComponent<Slider>().value = 40;
        settings.SetMusicVolume(music);
        settings.SwitchSettingsMenu(settings.transform.Find("Tabs/Graphics").gameObject);
        settings.SetSSAO(setDropdown(settings, "SSAO_Dropdown", 1));
        settings.SetSlowmoBlur(setDropdown(settings, "SlowmoBlur_Dropdown", 0));
        // Before the menu closes, the file still holds ssao 2 even though the dropdown picked 1.
        Assert.Equal(2, savedSettings().ssao);

        // Closing the settings menu writes the file; clearing the static below then makes
        // LoadSettings read only what was written.
        find<PauseMenuControl>("UI/Canvas/PauseMenuControl").CloseSettingsMenu();
        SettingsControl.gameSettings = null;
        SettingsControl.LoadSettings();

        Assert.Equal(new[] { 40, 1, 0 }, new[] { SettingsControl.gameSettings.musicVolume, SettingsControl.gameSettings.ssao, SettingsControl.gameSettings.slowmoBlur });
        float mixerValue;
        AudioControl.instance.audioMixer.GetFloat("MusicVolume", out mixerValue);
        // Music at 40 gives 20 × log10(0.4) ≈ -7.9588 dB once the loaded settings are applied.
        Assert.Equal(-7.9588f, mixerValue, 3);
    }

    // ---- pause menu (job 13) ----

    [Fact]
    public void PauseMenuResumesAndEndsTheBattle()
    {
        bootControllers();
        // Waits for the info UI to reach Ready before loading Battle directly.
        Assert.True(EngineLoop.RunUntil(() => InfoUIControl.instance.sceneTransitionState == InfoUIControl.SceneTransitionState.Ready, 600));
        SceneManager.LoadScene("Battle");
        EngineLoop.Frame();
        PauseMenuControl pauseMenu = MenuScene.BuildBattle();
        GameObject pausePanel = pauseMenu.transform.Find("Pause_Menu").gameObject;

        // Attaching and then removing a pad during the battle is expected to pause it, show the
        // pause panel and set timeScale to 0.
        detach(attach("Pad"));
        Assert.True(BattleControl.instance.paused);
        Assert.True(pausePanel.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        // The settings menu hides the pause panel, and closing it shows the panel again.
        pauseMenu.OpenSettingsMenu();
        Assert.False(pausePanel.activeSelf);
        pauseMenu.CloseSettingsMenu();
        Assert.True(pausePanel.activeSelf);

        pauseMenu.ResumeBattle();
        Assert.False(BattleControl.instance.paused);
        Assert.False(pausePanel.activeSelf);
        Assert.Equal(1f, Time.timeScale);

        // Ending a multiplayer battle marks it over and is expected to return to BattleSetup.
        BattleControl.battleMode = BattleControl.BattleMode.Multiplayer;
        pauseMenu.EndBattle();
        Assert.True(BattleControl.instance.battleOver);
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "BattleSetup", 600));
    }

    [Fact]
    public void PauseMenuInTheMainMenuSwapsPanelsWithTheButtons()
    {
        bootControllers();
        MenuScene.BuildMainMenu();
        PauseMenuControl pauseMenu = find<PauseMenuControl>("UI/Canvas/PauseMenuControl");
        GameObject buttons = GameObject.Find("UI/Canvas/Main_Menu/Menu_Buttons");
        GameObject logo = GameObject.Find("UI/Canvas/Main_Menu/Logo");

        // In the main menu, settings and credits hide the buttons and logo; closing settings, or
        // closing credits and hiding the background, brings them back.
        pauseMenu.ShowBackground();
        Assert.True(pauseMenu.transform.Find("Background").gameObject.activeSelf);
        pauseMenu.OpenSettingsMenu();
        Assert.True(pauseMenu.transform.Find("Settings_Menu").gameObject.activeSelf);
        Assert.False(buttons.activeSelf || logo.activeSelf);
        pauseMenu.CloseSettingsMenu();
        Assert.True(buttons.activeSelf && logo.activeSelf);

        pauseMenu.ToggleCreditsMenu();
        Assert.True(pauseMenu.transform.Find("Credits_Menu").gameObject.activeSelf);
        Assert.False(buttons.activeSelf || logo.activeSelf);
        pauseMenu.ToggleCreditsMenu();
        pauseMenu.HideBackground();
        Assert.True(buttons.activeSelf && logo.activeSelf);
        Assert.False(pauseMenu.transform.Find("Background").gameObject.activeSelf);
    }

    // ---- widgets (job 14) ----

    [Fact]
    public void WidgetsShowTheirValues()
    {
        // Builds a canvas by hand with the child names each widget component looks up.
        GameObject canvas = new GameObject("Canvas", typeof(Canvas));
        GameObject bar = SceneBuilder.Child(canvas, "LoadingBar");
        SceneBuilder.Child(bar, "Frame").GetComponent<RectTransform>().sizeDelta = new Vector2(200, 20);
        GameObject fill = SceneBuilder.Child(bar, "Fill");
        TextMeshProUGUI text = SceneBuilder.Child(bar, "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI overlap = SceneBuilder.Child(SceneBuilder.Child(fill, "Anchor"), "TextOverlap", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        // A fill of 0.25 across the 200-wide frame gives a fill width of 50, and the text is
        // copied to both labels.
        ProgressBarControl progressBar = bar.AddComponent<ProgressBarControl>();
        progressBar.SetFillPercent(0.25f);
        progressBar.SetText("Loading: 25%");

        GameObject sliderObject = SceneBuilder.Child(canvas, "Slider", typeof(Slider));
        sliderObject.GetComponent<Slider>().value = 0.75f;
        TextMeshProUGUI handleText = SceneBuilder.Child(SceneBuilder.Child(SceneBuilder.Child(sliderObject, "Handle Slide Area"), "Handle"), "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        // The slider's handle text shows 0.75 with one decimal, "0.8".
        sliderObject.AddComponent<SliderControl>();

        // The FPS text is expected to read "60.00 FPS" in white under the test loop.
        TextMeshProUGUI fps = SceneBuilder.Child(canvas, "FPS", typeof(TextMeshProUGUI), typeof(FPSDisplay)).GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI subtitle = SceneBuilder.Child(canvas, "Subtitle", typeof(TextMeshProUGUI), typeof(MenuSubtitle)).GetComponent<TextMeshProUGUI>();
        // Four cursors under a nested Canvas; CursorUIControl is expected to collect them in child
        // order.
        GameObject cursors = SceneBuilder.Child(SceneBuilder.Child(canvas, "Canvas"), "GamepadCursors");
        for (int i = 0; i < 4; i++)
        {
            SceneBuilder.Child(cursors, "Cursor" + i);
        }
        CursorUIControl cursorUI = canvas.AddComponent<CursorUIControl>();

        GameObject dropdown = SceneBuilder.Child(canvas, "Dropdown", typeof(TMP_Dropdown), typeof(DropdownControl));
        GameObject blocker = SceneBuilder.Child(canvas, "Blocker", typeof(Canvas), typeof(GraphicRaycaster));
        // One frame lets the dropdown parts start before the list exists; the 20 frames after the
        // list appears let them react to it.
        EngineLoop.Frame();
        GameObject list = SceneBuilder.Child(dropdown, "Dropdown List", typeof(GraphicRaycaster));
        Toggle option = SceneBuilder.Child(SceneBuilder.Child(SceneBuilder.Child(list, "Viewport"), "Content"), "Item 0", typeof(Toggle)).GetComponent<Toggle>();
        EngineLoop.RunFrames(20);

        Assert.Equal(50f, fill.GetComponent<RectTransform>().sizeDelta.x);
        Assert.Equal(new[] { "Loading: 25%", "Loading: 25%" }, new[] { text.text, overlap.text });
        Assert.Equal("0.8", handleText.text);
        Assert.Equal("60.00 FPS", fps.text);
        Assert.Equal(Color.white, fps.color);
        Assert.Equal("Version " + Application.version, subtitle.text);
        Assert.Same(cursors.transform.GetChild(3).GetComponent<RectTransform>(), cursorUI.gamepadCursors[3]);
        // The list item loses navigation, the blocker loses its raycaster, and the list's
        // raycaster is registered with GamepadCursorControl.
        Assert.Equal(Navigation.Mode.None, option.navigation.mode);
        Assert.Null(blocker.GetComponent<GraphicRaycaster>());
        Assert.Same(list, GamepadCursorControl.dropdownRaycaster);
    }

    [Theory]
    [InlineData("english", false)]
    [InlineData("klingon", true)]
    public void TextControlLoadsItsLanguageFile(string language, bool errorLogged)
    {
        List<string> errors = new List<string>();
        // Collects errors and exceptions logged while the text component starts.
        Application.logMessageReceived += (condition, stackTrace, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception) errors.Add(condition);
        };
        TextControl.language = language;

        new GameObject("Text").AddComponent<TextControl>();
        EngineLoop.Frame();

        // English loads with no error; an unknown language logs exactly one "not found" error
        // naming it.
        Assert.Equal(errorLogged, errors.Exists(x => x.Contains("Language \"" + language + "\" not found")));
        Assert.Equal(errorLogged ? 1 : 0, errors.Count);
    }

    // ---- helpers ----

    private ControllerControl bootControllers()
    {
        // Boots the game and waits up to 600 frames for ControllerControl to initialize; tests
        // rely on its slots being ready.
        Boot();
        Assert.True(EngineLoop.RunUntil(() => ControllerControl.instance.IsInitialized, 600));
        return ControllerControl.instance;
    }

    /// <summary>
    /// Builds the main menu, opens its settings menu as the button does, lets SettingsControl start
    /// and switches to the named tab.
    /// </summary>
    private SettingsControl openSettings(string tab)
    {
        // Reuses a menu the test already built instead of building a second one.
        if (GameObject.Find("UI/Canvas/PauseMenuControl") == null)
        {
            MenuScene.BuildMainMenu();
        }
        PauseMenuControl pauseMenu = find<PauseMenuControl>("UI/Canvas/PauseMenuControl");
        pauseMenu.OpenSettingsMenu();
        EngineLoop.Frame();
        SettingsControl settings = pauseMenu.transform.Find("Settings_Menu").GetComponent<SettingsControl>();
        settings.SwitchSettingsMenu(settings.transform.Find("Tabs/" + tab).gameObject);
        return settings;
    }

    private InputDevice attach(string name)
    {
        // Records each pad so Dispose can detach it if the test does not.
        InputDevice pad = new InputDevice(name);
        pads.Add(pad);
        InputManager.AttachDevice(pad);
        return pad;
    }

    private void detach(InputDevice pad)
    {
        pads.Remove(pad);
        InputManager.DetachDevice(pad);
    }

    private static T find<T>(string path)
    {
        // Throws a NullReferenceException if nothing exists at the path.
        return GameObject.Find(path).GetComponent<T>();
    }

    private static string[] optionTexts(TMP_Dropdown dropdown)
    {
        return dropdown.options.ConvertAll(x => x.text).ToArray();
    }

    private static TMP_Dropdown graphicsDropdown(SettingsControl settings, string name)
    {
        return settings.transform.Find("Menus/Graphics/" + name).GetComponent<TMP_Dropdown>();
    }

    /// <summary>
    /// Sets the chosen index and returns the GameObject that the settings handlers take as their
    /// argument.
    /// </summary>
    private static GameObject setDropdown(SettingsControl settings, string name, int value)
    {
        TMP_Dropdown dropdown = graphicsDropdown(settings, name);
        dropdown.value = value;
        return dropdown.gameObject;
    }

    private static GameObject setToggle(SettingsControl settings, string name, bool isOn)
    {
        Toggle toggle = settings.transform.Find("Menus/Graphics/" + name).GetComponent<Toggle>();
        toggle.isOn = isOn;
        return toggle.gameObject;
    }

    private GameSettings savedSettings()
    {
        // Reads the file itself rather than the static settings, to check what was actually
        // written.
        return JsonConvert.DeserializeObject<GameSettings>(File.ReadAllText(Path.Combine(dataFolder, "Settings.json")));
    }
}

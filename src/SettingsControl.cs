/*
 * Drives an in-game settings menu whose tabs switch between graphics, sound, controller, language
 * and other panels. It keeps one static GameSettings object in step with the UI, the engine's
 * quality, screen and audio settings, and a JSON file beside the game's data folder. LoadSettings
 * reads or creates that file and applies it. The UI callbacks each change one field and apply it,
 * and most save at once; the volume, SSAO and slowmo blur setters rely on the save made when the
 * menu is disabled or the application quits. UpdateCurrentSettingsMenu rebuilds the open tab's
 * controls from the settings, and InControl device events rebuild the controller lists. The
 * language tab can also export the loaded translation as a Steam Workshop item through a coroutine
 * that waits on two chained Steamworks call results.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Steamworks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using InControl;

public class SettingsControl : MonoBehaviour {
	
	/// <summary>
	/// The position of each key is the value stored in GameSettings and selected in the dropdown,
	/// and the labels are looked up in the LanguageDatabase when the menu is filled.
	/// SetQualityPreset loads a preset file only for indices 0 to 2.
	/// </summary>
	public static string[] QualityPresetLevels = new string[] { // Dropdown options for the "Quality Preset" setting.
		"<SettingsMenu_Quality_Low>",
		"<SettingsMenu_Quality_Medium>",
		"<SettingsMenu_Quality_High>",
		"<SettingsMenu_Quality_Custom>"
	};
	/// <summary>
	/// The index times two is the sample count given to QualitySettings.antiAliasing, so the
	/// indices 0, 1 and 2 give 0, 2 and 4.
	/// </summary>
	public static string[] AntiAliasingLevels = new string[] { // Dropdown options for the "Anti-Aliasing" setting.
		"<SettingsMenu_Quality_Off>",
		"<SettingsMenu_Quality_2x>",
		"<SettingsMenu_Quality_4x>"
	};
	/// <summary>
	/// Indices 0 to 2 match the shadow branches in LoadSettings and SetShadows.
	/// </summary>
	public static string[] ShadowLevels = new string[] { // Dropdown options for the "Shadows" setting.
		"<SettingsMenu_Quality_Off>",
		"<SettingsMenu_Quality_Low>",
		"<SettingsMenu_Quality_High>"
	};
	public static string[] SSAOLevels = new string[] { // Dropdown options for the "SSAO" setting.
		"<SettingsMenu_Quality_Off>",
		"<SettingsMenu_Quality_Low>",
		"<SettingsMenu_Quality_High>"
	};
	public static string[] SlowmoBlurLevels = new string[] { // Dropdown options for the "Slowmo Blur" setting.
		"<SettingsMenu_Quality_Off>",
		"<SettingsMenu_Quality_Low>",
		"<SettingsMenu_Quality_High>"
	};

	/// <summary>
	/// Shared by every instance and static method. It stays null until LoadSettings runs, and the
	/// menu code reads it without checks, so LoadSettings must be called before the menu is
	/// enabled.
	/// </summary>
	public static GameSettings gameSettings = null;

	/// <summary>
	/// Names both the selected tab object under Tabs and its panel under Menus. It is kept across
	/// disable and enable, so the menu reopens on the last tab shown.
	/// </summary>
	private string curSettingsMenuName = "Graphics";

	/// <summary>
	/// Set once by Initialize. The setters that test it do nothing before then.
	/// </summary>
	private bool initialized = false;

	/// <summary>
	/// Temporary export folder next to the data folder, set in OnEnable only when Steam is
	/// initialized. The upload coroutine deletes it with its contents before and after each export.
	/// </summary>
	private string workshopUploadDirectory;

	/// <summary>
	/// Created in OnEnable when Steam is initialized. Binding a call handle to one of them routes
	/// the finished Steam call to OnCreateItemResult or OnSubmitItemUpdateResult.
	/// </summary>
	private CallResult<CreateItemResult_t> m_CreateItemResult;
	private CallResult<SubmitItemUpdateResult_t> m_SubmitItemUpdateResult;

	/// <summary>
	/// Progress of the Workshop export. The upload steps and the Steam callbacks write it, and the
	/// coroutine polls it each frame to know when to finish.
	/// </summary>
	private WorkshopUploadState workshopUploadState = WorkshopUploadState.Ready;
	
	
	// Automatic methods.

	private void Start () {
		Initialize();
	}

	private void OnEnable () {
		// Unity calls OnEnable before Start on the first activation, so this runs before
		// Initialize. It reapplies the remembered tab each time the menu is shown.
		SwitchSettingsMenu(transform.Find("Tabs/"+curSettingsMenuName).gameObject);
		UpdateCurrentSettingsMenu();

		// These delegates are to correctly update the controller setup menu when a different number of controllers are plugged in or removed.
		InputManager.OnDeviceAttached += updateControllerSetupMenu;
		InputManager.OnDeviceDetached += updateControllerSetupMenu;

		if(SteamManager.Initialized) {
			workshopUploadDirectory = Application.dataPath+"/../export_temp/";

			m_CreateItemResult = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
	        m_SubmitItemUpdateResult = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemUpdateResult);
		}
	}

	private void OnDisable () {
		// Saving here captures the changes made by the setters that do not save themselves, such
		// as the volumes, SSAO and slowmo blur.
		SaveSettings();

		// These delegates are to correctly update the controller setup menu when a different number of controllers are plugged in or removed.
		InputManager.OnDeviceAttached -= updateControllerSetupMenu;
		InputManager.OnDeviceDetached -= updateControllerSetupMenu;
	}

	private void OnApplicationQuit () {
		SaveSettings();
	}
	
	// Static methods.
	
	public static void SaveSettings () {
		// The file sits in the folder above Application.dataPath and is overwritten whole on each
		// call.
		string gameSettingsFilePath = Application.dataPath+"/../Settings.json";
		string gameSettingsSerializedData = JsonConvert.SerializeObject(gameSettings, Formatting.Indented);
		File.WriteAllText(gameSettingsFilePath, gameSettingsSerializedData);
	}

	public static void LoadSettings () {
		string gameSettingsFilePath = Application.dataPath+"/../Settings.json";
		Resolution[] resolutions = Screen.resolutions;

		if(File.Exists(gameSettingsFilePath)) {
			// Fields missing from the file keep the defaults of the GameSettings constructor, and an
			// empty file, which deserializes to null, gives all of them.
			gameSettings = JsonConvert.DeserializeObject<GameSettings>(File.ReadAllText(gameSettingsFilePath)) ?? new GameSettings();
			
			// The screen resolution and refresh rate values will be clamped to the closest ones supported by the user system.
			for(int i = resolutions.Length - 1; i >= 0; i--) {
				Resolution resolution = resolutions[i];
				
				// Walks from the last entry down and takes the first resolution no larger in
				// width, height and refresh rate than the saved one, or entry 0 if none fits. With
				// 1280x720@60, 1920x1080@60, 2560x1440@60 and a saved 1920x1080@144, entry 2 fails
				// on width and entry 1 is taken, which lowers the refresh rate to 60. A saved
				// 800x600 matches nothing and falls back to 1280x720@60.
				if(i == 0 || (resolution.width <= gameSettings.width && resolution.height <= gameSettings.height && resolution.refreshRate <= gameSettings.refreshRate)) {
					gameSettings.width = resolution.width;
					gameSettings.height = resolution.height;
					gameSettings.refreshRate = resolution.refreshRate;

					break;
				}
			}
		}
		else { // Use defaults.
			// Defaults skip the resolution clamp above and are written to disk at once, so the
			// file exists for later loads.
			gameSettings = new GameSettings();
			SaveSettings();
		}

		if(!Application.isEditor) { // The resolution will be changed if the game isn't started from the editor.
			Screen.SetResolution(gameSettings.width, gameSettings.height, gameSettings.fullscreen);
		}

		// A vSyncCount of 1 syncs each frame to the display's vertical blank, and 0 turns syncing
		// off.
		QualitySettings.vSyncCount = gameSettings.vSync ? 1 : 0;
		QualitySettings.antiAliasing = gameSettings.antiAliasing*2;

		// Values other than 0, 1 and 2 leave the engine's shadow settings unchanged.
		if(gameSettings.shadows == 2) { // High shadow quality.
			QualitySettings.shadowCascades = 4;
			QualitySettings.shadows = ShadowQuality.All;
		}
		else if(gameSettings.shadows == 1) { // Low shadow quality.
			QualitySettings.shadowCascades = 0;
			QualitySettings.shadows = ShadowQuality.All;
		}
		else if(gameSettings.shadows == 0) { // Off.
			QualitySettings.shadowCascades = 0;
			QualitySettings.shadows = ShadowQuality.Disable;
		}

		// Volumes are stored as whole numbers and divided by 100 for AudioControl, so 75 becomes
		// 0.75.
		AudioControl.instance.SetMasterVolume(gameSettings.masterVolume/100f);
		AudioControl.instance.SetMusicVolume(gameSettings.musicVolume/100f);
		AudioControl.instance.SetSFXVolume(gameSettings.sfxVolume/100f);
	}
	
	// Public methods.

	public void Initialize () {
		// Repeated calls only log a warning, so the menu is filled here just once even if other
		// code also calls Initialize.
		if(!initialized) {
			SwitchSettingsMenu(transform.Find("Tabs/"+curSettingsMenuName).gameObject);
			UpdateCurrentSettingsMenu();

			initialized = true;
		}
		else
		{
			Debug.LogWarning(GetType()+" has already been initialized.");
		}
	}
	
	public void SwitchSettingsMenu (GameObject uiObject) {
		// Tabs and Menus are siblings, and child i of Tabs is paired with child i of Menus, so
		// both must keep the same child order.
		Transform tabsTransform = uiObject.transform.parent;
		Transform menusTransform = tabsTransform.parent.Find("Menus");
		
		curSettingsMenuName = uiObject.name;

		for(int i = 0; i < tabsTransform.childCount; i++) {
			if(tabsTransform.GetChild(i).name == curSettingsMenuName) {
				// The selected tab is drawn 160 wide and the others 140, and only the matching
				// panel stays active.
				tabsTransform.GetChild(i).GetComponent<RectTransform>().sizeDelta = new Vector2(160, 40);
				menusTransform.GetChild(i).gameObject.SetActive(true);
			}
			else {
				tabsTransform.GetChild(i).GetComponent<RectTransform>().sizeDelta = new Vector2(140, 40);
				menusTransform.GetChild(i).gameObject.SetActive(false);
			}
		}

		UpdateCurrentSettingsMenu();
	}
	
	public void UpdateCurrentSettingsMenu () {
		// Only the open tab's panel is refreshed. The other tabs are rebuilt when they are
		// switched to.
		Transform curMenuTransform = transform.Find("Menus/"+curSettingsMenuName);
		TMP_Dropdown dropdownScript;
		string[] optionNames;
		string[] optionValues;
		List<TMP_Dropdown.OptionData> optionDataList;
		
		if(curSettingsMenuName == "Graphics") {
			// Each quality dropdown is rebuilt from its key array with labels in the current
			// language, then set to the stored index, so the stored values must stay within that
			// array's range.
			dropdownScript = curMenuTransform.Find("QualityPreset_Dropdown").GetComponent<TMP_Dropdown>();
			optionNames = QualityPresetLevels;
			optionValues = new string[optionNames.Length];
			optionDataList = new List<TMP_Dropdown.OptionData>(optionNames.Length);

			for(int i = 0; i < optionNames.Length; i++) {
				optionValues[i] = LanguageDatabase.instance.GetStringFromKey(optionNames[i]);
				optionDataList.Add(new TMP_Dropdown.OptionData(optionValues[i]));
			}

			dropdownScript.options = optionDataList;
			// The preset is not stored. It is derived each time from the other quality settings.
			dropdownScript.value = determineQualityPresetLevel();

			dropdownScript = curMenuTransform.Find("AntiAliasing_Dropdown").GetComponent<TMP_Dropdown>();
			optionNames = AntiAliasingLevels;
			optionValues = new string[optionNames.Length];
			optionDataList = new List<TMP_Dropdown.OptionData>(optionNames.Length);
			
			for(int i = 0; i < optionNames.Length; i++) {
				optionValues[i] = LanguageDatabase.instance.GetStringFromKey(optionNames[i]);
				optionDataList.Add(new TMP_Dropdown.OptionData(optionValues[i]));
			}
			
			dropdownScript.options = optionDataList;
			dropdownScript.value = gameSettings.antiAliasing;
			
			dropdownScript = curMenuTransform.Find("Shadows_Dropdown").GetComponent<TMP_Dropdown>();
			optionNames = ShadowLevels;
			optionValues = new string[optionNames.Length];
			optionDataList = new List<TMP_Dropdown.OptionData>(optionNames.Length);
			
			for(int i = 0; i < optionNames.Length; i++) {
				optionValues[i] = LanguageDatabase.instance.GetStringFromKey(optionNames[i]);
				optionDataList.Add(new TMP_Dropdown.OptionData(optionValues[i]));
			}
			
			dropdownScript.options = optionDataList;
			dropdownScript.value = gameSettings.shadows;
			
			dropdownScript = curMenuTransform.Find("SSAO_Dropdown").GetComponent<TMP_Dropdown>();
			optionNames = SSAOLevels;
			optionValues = new string[optionNames.Length];
			optionDataList = new List<TMP_Dropdown.OptionData>(optionNames.Length);
			
			for(int i = 0; i < optionNames.Length; i++) {
				optionValues[i] = LanguageDatabase.instance.GetStringFromKey(optionNames[i]);
				optionDataList.Add(new TMP_Dropdown.OptionData(optionValues[i]));
			}
			
			dropdownScript.options = optionDataList;
			dropdownScript.value = gameSettings.ssao;
			
			dropdownScript = curMenuTransform.Find("SlowmoBlur_Dropdown").GetComponent<TMP_Dropdown>();
			optionNames = SlowmoBlurLevels;
			optionValues = new string[optionNames.Length];
			optionDataList = new List<TMP_Dropdown.OptionData>(optionNames.Length);
			
			for(int i = 0; i < optionNames.Length; i++) {
				optionValues[i] = LanguageDatabase.instance.GetStringFromKey(optionNames[i]);
				optionDataList.Add(new TMP_Dropdown.OptionData(optionValues[i]));
			}
			
			dropdownScript.options = optionDataList;
			dropdownScript.value = gameSettings.slowmoBlur;
			
			dropdownScript = curMenuTransform.Find("Resolution_Dropdown").GetComponent<TMP_Dropdown>();
			// The resolution labels are not localized and keep the order of Screen.resolutions,
			// which SetResolution relies on to map a dropdown index back to a resolution.
			Resolution[] resolutions = Screen.resolutions;
			optionDataList = new List<TMP_Dropdown.OptionData>(resolutions.Length);
			
			for(int i = 0; i < resolutions.Length; i++) {
				optionDataList.Add(new TMP_Dropdown.OptionData(resolutions[i].ToString()));
			}
			
			dropdownScript.options = optionDataList;
			// Matches width and height only, so when several refresh rates share a size, the first
			// such entry is selected. FindIndex gives -1 when the saved size is not in the list.
			dropdownScript.value = System.Array.FindIndex(resolutions, x => x.width == gameSettings.width && x.height == gameSettings.height);
			
			Toggle toggleScript = curMenuTransform.Find("Fullscreen_Toggle").GetComponent<Toggle>();
			// The toggle reflects the actual window state, and the setting is overwritten with
			// that state on every refresh.
			gameSettings.fullscreen = Screen.fullScreen;
			toggleScript.isOn = gameSettings.fullscreen;
			curMenuTransform.Find("VSync_Toggle").GetComponent<Toggle>().isOn = gameSettings.vSync;
			curMenuTransform.Find("ShowCursor_Toggle").GetComponent<Toggle>().isOn = gameSettings.showCursor;
		}
		else if(curSettingsMenuName == "Sound") {
			curMenuTransform.Find("MasterVolume_Slider").GetComponent<Slider>().value = gameSettings.masterVolume;
			curMenuTransform.Find("MusicVolume_Slider").GetComponent<Slider>().value = gameSettings.musicVolume;
			curMenuTransform.Find("SFXVolume_Slider").GetComponent<Slider>().value = gameSettings.sfxVolume;
		}
		else if(curSettingsMenuName == "Controls") {
			// Empty.
		}
		else if(curSettingsMenuName == "ControllerSetup") {
			ReadOnlyCollection<InputDevice> controllerList = InputManager.Devices;
			// Fills the eight dropdowns Player1_Dropdown to Player8_Dropdown. The list capacity
			// given below is only an initial size.
			for(int i = 1; i <= 8; i++) {
				dropdownScript = curMenuTransform.Find("Player"+i+"_Dropdown").GetComponent<TMP_Dropdown>();
				optionDataList = new List<TMP_Dropdown.OptionData>(controllerList.Count);

				// Player 1 has no "None" entry, so player 1's controllers start one place earlier
				// in the list than any other player's.
				if(i > 1) {
					optionDataList.Add(new TMP_Dropdown.OptionData("None"));
				}

				optionDataList.Add(new TMP_Dropdown.OptionData("Keyboard & Mouse"));

				for(int j = 0; j < controllerList.Count; j++) {
					optionDataList.Add(new TMP_Dropdown.OptionData(controllerList[j].Name));
				}
				
				dropdownScript.options = optionDataList;

				if(ControllerControl.instance.controllerActionSets[i-1].ControllerType == ControllerControl.ControllerType.None) {
					dropdownScript.value = optionDataList.FindIndex(x => x.text == "None");
				}
				else if(ControllerControl.instance.controllerActionSets[i-1].ControllerType == ControllerControl.ControllerType.Keyboard) {
					dropdownScript.value = optionDataList.FindIndex(x => x.text == "Keyboard & Mouse");
				}
				else {
					// Looks up the player's assigned device in the current device list. If it is
					// no longer attached, value 0 shows Keyboard & Mouse for player 1 and None for
					// the others.
					int controllerIndex = controllerList.IndexOf(ControllerControl.instance.controllers[i-1]);
					if(controllerIndex == -1) {
						dropdownScript.value = 0;
					}
					else {
						// With devices A and B, player 3 on B gets 1 + 2 = 3 in the list None,
						// Keyboard & Mouse, A, B, while player 1 on B gets 1 + 1 = 2.
						dropdownScript.value = controllerIndex+(i == 1 ? 1 : 2);
					}
				}
			}
		}
		else if(curSettingsMenuName == "Language") {
			dropdownScript = curMenuTransform.Find("Language_Dropdown").GetComponent<TMP_Dropdown>();
			// The dropdown order is the order of GetLanguageList, which SetLanguage reuses to map
			// the chosen index back to a language name.
			optionValues = LanguageDatabase.instance.GetLanguageList();
			optionDataList = new List<TMP_Dropdown.OptionData>(optionValues.Length);

			for(int i = 0; i < optionValues.Length; i++) {
				optionDataList.Add(new TMP_Dropdown.OptionData(optionValues[i]));
			}

			dropdownScript.options = optionDataList;
			dropdownScript.value = System.Array.FindIndex(optionValues, x => x == gameSettings.language);

			// The Workshop upload button is hidden while the active scene is named Battle.
			transform.Find("Menus/Language/UploadToWorkshop_Button").gameObject.SetActive(SceneManager.GetActiveScene().name != "Battle");
		}
	}

	/// <summary>
	/// Handler for device attach and detach that rebuilds the controller dropdowns with the same
	/// rules as the ControllerSetup branch of UpdateCurrentSettingsMenu, so the two must be changed
	/// together. It finds the panel with a scene-wide GameObject.Find rather than under this menu's
	/// own transform.
	/// </summary>
	private void updateControllerSetupMenu (InputDevice inputDevice = null) {
		Transform curMenuTransform = GameObject.Find("Menus/ControllerSetup").transform;
		TMP_Dropdown dropdownScript;
		List<TMP_Dropdown.OptionData> optionDataList;
		ReadOnlyCollection<InputDevice> controllerList = InputManager.Devices;

		for(int i = 1; i <= 8; i++) {
			dropdownScript = curMenuTransform.Find("Player"+i+"_Dropdown").GetComponent<TMP_Dropdown>();
			optionDataList = new List<TMP_Dropdown.OptionData>(controllerList.Count);

			if(i > 1) {
				optionDataList.Add(new TMP_Dropdown.OptionData("None"));
			}
			
			optionDataList.Add(new TMP_Dropdown.OptionData("Keyboard & Mouse"));
			
			for(int j = 0; j < controllerList.Count; j++) {
				optionDataList.Add(new TMP_Dropdown.OptionData(controllerList[j].Name));
			}
			
			dropdownScript.options = optionDataList;
			
			if(ControllerControl.instance.controllerActionSets[i-1].ControllerType == ControllerControl.ControllerType.None) {
				dropdownScript.value = optionDataList.FindIndex(x => x.text == "None");
			}
			else if(ControllerControl.instance.controllerActionSets[i-1].ControllerType == ControllerControl.ControllerType.Keyboard) {
				dropdownScript.value = optionDataList.FindIndex(x => x.text == "Keyboard & Mouse");
			}
			else {
				int controllerIndex = controllerList.IndexOf(ControllerControl.instance.controllers[i-1]);
				if(controllerIndex == -1) {
					dropdownScript.value = 0;
				}
				else {
					dropdownScript.value = controllerIndex+(i == 1 ? 1 : 2);
				}
			}
		}
	}
	
	public void SetQualityPreset (GameObject uiObject) {
		if(initialized) {
			// The dropdown index is the position in QualityPresetLevels.
			int qualityPresetValue = uiObject.GetComponent<TMP_Dropdown>().value;

			if(qualityPresetValue < 3) { // This will be false if "Custom" is selected.
				string selectedQualityPreset = QualityPresetLevels[qualityPresetValue];
				// The preset resource file is named after the last word of the preset key
				// ("<SettingsMenu_Quality_Low>" gives "Low"), the same in every language.
				string qualityPresetFilename = selectedQualityPreset.Split('_', '>')[2];
				// Loads a GameSettings JSON text asset from Resources/GameSettingsPresets and
				// copies only its four quality fields, leaving resolution, audio, language and the
				// rest untouched.
				GameSettings presetSettings = JsonConvert.DeserializeObject<GameSettings>(((TextAsset)Resources.Load("GameSettingsPresets/"+qualityPresetFilename)).text);
				
				gameSettings.antiAliasing = presetSettings.antiAliasing;
				gameSettings.shadows = presetSettings.shadows;
				gameSettings.ssao = presetSettings.ssao;
				gameSettings.slowmoBlur = presetSettings.slowmoBlur;
				SaveSettings();

				// The refresh shows the preset again as worked out from antiAliasing and shadows
				// by determineQualityPresetLevel.
				UpdateCurrentSettingsMenu();
			}
		}
	}
	
	public void SetAntiAliasing (GameObject uiObject) {
		if(initialized) {
			gameSettings.antiAliasing = uiObject.GetComponent<TMP_Dropdown>().value;
			QualitySettings.antiAliasing = gameSettings.antiAliasing*2;
			SaveSettings();
			// The refresh also updates the preset dropdown, which switches to Custom when the new
			// value breaks the preset pattern.
			UpdateCurrentSettingsMenu();
		}
	}
	
	public void SetShadows (GameObject uiObject) {
		if(initialized) {
			gameSettings.shadows = uiObject.GetComponent<TMP_Dropdown>().value;
			
			// Uses the same mapping as LoadSettings: High uses four shadow cascades, Low uses
			// none, and Off disables shadows.
			if(gameSettings.shadows == 2) { // High shadow quality.
				QualitySettings.shadowCascades = 4;
				QualitySettings.shadows = ShadowQuality.All;
			}
			else if(gameSettings.shadows == 1) { // Low shadow quality.
				QualitySettings.shadowCascades = 0;
				QualitySettings.shadows = ShadowQuality.All;
			}
			else if(gameSettings.shadows == 0) { // Off.
				QualitySettings.shadowCascades = 0;
				QualitySettings.shadows = ShadowQuality.Disable;
			}
			
			SaveSettings();
			UpdateCurrentSettingsMenu();
		}
	}
	
	public void SetSSAO (GameObject uiObject) {
		if(initialized) {
			// The value is only stored. No engine setting changes here, and nothing is saved until
			// OnDisable or quit.
			gameSettings.ssao = uiObject.GetComponent<TMP_Dropdown>().value;
		}
	}
	
	public void SetSlowmoBlur (GameObject uiObject) {
		if(initialized) {
			gameSettings.slowmoBlur = uiObject.GetComponent<TMP_Dropdown>().value;
		}
	}
	
	public void SetResolution (GameObject uiObject) {
		if(initialized) {
			Resolution[] resolutions = Screen.resolutions;
			// The index maps straight into Screen.resolutions because the dropdown was filled from
			// that array in the same order.
			int valueIndex = uiObject.GetComponent<TMP_Dropdown>().value;
			gameSettings.width = resolutions[valueIndex].width;
			gameSettings.height = resolutions[valueIndex].height;
			gameSettings.refreshRate = resolutions[valueIndex].refreshRate;
			// Uses the stored fullscreen flag, which the last menu refresh copied from the actual
			// screen.
			Screen.SetResolution(gameSettings.width, gameSettings.height, gameSettings.fullscreen);
			SaveSettings();
			UpdateCurrentSettingsMenu();
		}
	}
	
	public void SetFPSLimit (GameObject uiObject) {
	}
	
	public void ToggleFullscreen (GameObject uiObject) {
		if(initialized) {
			gameSettings.fullscreen = uiObject.GetComponent<Toggle>().isOn;
			// The window changes only when the frame is finished, so the menu is not refreshed
			// here: it would read the old state back into the toggle and the setting.
			Screen.SetResolution(gameSettings.width, gameSettings.height, gameSettings.fullscreen);
			SaveSettings();
		}
	}
	
	public void ToggleVSync (GameObject uiObject) {
		if(initialized) {
			gameSettings.vSync = uiObject.GetComponent<Toggle>().isOn;
			QualitySettings.vSyncCount = gameSettings.vSync ? 1 : 0;
			SaveSettings();
			UpdateCurrentSettingsMenu();
		}
	}

	public void ToggleShowCursor (GameObject uiObject) {
		if(initialized) {
			// The value is stored and saved, but nothing here shows or hides the cursor.
			gameSettings.showCursor = uiObject.GetComponent<Toggle>().isOn;
			SaveSettings();
		}
	}
	
	public void SetMasterVolume (GameObject uiObject) {
		float volume = uiObject.GetComponent<Slider>().value;
		// The stored value is rounded while the audio gets the unrounded fraction, so a slider
		// value of 72.6 stores 73 and sets 0.726. The volume setters skip the initialized check
		// and do not save.
		int roundedVolume = Mathf.RoundToInt(volume);
		gameSettings.masterVolume = roundedVolume;
		AudioControl.instance.SetMasterVolume(volume/100);
	}
	
	public void SetMusicVolume (GameObject uiObject) {
		float volume = uiObject.GetComponent<Slider>().value;
		int roundedVolume = Mathf.RoundToInt(volume);
		gameSettings.musicVolume = roundedVolume;
		AudioControl.instance.SetMusicVolume(volume/100);
	}
	
	public void SetSFXVolume (GameObject uiObject) {
		float volume = uiObject.GetComponent<Slider>().value;
		int roundedVolume = Mathf.RoundToInt(volume);
		gameSettings.sfxVolume = roundedVolume;
		AudioControl.instance.SetSFXVolume(volume/100);
	}

	public void SetPlayerController (GameObject uiObject) {
		// value == 0 = "None"/"Keyboard"
		// value == 1 = "Keyboard"/Controller 1
		// value == 2 = Controller 1/Controller 2
		int value = uiObject.GetComponent<TMP_Dropdown>().value;
		// Reads the character just before the first underscore, so "Player3_Dropdown" gives '3'
		// minus 48, which is 3. Only single-digit player numbers are handled.
		int playerIndex = uiObject.name[uiObject.name.IndexOf('_')-1]-48; // Converts the player number (as a char) to an integer.

		ControllerControl.ControllerType controllerType;
		int controllerIndex;

		// For example, player 1 choosing value 2 gets gamepad 1, the second attached device, while
		// player 2 choosing value 2 gets gamepad 0.
		if(playerIndex == 1) {
			if(value == 0) {
				controllerType = ControllerControl.ControllerType.Keyboard;
				controllerIndex = -1;
			}
			else {
				controllerType = ControllerControl.ControllerType.Gamepad;
				controllerIndex = value-1;
			}
		}
		else {
			if(value == 0) {
				controllerType = ControllerControl.ControllerType.None;
				controllerIndex = -1;
			}
			else if(value == 1) {
				controllerType = ControllerControl.ControllerType.Keyboard;
				controllerIndex = -1;
			}
			else {
				controllerType = ControllerControl.ControllerType.Gamepad;
				controllerIndex = value-2;
			}
		}

		// ControllerControl receives a zero-based player index, and -1 as the controller index for
		// keyboard or none.
		ControllerControl.instance.SetPlayerController(playerIndex-1, controllerType, controllerIndex);
	}

	public void SetLanguage (GameObject uiObject) {
		if(initialized) {
			// Relies on GetLanguageList returning the same order that was used to fill the
			// dropdown.
			string[] optionValues = LanguageDatabase.instance.GetLanguageList();
			int valueIndex = uiObject.GetComponent<TMP_Dropdown>().value;
			gameSettings.language = optionValues[valueIndex];
			// The new language is loaded and saved before ChangeLanguage is called.
			LanguageDatabase.instance.LoadLanguage(gameSettings.language);
			SaveSettings();
			LanguageDatabase.instance.ChangeLanguage();
		}
	}
	
	public void ToggleUploadTranslationToWorkshopPopup () {
		// Each call flips the popup's active state, so calls must come in pairs to return to the
		// starting state.
		GameObject popupObject = transform.Find("Menus/Language/ExportTranslationToWorkshop_Popup").gameObject;
		popupObject.SetActive(!popupObject.activeSelf);
	}

	public void ToggleUploadProgressPopup () {
		GameObject popupObject = transform.Find("Menus/Language/UploadProgress_Popup").gameObject;
		popupObject.SetActive(!popupObject.activeSelf);
	}

	public void UploadTranslationToWorkshop () {
		// Resetting to Ready first shows the uploading text with the close button disabled, before
		// the export popup is swapped for the progress popup.
		workshopUploadState = WorkshopUploadState.Ready;
		updateUploadProgressPopup();

		ToggleUploadTranslationToWorkshopPopup();
		// Toggling rather than setting means the export popup must be open and the progress popup
		// closed when the upload starts.
		ToggleUploadProgressPopup();
		StartCoroutine(uploadTranslationToWorkshop());
	}

	public void OpenWorkshopTermsOfService () {
		// Both overlay calls are skipped without notice when Steam is not initialized.
		if(SteamManager.Initialized) {
			SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/workshoplegalagreement");
		}
	}

	public void OpenTranslationGuide () {
		if(SteamManager.Initialized) {
			SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=2063591671");
		}
	}

	private IEnumerator uploadTranslationToWorkshop () {
		if(SteamManager.Initialized) {
			if(Directory.Exists(workshopUploadDirectory)) {
				// Clears any leftover export so that only the current language file is uploaded.
				Directory.Delete(workshopUploadDirectory, true);
			}

			yield return null;

			Directory.CreateDirectory(workshopUploadDirectory);
			Directory.CreateDirectory(workshopUploadDirectory+"content/");

			JsonSerializerSettings jsonSettings = new JsonSerializerSettings {
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
			// Ignoring reference loops lets the language data serialize even if its objects refer
			// back to each other, which Json.NET would otherwise reject with an error.
			string languageDataSerialized = JsonConvert.SerializeObject(LanguageDatabase.instance.languageData, jsonSettings);
			// The single content file is named after the translation's language name.
			File.WriteAllText(workshopUploadDirectory+"content/"+LanguageDatabase.instance.languageData.languageName+".json", languageDataSerialized);

			uploadToSteamWorkshop();

			// Polls once per frame. Only the Steam callbacks move the state to one of these two
			// values, so the coroutine waits for as long as they take to arrive.
			while(workshopUploadState != WorkshopUploadState.UploadSuccessful && workshopUploadState != WorkshopUploadState.UploadFailed) {
				yield return null;
			}

			// The folder is deleted after either outcome, before the result is logged.
			Directory.Delete(workshopUploadDirectory, true);

			if(workshopUploadState == WorkshopUploadState.UploadSuccessful) {
				print("Item exported to Steam Workshop!");
			}
			else {
				Debug.LogError("Failed to export item to Steam Workshop!");
			}

			yield return null;
		}
		else {
			print("SteamManager not initialized.");
		}
	}

	private void uploadToSteamWorkshop () {
		if(SteamManager.Initialized) {
			workshopUploadState = WorkshopUploadState.CreatingItem;
			updateUploadProgressPopup();

			SteamAPICall_t hSteamAPICall = SteamUGC.CreateItem(SteamManager.appID, EWorkshopFileType.k_EWorkshopFileTypeCommunity);
			// The result arrives later through Steam's callback dispatch and is routed to
			// OnCreateItemResult.
			m_CreateItemResult.Set(hSteamAPICall);
		}
		else {
			Debug.LogError("Could not export item to Steam Workshop because SteamManager is not initialized.");
		}
	}

	/// <summary>
	/// Maps the state to the popup's title, message and close button. UploadingItem matches no
	/// branch, so the popup keeps the uploading text set during item creation. errorCode is passed
	/// as the failure message's label argument.
	/// </summary>
	private void updateUploadProgressPopup (string errorCode = null) {
		GameObject popupObject = transform.Find("Menus/Language/UploadProgress_Popup").gameObject;
		
		if(workshopUploadState == WorkshopUploadState.CreatingItem || workshopUploadState == WorkshopUploadState.Ready) {
			toggleCanvasGroup(popupObject.transform.Find("Title/Message/Close_Button").GetComponent<CanvasGroup>(), false);
			popupObject.transform.Find("Title/Text").GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Title_Uploading>");
			popupObject.transform.Find("Title/Message/Text").GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Message_Uploading>");
		}
		else if(workshopUploadState == WorkshopUploadState.CreationFailed || workshopUploadState == WorkshopUploadState.UploadFailed) {
			toggleCanvasGroup(popupObject.transform.Find("Title/Message/Close_Button").GetComponent<CanvasGroup>(), true);
			popupObject.transform.Find("Title/Text").GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Title_UploadFailed>");
			popupObject.transform.Find("Title/Message/Text").GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Message_UploadFailed>",
				new string[] { errorCode });
		}
		else if(workshopUploadState == WorkshopUploadState.UploadSuccessful) {
			toggleCanvasGroup(popupObject.transform.Find("Title/Message/Close_Button").GetComponent<CanvasGroup>(), true);
			popupObject.transform.Find("Title/Text").GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Title_UploadSuccessful>");
			popupObject.transform.Find("Title/Message/Text").GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Message_UploadSuccessful>");
		}
	}
	
	private void updateWorkshopItem (PublishedFileId_t publishedFileID) {
		// Configures the new item: language, title from the translation's name, public visibility,
		// a Translation tag and the content folder written by the coroutine.
		UGCUpdateHandle_t hSteamWorkshopItemUpdate = SteamUGC.StartItemUpdate(SteamManager.appID, publishedFileID);
		
		SteamUGC.SetItemUpdateLanguage(hSteamWorkshopItemUpdate, "english");
		SteamUGC.SetItemTitle(hSteamWorkshopItemUpdate, LanguageDatabase.instance.languageData.languageName);
		SteamUGC.SetItemVisibility(hSteamWorkshopItemUpdate, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
		SteamUGC.SetItemTags(hSteamWorkshopItemUpdate, new[] { "Translation" });
		SteamUGC.SetItemContent(hSteamWorkshopItemUpdate, workshopUploadDirectory+"content/");

		workshopUploadState = WorkshopUploadState.UploadingItem;
		// Submitting uploads the content folder, and the result is routed to
		// OnSubmitItemUpdateResult.
		SteamAPICall_t hSteamAPICall = SteamUGC.SubmitItemUpdate(hSteamWorkshopItemUpdate, null);
		m_SubmitItemUpdateResult.Set(hSteamAPICall);
	}

	private void OnCreateItemResult (CreateItemResult_t pCallback, bool bIOFailure) {
		// The legal-agreement flag is checked before the result code, and it ends the upload as
		// failed with the result code passed to the popup.
		if(pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement) {
			workshopUploadState = WorkshopUploadState.UploadFailed;
			updateUploadProgressPopup(pCallback.m_eResult.ToString());
			Debug.LogWarning("User needs to accept Steam Workshop legal agreement before creating item!");
			return;
		}

		// An IO failure counts as failed even when the result code reads OK.
		if(pCallback.m_eResult != EResult.k_EResultOK || bIOFailure) {
			workshopUploadState = WorkshopUploadState.UploadFailed;
			updateUploadProgressPopup(pCallback.m_eResult.ToString());
			Debug.LogError("Create Steam Workshop item failed! Result: "+pCallback.m_eResult.ToString());
			return;
		}
		
		// Only a created item moves on to the second call, which uploads the content.
		updateWorkshopItem(pCallback.m_nPublishedFileId);
	}

    private void OnSubmitItemUpdateResult (SubmitItemUpdateResult_t pCallback, bool bIOFailure) {
		if(pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement) {
			workshopUploadState = WorkshopUploadState.UploadFailed;
			updateUploadProgressPopup(pCallback.m_eResult.ToString());
			Debug.LogWarning("User needs to accept Steam Workshop legal agreement before updating item!");
			return;
		}

		if(pCallback.m_eResult != EResult.k_EResultOK || bIOFailure) {
			workshopUploadState = WorkshopUploadState.UploadFailed;
			updateUploadProgressPopup(pCallback.m_eResult.ToString());
			Debug.LogError("Uploading item to Steam Workshop failed! Result: "+pCallback.m_eResult.ToString());
			return;
		}

		print("Item successfully uploaded to Steam Workshop!");
		workshopUploadState = WorkshopUploadState.UploadSuccessful;
		updateUploadProgressPopup();
		// On success, the Steam overlay opens the new item's community page.
		SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/"+pCallback.m_nPublishedFileId.m_PublishedFileId);
	}
	
	private void toggleCanvasGroup (CanvasGroup canvasGroup, bool isEnabled) {
		// A disabled group is drawn at half opacity and ignores clicks and raycasts.
		canvasGroup.alpha = isEnabled ? 1 : 0.5f;
		canvasGroup.interactable = isEnabled;
		canvasGroup.blocksRaycasts = isEnabled;
	}

	/// <summary>
	/// Only antiAliasing and shadows are compared, not SSAO or slowmo blur. For example,
	/// antiAliasing 2 with shadows 1 returns 3, Custom. The return value is an index into
	/// QualityPresetLevels.
	/// </summary>
	private int determineQualityPresetLevel () {
		// First, is the game set to one of the default Quality Presets?
		if(gameSettings.antiAliasing == 2 && gameSettings.shadows == 2) { // High.
			return 2;
		}
		
		if(gameSettings.antiAliasing == 1 && gameSettings.shadows == 1) { // Medium.
			return 1;
		}
		
		if(gameSettings.antiAliasing == 0 && gameSettings.shadows == 0) { // Low.
			return 0;
		}

		// Else, use "Custom".
		return 3;
	}
}

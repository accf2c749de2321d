/*
 * Runs the main menu. On Start it fades in the logo and buttons while the camera dollies forward.
 * Its panel toggles find menu objects by fixed scene paths. Whenever InControl reports a device
 * attached or detached, it refills the four player device dropdowns from ControllerControl's
 * current assignments. The Goto methods set the static BattleControl.battleMode and then ask
 * InfoUIControl to load a scene.
 */
using InControl;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuControl : MonoBehaviour {
	void Start() {
		StartCoroutine(fadeInMenu());
	}
	
	void Update() {
	}
	
	void OnEnable() {
		// These are static InControl events, so the handler is removed again in OnDestroy.
		InputManager.OnDeviceAttached += updateControllerSetupMenu;
		InputManager.OnDeviceDetached += updateControllerSetupMenu;
	}
	
	void OnDestroy() {
		InputManager.OnDeviceAttached -= updateControllerSetupMenu;
		InputManager.OnDeviceDetached -= updateControllerSetupMenu;
	}

	public void ToggleMainMenu(bool isVisible) {
		GameObject.Find("UI/Canvas/Main_Menu").SetActive(isVisible);
	}
	
	public void TogglePlayMenu(bool isVisible) {
		GameObject.Find("UI/Canvas/Play_Menu").SetActive(isVisible);
		ToggleMainMenu(!isVisible);
	}

	public void ToggleControllerSetupMenu(bool isVisible) {
		GameObject.Find("UI/Canvas/ControllerSetup_Menu").SetActive(isVisible);
		ToggleMainMenu(!isVisible);
		if(isVisible) updateControllerSetupMenu();
	}

	/// <summary>
	/// The optional parameter lets one method serve as the device event handler and also be called
	/// with no argument.
	/// </summary>
	void updateControllerSetupMenu(InputDevice inputDevice = null) {
		// The handler is hooked to static events, and the ControllerSetup_Menu path it looks up
		// exists only in this scene.
		if(SceneManager.GetActiveScene().name != "MainMenu")
			return;

		Transform controllerSetupMenu = GameObject.Find("UI/Canvas/ControllerSetup_Menu").transform;
		TMP_Dropdown playerDropdown;
		List<TMP_Dropdown.OptionData> playerOptions;
		ReadOnlyCollection<InputDevice> devices = InputManager.Devices;

		for(int i = 1; i <= 4; i++) {
			playerDropdown = controllerSetupMenu.Find("Player" + i + "_Dropdown").GetComponent<TMP_Dropdown>();
			playerOptions = new List<TMP_Dropdown.OptionData>(devices.Count);

			// Player 1 gets no "None" entry. Its list is [Keyboard & Mouse, device 0, device 1,
			// …], while players 2–4 get [None, Keyboard & Mouse, device 0, …].
			if(i > 1)
				playerOptions.Add(new TMP_Dropdown.OptionData("None"));
			
			playerOptions.Add(new TMP_Dropdown.OptionData("Keyboard & Mouse"));

			for(int j = 0; j < devices.Count; j++)
				playerOptions.Add(new TMP_Dropdown.OptionData(devices[j].Name));

			playerDropdown.options = playerOptions;

			if(ControllerControl.instance.controllerActionSets[i - 1].ControllerType == ControllerControl.ControllerType.None)
				playerDropdown.value = playerOptions.FindIndex(x => x.text == "None");
			else if(ControllerControl.instance.controllerActionSets[i - 1].ControllerType == ControllerControl.ControllerType.Keyboard)
				playerDropdown.value = playerOptions.FindIndex(x => x.text == "Keyboard & Mouse");
			else {
				// A controller not in the device list selects index 0, which is "Keyboard & Mouse"
				// for player 1 and "None" for the others.
				int controllerIndex = devices.IndexOf(ControllerControl.instance.controllers[i - 1]);
				if(controllerIndex == -1)
					playerDropdown.value = 0;
				else
					playerDropdown.value = controllerIndex + (i == 1 ? 1 : 2);
			}
		}
	}

	public void GotoBattleSetup() {
		InfoUIControl.instance.LoadScene("BattleSetup");
	}

	public void GotoSingleplayerBattleSetup() {
		// The mode is stored in a static field before the scene load, so the choice is still there
		// after the menu scene is replaced.
		BattleControl.battleMode = BattleControl.BattleMode.Singleplayer;
		GotoBattleSetup();
	}

	public void GotoCoopBattleSetup() {
		BattleControl.battleMode = BattleControl.BattleMode.Coop;
		GotoBattleSetup();
	}

	public void GotoMultiplayerBattleSetup() {
		BattleControl.battleMode = BattleControl.BattleMode.Multiplayer;
		GotoBattleSetup();
	}

	public void GotoItemCreator() {
		InfoUIControl.instance.LoadScene("ItemCreator");
	}

	public void QuitGame() {
		Application.Quit();
	}

	/// <summary>
	/// Sets the starting state first: the panel fully opaque, the logo and buttons invisible and
	/// not clickable, and the camera at z = -22.
	/// </summary>
	IEnumerator fadeInMenu() {
		AudioControl.instance.SetBackgroundMusic(AudioControl.menuTheme);
		float panelAlpha = 1.0f;
		float fadeSpeed = 0.75f;
		Image panel = GameObject.Find("UI/Canvas/FadeIn_Panel").GetComponent<Image>();
		Color curColor = panel.color;
		Image logo = GameObject.Find("UI/Canvas/Main_Menu/Logo").GetComponent<Image>();
		Color logoColor = logo.color;
		CanvasGroup buttonsCanvasGroup = GameObject.Find("UI/Canvas/Main_Menu/Menu_Buttons").GetComponent<CanvasGroup>();
		Transform camTransform = GameObject.Find("Main Camera").transform;
		Vector3 curCamPos = camTransform.position;
		float zStart = -22.0f;
		float zEnd = -18.0f;
		curCamPos.z = zStart;
		camTransform.position = curCamPos;
		curColor.a = panelAlpha;
		panel.color = curColor;
		logoColor.a = 0.0f;
		logo.color = logoColor;
		buttonsCanvasGroup.alpha = 0.0f;
		buttonsCanvasGroup.interactable = false;

		while(panelAlpha > 0.0f) {
			// Uses unscaled time, so the fade runs even when Time.timeScale is 0. At 0.75 per
			// second it takes about 1.33 s.
			panelAlpha -= fadeSpeed * Time.unscaledDeltaTime;
			panelAlpha = Mathf.Clamp(panelAlpha, 0.0f, 1.0f);
			curColor.a = panelAlpha;
			panel.color = curColor;
			logoColor.a = 1.0f - panelAlpha;
			logo.color = logoColor;
			buttonsCanvasGroup.alpha = 1.0f - panelAlpha;
			// The arguments are in reverse order, so alpha 1 gives zStart (-22) and alpha 0 gives
			// zEnd (-18). At alpha 0.5 the camera is at -20.
			curCamPos.z = Mathf.Lerp(zEnd, zStart, panelAlpha);
			camTransform.position = curCamPos;
			yield return null;
		}

		// Buttons become clickable only after the fade ends, and the panel is then switched off.
		buttonsCanvasGroup.interactable = true;
		GameObject.Find("UI/Canvas/FadeIn_Panel").SetActive(false);
	}
}

/*
 * Drives the pre-battle setup screen. It builds the mode and stage dropdowns, the item and
 * saved-loadout menus for each armature, and one preview character per UI panel. It then lets the
 * player edit each character's equipment, skin colour, player slot, team and size before loading
 * the battle scene. The static loadouts list is the shared state: panel sibling index i,
 * characters[i] and loadouts[i] describe the same character, so every add, remove and rebuild
 * keeps those three aligned. Editing is modal: EditCharacter sets editingCharacterIndex, which
 * Update, the item and skin handlers and updateCharacter read, and StopEditingCharacter puts it
 * back to -1. Outside multiplayer the scene also shows item chests that spend saved keys to unlock
 * random items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using InControl;

using Newtonsoft.Json;

public class BattleSetupControl : MonoBehaviour
{
	/// <summary>
	/// Static, so it outlives this scene. Initialize rebuilds characters from it when it is
	/// non-null, and ReturnToMainMenu nulls it so the next visit starts from default characters.
	/// Index i matches characters[i] and the i-th child of Character_Panels.
	/// </summary>
	public static List<Loadout> loadouts;
	/// <summary>
	/// Stage key written by SetStage. Initialize restores it only in multiplayer; otherwise the
	/// dropdown falls back to "Stage_Island".
	/// </summary>
	public static string selectedStage;

	/// <summary>
	/// Degrees per second applied by Update to the character being edited, so holding a rotate
	/// button turns it a full circle in two seconds.
	/// </summary>
	private const float rotateSpeed = 180f;

	/// <summary>
	/// Stage keys in dropdown order; the stage dropdown's value is used directly as an index into
	/// this list.
	/// </summary>
	private List<string> stageList;
	/// <summary>
	/// Set only at the end of Initialize, so Update does nothing while the characters list may
	/// still be unbuilt.
	/// </summary>
	private bool initialized = false;
	/// <summary>
	/// Direction passed to RotateCharacter and multiplied into the rotation each frame: 0 stops it,
	/// and the sign picks the spin direction.
	/// </summary>
	private int rotateCharacterDir = 0;
    /// <summary>
    /// Slot names in tab order. Indices 0 to 2 match the armor thumbnail and isUnlocked slots, and
    /// 3 and 4 are the right and left weapon. generateMenu, generateLoadoutMenu and
    /// generateCurrentLoadout all depend on this order.
    /// </summary>
    private string[] humanLoadoutSlots = new string[5] { "Head", "UpperBody", "LowerBody", "WeaponR", "WeaponL" };
    /// <summary>
    /// Index into characters and loadouts of the character open in the edit menu, or -1 while the
    /// setup menu is shown. Methods that index loadouts with it must only run while editing.
    /// </summary>
    private int editingCharacterIndex = -1;
    public List<CharacterControl> characters;
    /// <summary>
    /// Number of characters currently set up. AddCharacter uses it as the index of the character
    /// being created, so it must equal characters.Count at the start of every add.
    /// </summary>
    private int characterCount;
    private object locker = new object();
    /// <summary>
    /// Raised when a chest unlocks an item. The next EditCharacter rebuilds the Human item menu
    /// once, so the new item appears unlocked, and then clears the flag.
    /// </summary>
    private bool newItemUnlocked = false;

    void Start()
	{
		// Calls SetBackgroundMusic only when the menu theme is not already the current track, then
		// builds the screen through the Initialize coroutine.
		if(AudioControl.instance.GetBackgroundMusicName() != AudioControl.menuTheme)
		{
			AudioControl.instance.SetBackgroundMusic(AudioControl.menuTheme);
		}

		StartCoroutine(Initialize());
	}

	void Update()
	{
		// Turns the edited character about the world up axis while a rotate button holds
		// rotateCharacterDir nonzero. Scaling by Time.deltaTime keeps the rate frame-independent;
		// at 60 fps each frame turns 180/60 = 3 degrees.
		if(initialized && editingCharacterIndex != -1)
		{
			if(rotateCharacterDir != 0)
			{
				characters[editingCharacterIndex].transform.Rotate(Vector3.up * rotateSpeed * rotateCharacterDir * Time.deltaTime);
			}
		}
	}

	/// <summary>
	/// Builds the whole screen in a fixed order: dropdowns (with SetMode and SetStage applied to
	/// the restored values), then the item menus, then the characters, then the chest labels. The
	/// only yield is at the very end, so all of this runs in the coroutine's first step.
	/// </summary>
	public IEnumerator Initialize()
	{
        // Setup the "Mode" dropdown
        TMP_Dropdown battleModeDropdown = GameObject.Find("UI/Canvas/CharacterSetupMenu/Mode_Dropdown").GetComponent<TMP_Dropdown>();
        // Enum.GetNames lists names ordered by value. With default enum numbering, the option
        // index therefore equals the BattleType value, which both SetValueWithoutNotify below and
        // the cast in SetMode rely on.
        string[] battleModes = Enum.GetNames(typeof(BattleControl.BattleType));
        List<TMP_Dropdown.OptionData> optionDataList = new List<TMP_Dropdown.OptionData>(battleModes.Length);
        for(int i = 0; i < battleModes.Length; i++)
        {
            // The localisation key is built from the enum name; a value named TeamBattle, for
            // example, looks up "<BattleSetup_MultiplayerMode_TeamBattle>".
            string optionText = LanguageDatabase.instance.GetStringFromKey("<BattleSetup_MultiplayerMode_" + battleModes[i] + ">");
            optionDataList.Add(new TMP_Dropdown.OptionData(optionText));
        }
        battleModeDropdown.options = optionDataList;
        // Setting the value without notifying avoids firing the dropdown's change event, so
        // SetMode is called directly afterwards to sync the team buttons with the restored mode.
        battleModeDropdown.SetValueWithoutNotify((int)BattleControl.battleType);
        SetMode(battleModeDropdown.gameObject);

        // Setup the "Stage" dropdown
        TMP_Dropdown stageDropdown = GameObject.Find("UI/Canvas/CharacterSetupMenu/Stage_Dropdown").GetComponent<TMP_Dropdown>();
        // The stage key wrapped in angle brackets doubles as its localisation key, so stages need
        // no separate label table.
        stageList = StageControl.GetStageList();
        optionDataList = new List<TMP_Dropdown.OptionData>(stageList.Count);
        for (int i = 0; i < stageList.Count; i++)
        {
            string optionText = LanguageDatabase.instance.GetStringFromKey("<" + stageList[i] + ">");
            optionDataList.Add(new TMP_Dropdown.OptionData(optionText));
        }
        stageDropdown.options = optionDataList;
        // The last chosen stage is restored only in multiplayer; other modes always start on the
        // island stage.
        if (selectedStage != null && BattleControl.battleMode == BattleControl.BattleMode.Multiplayer)
        {
            stageDropdown.SetValueWithoutNotify(stageList.FindIndex(x => x == selectedStage));
        } else
        {
            // Defaults to "Stage_Island"
            stageDropdown.SetValueWithoutNotify(stageList.FindIndex(x => x == "Stage_Island"));
        }
        // Called directly because the value was set without notification; this loads the preview
        // stage and records selectedStage.
        SetStage(stageDropdown.gameObject);

        // Initializes the item directory, and then generates the menus
        ItemCreator.InitializeDirectory();
        // Both armature menus are built up front, so SwitchItemMenu only has to toggle which one
        // is active when the armature changes.
        generateMenu("Human");
        generateMenu("Dragon");
        
        characterCount = 0;
        characters = new List<CharacterControl>();
		// Parent for all preview characters. AddCharacter and updateCharacter look it up by the
		// name "Characters", so the name must stay unique in the scene.
		GameObject characterList = new GameObject("Characters");

        // Outside multiplayer, the panel template is stripped of the remove, team and size
        // controls, its CPU option and the add button before any panel is cloned from it. Every
        // cloned panel inherits that state. The mode and stage dropdowns are hidden and the battle
        // type is forced to TeamBattle.
        if (BattleControl.battleMode != BattleControl.BattleMode.Multiplayer)
        {
            Transform characterPanels = GameObject.Find("UI/Canvas/CharacterSetupMenu/Character_Panels").transform;
            Transform characterPanelButtons = characterPanels.Find("AddCharacter_Button/Character_Panel_Template/Buttons_Parent");
			toggleCanvasGroup(characterPanelButtons.Find("RemoveCharacter_Button").GetComponent<CanvasGroup>(), false);
			toggleCanvasGroup(characterPanelButtons.Find("Team_Button").GetComponent<CanvasGroup>(), false);
			toggleCanvasGroup(characterPanelButtons.Find("Size_Button").GetComponent<CanvasGroup>(), false);
			characterPanelButtons.Find("Player_Panel/CPU").gameObject.SetActive(false);
			characterPanels.Find("AddCharacter_Button/AddCharacter_Button").gameObject.SetActive(false);
            
            BattleControl.battleType = BattleControl.BattleType.TeamBattle;
            GameObject.Find("UI/Canvas/CharacterSetupMenu/Mode_Dropdown").SetActive(false);
            GameObject.Find("UI/Canvas/CharacterSetupMenu/Stage_Dropdown").SetActive(false);
			GameObject.Find("UI/Canvas/CharacterEditMenu").transform.Find("Armature_Label").gameObject.SetActive(false);
		}
		else
		{
			// Multiplayer swaps the Battle button for the Next button and hides the item chests,
			// which exist only for the progression modes.
			GameObject.Find("UI/Canvas/CharacterSetupMenu").transform.Find("Battle_Button").gameObject.SetActive(false);
			GameObject.Find("UI/Canvas/CharacterSetupMenu").transform.Find("Next_Button").gameObject.SetActive(true);
			GameObject.Find("UI/Canvas_ItemChests").SetActive(false);
		}

		// On a first visit, singleplayer gets one default character and every other mode gets two.
		// On later visits each stored loadout is rebuilt with AddCharacter(i), which reuses the
		// entry instead of appending a new one.
		if(loadouts == null)
		{
			loadouts = new List<Loadout>();

			AddCharacter();
			if(BattleControl.battleMode != BattleControl.BattleMode.Singleplayer)
            {
                AddCharacter();
            }
		}
		else
		{
            for (int i = 0; i < loadouts.Count; i++)
            {
                AddCharacter(i);
            }
		}

		// Chest titles and the key counter are refreshed only where the chest canvas is visible.
		if(BattleControl.battleMode != BattleControl.BattleMode.Multiplayer)
		{
			Transform itemChestsTransform = GameObject.Find("UI").transform.Find("Canvas_ItemChests/ItemChests");
			for(int i = 0; i < itemChestsTransform.childCount; i++)
			{
				updateItemChestText(itemChestsTransform.GetChild(i).gameObject);
			}
			updateKeyCount();
		}

		// From here on, Update may rotate the edited character.
		initialized = true;
		yield return null;
	}

	/// <summary>
	/// Invoked by the mode dropdown and once from Initialize. It casts the dropdown index to
	/// BattleType, then walks every panel except the last child (the add button, which AddCharacter
	/// keeps last). It shows each team button only for TeamBattle, and in FreeForAll it also closes
	/// any open team picker.
	/// </summary>
	public void SetMode(GameObject uiObject)
	{
		BattleControl.battleType = (BattleControl.BattleType)uiObject.GetComponent<TMP_Dropdown>().value;

		Transform characterPanels = GameObject.Find("UI").transform.Find("Canvas/CharacterSetupMenu/Character_Panels");
		for(int i = 0; i < characterPanels.childCount - 1; i++)
		{
			Transform character_Panel = characterPanels.GetChild(i);
			character_Panel.Find("Buttons_Parent/Team_Button").gameObject.SetActive(BattleControl.battleType == BattleControl.BattleType.TeamBattle);
			if(BattleControl.battleType == BattleControl.BattleType.FreeForAll)
			{
				character_Panel.Find("Buttons_Parent/Team_Panel").gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The dropdown value indexes stageList. The stage is loaded for the background preview first,
	/// then remembered in the static selectedStage.
	/// </summary>
	public void SetStage(GameObject uiObject)
	{
		TMP_Dropdown dropdown = uiObject.GetComponent<TMP_Dropdown>();
		StageControl.LoadStage(stageList[dropdown.value], 1);
		selectedStage = stageList[dropdown.value];
	}

	/// <summary>
	/// Settings are saved first because the multiplayer sliders write into
	/// SettingsControl.gameSettings. loadouts and selectedStage are static, so they remain set
	/// across the scene load.
	/// </summary>
	public void BeginBattle()
    {
        SettingsControl.SaveSettings();
        InfoUIControl.instance.LoadScene("Battle");
    }

    /// <summary>
    /// Clones the hidden panel template and moves the add button back to the end, so the new
    /// panel's sibling index equals the index the character gets in characters and loadouts. With
    /// loadoutIndex -1 a default loadout is created and appended; otherwise loadouts[loadoutIndex]
    /// is reused. The preview character is spawned, labels synced, the model rebuilt, the count
    /// advanced and the layout recomputed.
    /// </summary>
    public void AddCharacter(int loadoutIndex = -1)
    {
        GameObject characterListObject = GameObject.Find("Characters");

        Transform characterPanels = GameObject.Find("UI/Canvas/CharacterSetupMenu/Character_Panels").transform;

        GameObject character_Panel_Template = characterPanels.Find("AddCharacter_Button/Character_Panel_Template").gameObject;
        GameObject character_Panel = Instantiate(character_Panel_Template, characterPanels);
        character_Panel.name = "Character_Panel";
        character_Panel.SetActive(true);

        Transform AddCharacter_Button = characterPanels.Find("AddCharacter_Button");
        AddCharacter_Button.SetAsLastSibling();

        // If no loadout index is given, generate the default loadout.
        Loadout curLoadout = null;
        if (loadoutIndex == -1)
        {
			curLoadout = new Loadout();
			curLoadout.armatureName = "Human";
			if (BattleControl.battleMode == BattleControl.BattleMode.Multiplayer)
			{
				// Multiplayer defaults: the first character gets playerNum 1 and every later one
				// 0. Only the second character gets teamNum 1. For example, the third added
				// character ends with playerNum 0 and teamNum 0.
				curLoadout.playerNum = characterCount == 0 ? 1 : 0;
				curLoadout.teamNum = characterCount == 1 ? 1 : 0;
			} else
			{
				// In the other modes players are numbered by position, so the first character is
				// player 1 and the second player 2, all on team 0.
				curLoadout.playerNum = characterCount + 1;
				curLoadout.teamNum = 0;
			}
            curLoadout.sizeMult = 1;
			curLoadout.SetHeadArmor("No Armor");
			curLoadout.SetUpperBodyArmor("No Armor");
			curLoadout.SetLowerBodyArmor("No Armor");
            loadouts.Add(curLoadout);
        }
        else
        {
            curLoadout = loadouts[loadoutIndex];
        }

        // Spawns the prefab at Resources/Armatures/<armatureName> in setup mode, parents it under
        // Characters and turns it to yaw 150, the same facing that StopEditingCharacter,
        // SetArmature and the thumbnail restore.
        GameObject newArmature = (GameObject)Instantiate(Resources.Load("Armatures/" + curLoadout.armatureName));
		newArmature.name = curLoadout.armatureName;
		CharacterControl newCharacter = newArmature.AddComponent<CharacterControl>();
		newCharacter.loadout = curLoadout;
		newCharacter.setupMode = true;
        newArmature.transform.parent = characterListObject.transform;
		newArmature.transform.eulerAngles = new Vector3(0f, 150f, 0f);
		characters.Add(newCharacter);
        // Runs after characters.Add because the panel labels read characters[i].loadout for the
        // new index.
        UpdateCharacterPanel(characters.Count - 1);

		// Replaces the object spawned above: updateCharacter destroys it and instantiates and
		// initialises a fresh one at the same position and rotation, with the loadout applied.
		updateCharacter(characterCount);

		// The clone copies the template's current state, so in FreeForAll its team button is
		// hidden here, as SetMode does for existing panels.
		if (BattleControl.battleType == BattleControl.BattleType.FreeForAll)
        {
			character_Panel.transform.Find("Buttons_Parent/Team_Button").gameObject.SetActive(false);
		}

		// New multiplayer characters start with random unlocked items, while characters rebuilt
		// from stored loadouts keep theirs.
		if (BattleControl.battleMode == BattleControl.BattleMode.Multiplayer)
        {
            if(loadoutIndex == -1)
            {
				randomizeCharacterLoadout(characterCount);
			}
        } else
        {
            // In the other modes, whether or not loadoutIndex was given, the loadout is replaced
            // by a copy of the saved progress loadout. Index 0 takes singleplayerLoadout and any
            // later index takes coopPartnerLoadout. The copy keeps the playerNum assigned above,
            // and the model is rebuilt again with it.
            Loadout savedLoadout = new Loadout(characterCount == 0 ? GameProgressControl.gameProgress.singleplayerLoadout : GameProgressControl.gameProgress.coopPartnerLoadout);
            savedLoadout.playerNum = curLoadout.playerNum;
            loadouts[characterCount] = savedLoadout;
            newCharacter.loadout = loadouts[characterCount];
            updateCharacter(characterCount);
        }

        // Incremented only here, because every step above uses characterCount as the new
        // character's index.
        characterCount++;
        // Eight is the size of the 2x4 grid in setCharacterPositions. Hiding the add button at
        // eight frees that last cell for a character.
        if (characters.Count < 8)
        {
            AddCharacter_Button.gameObject.SetActive(true);
        }
        else
        {
            AddCharacter_Button.gameObject.SetActive(false);
        }

		// Runs after the add button's visibility is set, because the layout counts the active
		// children of Character_Panels, including the add button.
		setCharacterPositions();
		// The Battle button is greyed out and unclickable whenever no character remains.
		toggleCanvasGroup(GameObject.Find("UI/Canvas/CharacterSetupMenu/Battle_Button").GetComponent<CanvasGroup>(), characterCount > 0);
	}

    public void RemoveCharacter(GameObject uiObject)
    {
        // The remove button sits at panel/Buttons_Parent/button, so its grandparent is the panel
        // and the panel's sibling index is the character's index.
        GameObject character_Panel = uiObject.transform.parent.parent.gameObject;
        int characterIndex = character_Panel.transform.GetSiblingIndex();
        Transform AddCharacter_Button = character_Panel.transform.parent.Find("AddCharacter_Button");
        
        characterCount--;
        // The panel and model are deactivated before setCharacterPositions, and the lists are
        // trimmed only afterwards. The layout then skips this panel while child indices still
        // match characters[i]. Destroy takes effect only at the end of the frame, so deactivating
        // is what removes the panel from the layout now.
        character_Panel.SetActive(false);
        characters[characterIndex].gameObject.SetActive(false);
        if (characterCount < 8)
        {
            AddCharacter_Button.gameObject.SetActive(true);
        }
        else
        {
            AddCharacter_Button.gameObject.SetActive(false);
        }
        setCharacterPositions();

        Destroy(characters[characterIndex].gameObject);
        characters.RemoveAt(characterIndex);

        // Removing the same index from loadouts keeps it aligned with characters and with the
        // panel order once the panel is destroyed.
        loadouts.RemoveAt(characterIndex);

        Destroy(character_Panel);

		toggleCanvasGroup(GameObject.Find("UI/Canvas/CharacterSetupMenu/Battle_Button").GetComponent<CanvasGroup>(), characterCount > 0);
	}

    /// <summary>
    /// Opens the edit menu for the character whose panel owns uiObject. It closes that panel's
    /// pickers, hides the other characters, zooms the camera to size 5 (StopEditingCharacter
    /// restores 7), moves the character to the edit spot and fills the item menu, equipped list and
    /// colour sliders. editingCharacterIndex is set before the helpers that read it.
    /// </summary>
    public void EditCharacter(GameObject uiObject)
    {
		// Only the Human menu is rebuilt because chests unlock only Human items.
		if (newItemUnlocked)
        {
			newItemUnlocked = false;
            generateMenu("Human");
		}

		Transform characterSetupMenu = GameObject.Find("UI").transform.Find("Canvas/CharacterSetupMenu");
        Transform characterEditMenu = GameObject.Find("UI").transform.Find("Canvas/CharacterEditMenu");

        // The edit button sits in Buttons_Parent, so its grandparent is the panel and the panel's
        // sibling index gives the character.
        int characterIndex = uiObject.transform.parent.parent.gameObject.transform.GetSiblingIndex();

        uiObject.transform.parent.Find("Player_Panel").gameObject.SetActive(false);
        uiObject.transform.parent.Find("Team_Panel").gameObject.SetActive(false);
        uiObject.transform.parent.Find("Size_Panel").gameObject.SetActive(false);

        editingCharacterIndex = characterIndex;

        characterSetupMenu.gameObject.SetActive(false);
        characterEditMenu.gameObject.SetActive(true);
        for (int i = 0; i < characters.Count; i++)
        {
            if(i != editingCharacterIndex)
            {
                characters[i].gameObject.SetActive(false);
            }
        }
        GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize = 5;

        setCharacterEditPos();

        SwitchItemMenu(characters[editingCharacterIndex].loadout.armatureName);
        generateCurrentLoadout();
        SetSlidersFromSkinColor();

        // Outside multiplayer the chest canvas is hidden while editing; in multiplayer Initialize
        // already hid it.
        if(BattleControl.battleMode != BattleControl.BattleMode.Multiplayer)
        {
            GameObject.Find("UI/Canvas_ItemChests").SetActive(false);
        }
    }

    /// <summary>
    /// Closes the edit menu and restores the setup view. The item-tab path is resolved while
    /// editingCharacterIndex is still valid, because it reads the loadout's armature. The first tab
    /// is reselected so the next edit opens on it.
    /// </summary>
    public void StopEditingCharacter()
    {
        Transform characterSetupMenu = GameObject.Find("UI").transform.Find("Canvas/CharacterSetupMenu");
        Transform characterEditMenu = GameObject.Find("UI").transform.Find("Canvas/CharacterEditMenu");
        Transform itemMenu = GameObject.Find("UI").transform.Find("Canvas/CharacterEditMenu/Item_Menus/" + loadouts[editingCharacterIndex].armatureName + "/Item_Tabs");

        SwitchItemTab(itemMenu.GetChild(0).gameObject);

        // Undoes any rotation applied while editing, returning the model to the default yaw of
        // 150.
        characters[editingCharacterIndex].transform.eulerAngles = new Vector3(0f, 150f, 0f);
        editingCharacterIndex = -1;
        characterSetupMenu.gameObject.SetActive(true);
        characterEditMenu.gameObject.SetActive(false);

        // All characters are shown again and each panel's player, team and size labels are
        // resynced from the loadouts.
        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].gameObject.SetActive(true);
            UpdateCharacterPanel(i);
        }

        GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize = 7;

        setCharacterPositions();

		// Outside multiplayer, the edited loadouts are copied into saved progress. Character 0
		// goes to singleplayerLoadout in every such mode, and in Coop character 1 also goes to
		// coopPartnerLoadout. Progress is saved, and AddCharacter reads these back on the next
		// visit.
		if (BattleControl.battleMode != BattleControl.BattleMode.Multiplayer)
        {
            if(BattleControl.battleMode == BattleControl.BattleMode.Singleplayer)
            {
                GameProgressControl.gameProgress.singleplayerLoadout = new Loadout(characters[0].loadout);
            } else if(BattleControl.battleMode == BattleControl.BattleMode.Coop)
            {
				GameProgressControl.gameProgress.singleplayerLoadout = new Loadout(characters[0].loadout);
				GameProgressControl.gameProgress.coopPartnerLoadout = new Loadout(characters[1].loadout);
            }
			GameProgressControl.SaveProgress();

			GameObject.Find("UI").transform.Find("Canvas_ItemChests").gameObject.SetActive(true);
		}
	}

    /// <summary>
    /// The clicked object's name is the armature name. The matching item menu is shown, the
    /// loadout's armature is changed and the model is rebuilt with armatureChanged set, which
    /// strips equipment that belongs to the previous armature.
    /// </summary>
    public void SetArmature(GameObject uiObject)
    {
		string armatureName = uiObject.name;
		SwitchItemMenu(armatureName);

		loadouts[editingCharacterIndex].armatureName = armatureName;
		characters[editingCharacterIndex].transform.eulerAngles = new Vector3(0f, 150f, 0f);

		updateCharacter(editingCharacterIndex, true);
	}

	/// <summary>
	/// Flips this panel's player picker and closes the team and size pickers, so at most one picker
	/// per panel is open.
	/// </summary>
	public void TogglePlayerPanel(GameObject uiObject)
	{
		// Callers pass either the button or the picker itself; both sit directly in
		// Buttons_Parent, so the lookups through parent work either way.
		GameObject playerMenu = uiObject.transform.parent.Find("Player_Panel").gameObject;
		playerMenu.SetActive(!playerMenu.activeSelf);
		uiObject.transform.parent.Find("Team_Panel").gameObject.SetActive(false);
		uiObject.transform.parent.Find("Size_Panel").gameObject.SetActive(false);
	}

	public void ToggleTeamPanel(GameObject uiObject)
    {
		// Same pattern as TogglePlayerPanel, for the team picker.
		GameObject teamMenu = uiObject.transform.parent.Find("Team_Panel").gameObject;
		teamMenu.SetActive(!teamMenu.activeSelf);
		uiObject.transform.parent.Find("Player_Panel").gameObject.SetActive(false);
		uiObject.transform.parent.Find("Size_Panel").gameObject.SetActive(false);
	}

    public void ToggleSizePanel(GameObject uiObject)
    {
        // Same pattern, for the size picker.
        GameObject sizeMenu = uiObject.transform.parent.Find("Size_Panel").gameObject;
        sizeMenu.SetActive(!sizeMenu.activeSelf);
        uiObject.transform.parent.Find("Player_Panel").gameObject.SetActive(false);
        uiObject.transform.parent.Find("Team_Panel").gameObject.SetActive(false);
    }

	public void SetPlayer(GameObject uiObject)
    {
        // Option buttons sit at panel/Buttons_Parent/Player_Panel/option, so three parents up is
        // the panel and its sibling index is the character.
        GameObject parentObject = uiObject.transform.parent.parent.parent.gameObject;
		int characterIndex = parentObject.transform.GetSiblingIndex();
		// The option's position in the picker is the player number; the third option, for example,
		// sets playerNum 2, and its label comes from the PlayerNames enum name for that value.
		int playerNum = uiObject.transform.GetSiblingIndex();
		loadouts[characterIndex].playerNum = playerNum;

		string labelKeySuffix = ((BattleControl.PlayerNames)playerNum).ToString();
		parentObject.transform.Find("Buttons_Parent/Player_Button").GetComponent<UIObjectData>().SetTooltipKey("<BattleSetup_PlayerValue_Tooltip>", new string[] { "<BattleSetup_PlayerValue_" + labelKeySuffix + ">" });
		parentObject.transform.Find("Buttons_Parent/Player_Button/Text").GetComponent<UIObjectData>().SetLabelKey("<BattleSetup_PlayerValue_" + labelKeySuffix + "_Short>");

		// Passing the picker itself makes TogglePlayerPanel flip it closed after a choice.
		TogglePlayerPanel(uiObject.transform.parent.gameObject);
	}

	public void SetTeam(GameObject uiObject)
    {
		GameObject parentObject = uiObject.transform.parent.parent.parent.gameObject;
		int characterIndex = parentObject.transform.GetSiblingIndex();
		// The option's position in the picker is the team number, named through the TeamNames enum
		// for the localisation keys.
		int teamNum = uiObject.transform.GetSiblingIndex();
		loadouts[characterIndex].teamNum = teamNum;

		string labelKeySuffix = ((BattleControl.TeamNames)teamNum).ToString();
		parentObject.transform.Find("Buttons_Parent/Team_Button").GetComponent<UIObjectData>().SetTooltipKey("<BattleSetup_TeamValue_Tooltip>", new string[] { "<BattleSetup_TeamValue_" + labelKeySuffix + ">" });
		parentObject.transform.Find("Buttons_Parent/Team_Button/Text").GetComponent<UIObjectData>().SetLabelKey("<BattleSetup_TeamValue_" + labelKeySuffix + "_Short>");
        // The button text takes the chosen option's text colour, so the panel shows the team
        // colour.
        parentObject.transform.Find("Buttons_Parent/Team_Button/Text").GetComponent<TextMeshProUGUI>().color = uiObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().color;

		ToggleTeamPanel(uiObject.transform.parent.gameObject);
	}

    public void SetSize(GameObject uiObject)
    {
        GameObject parentObject = uiObject.transform.parent.parent.parent.gameObject;
        int characterIndex = parentObject.transform.GetSiblingIndex();
        // The size comes from the option object's name; an option named "2", for example, gives
        // sizeMult 2 and the label key suffix "2x".
        int sizeMult = Convert.ToInt32(uiObject.name);
        loadouts[characterIndex].sizeMult = sizeMult;

        string labelKeySuffix = $"{sizeMult}x";
        parentObject.transform.Find("Buttons_Parent/Size_Button").GetComponent<UIObjectData>().SetTooltipKey("<BattleSetup_SizeValue_Tooltip>", new string[] { "<BattleSetup_SizeValue_" + labelKeySuffix + ">" });
        parentObject.transform.Find("Buttons_Parent/Size_Button/Text").GetComponent<UIObjectData>().SetLabelKey("<BattleSetup_SizeValue_" + labelKeySuffix + ">");

        ToggleSizePanel(uiObject.transform.parent.gameObject);
    }

    /// <summary>
    /// Rebuilds the player, team and size button labels of the panel at characterIndex from the
    /// stored loadout. AddCharacter calls it for a new panel and StopEditingCharacter for every
    /// panel. The team option is found by index teamNum and the size option by name, which is how
    /// SetTeam and SetSize encode them.
    /// </summary>
    public void UpdateCharacterPanel(int characterIndex)
    {
		Transform C_PanelButtons = GameObject.Find("UI/Canvas/CharacterSetupMenu/Character_Panels").transform.GetChild(characterIndex).Find("Buttons_Parent");

        // Update Player button
        Transform button = C_PanelButtons.Find("Player_Button");
        Transform buttonValue = C_PanelButtons.Find("Player_Panel").GetChild(characters[characterIndex].loadout.playerNum);
        button.GetComponent<UIObjectData>().SetTooltipKey("<BattleSetup_PlayerValue_Tooltip>");

        string labelKeySuffix = ((BattleControl.PlayerNames)loadouts[characterIndex].playerNum).ToString();
        button.GetComponent<UIObjectData>().SetTooltipKey("<BattleSetup_PlayerValue_Tooltip>", new string[] { "<BattleSetup_PlayerValue_" + labelKeySuffix + ">" });
        button.transform.Find("Text").GetComponent<UIObjectData>().SetLabelKey("<BattleSetup_PlayerValue_" + labelKeySuffix + "_Short>");

        // Update Team button
        button = C_PanelButtons.Find("Team_Button");
        // The option at index teamNum supplies the colour copied onto the team button text below.
        buttonValue = C_PanelButtons.Find("Team_Panel").GetChild(characters[characterIndex].loadout.teamNum);
        labelKeySuffix = ((BattleControl.TeamNames)loadouts[characterIndex].teamNum).ToString();
        button.GetComponent<UIObjectData>().SetTooltipKey("<BattleSetup_TeamValue_Tooltip>", new string[] { "<BattleSetup_TeamValue_" + labelKeySuffix + ">" });
        button.transform.Find("Text").GetComponent<UIObjectData>().SetLabelKey("<BattleSetup_TeamValue_" + labelKeySuffix + "_Short>");
        button.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = buttonValue.transform.Find("Text").GetComponent<TextMeshProUGUI>().color;

        // Update Size button
        button = C_PanelButtons.Find("Size_Button");
        // Size options are found by name, so sizeMult 3, for example, looks up the child named
        // "3".
        buttonValue = C_PanelButtons.Find("Size_Panel").Find(characters[characterIndex].loadout.sizeMult.ToString());
        labelKeySuffix = $"{loadouts[characterIndex].sizeMult}x";
        button.GetComponent<UIObjectData>().SetTooltipKey("<BattleSetup_SizeValue_Tooltip>", new string[] { "<BattleSetup_SizeValue_" + labelKeySuffix + ">" });
        button.transform.Find("Text").GetComponent<UIObjectData>().SetLabelKey("<BattleSetup_SizeValue_" + labelKeySuffix + ">");
    }

    public void RandomizeCurrentCharacterLoadout()
    {
		// Randomises the character open in the edit menu, so it is only valid while
		// editingCharacterIndex is not -1.
		randomizeCharacterLoadout(editingCharacterIndex);
	}

    /// <summary>
    /// Static randomiser for a loadout supplied by the caller; it touches no scene objects. It
    /// draws only from official items, regardless of unlock state, and each allow flag decides
    /// whether the drawn item is written. Half the time, when two-handed weapons are allowed, a
    /// two-handed weapon goes in the right hand; otherwise each allowed hand gets an independent
    /// one-handed draw, so both hands may hold the same weapon.
    /// </summary>
    public static void RandomizeSingleplayerEnemyLoadout(Loadout curLoadout, bool allowHeadArmor, bool allowUpperBodyArmor, bool allowLowerBodyArmor, bool allowWeaponR, bool allowWeaponL, bool allowWeaponTwoHanded)
    {
		// Randomize loadout: skin color
		Color c = UnityEngine.Random.ColorHSV(0f, 1f,
		0f, 1f,
		0.5f, 1f,
		1f, 1f);

		// ColorHSV draws hue and saturation from the full range, value from 0.5 to 1 and alpha
		// fixed at 1. Skin is therefore never darker than half brightness. The Color is then
		// narrowed to Color32 bytes.
		Color32 skinColor = c;
		curLoadout.skinColor = skinColor;

		// Randomize loadout: equipment
		string newItem = "";
        Armor[] armorList = ItemDatabase.instance.armorDictionary[curLoadout.armatureName].Values.ToArray();
        Weapon[] weaponList = ItemDatabase.instance.weaponDictionary[curLoadout.armatureName].Values.ToArray();

		// Randomize loadout: Head Armor, Upper Body Armor, Lower Body Armor
		for (int slot = 0; slot < 3; slot++)
        {
            // An armor qualifies for a slot when it is not the "No Armor" entry, has a thumbnail
            // for that slot (0 head, 1 upper body, 2 lower body) and is official. A draw is made
            // for each of the three slots even when that slot is not allowed; the result is simply
            // not written.
            List<Armor> possibleArmors = new List<Armor>();
            for (int i = 0; i < armorList.Length; i++)
            {
                Armor armor = armorList[i];
                if (armor.itemName != "No Armor" && armor.thumbnails[slot] != null && armor.isOfficialItem)
                {
                    possibleArmors.Add(armor);
                }
            }

            newItem = possibleArmors[UnityEngine.Random.Range(0, possibleArmors.Count)].uniqueName;
            if(slot == 0 && allowHeadArmor)
            {
                curLoadout.SetHeadArmor(newItem);
            }
            else if (slot == 1 && allowUpperBodyArmor)
            {
                curLoadout.SetUpperBodyArmor(newItem);
            }
            else if (slot == 2 && allowLowerBodyArmor)
            {
                curLoadout.SetLowerBodyArmor(newItem);
            }
        }

        // Randomize ranged Weapon and melee Weapon[s]; chance to equip a one-handed or two-handed melee weapon
        if (UnityEngine.Random.value < 0.5f && allowWeaponTwoHanded)
        {
            // Two-handed branch: only the right-hand slot is set.
            List<Weapon> possibleWeapons = new List<Weapon>();
            for (int i = 0; i < weaponList.Length; i++)
            {
                Weapon weapon = weaponList[i];
                if (weapon.stats.isTwoHanded && weapon.isOfficialItem)
                {
                    possibleWeapons.Add(weapon);
                }
            }
            newItem = possibleWeapons[UnityEngine.Random.Range(0, possibleWeapons.Count)].uniqueName;

            // Equip the weapon in the right hand
            curLoadout.SetWeaponR(newItem);
        }
        else
        {
            // One-handed branch: right and left draws are independent picks from the same list.
            List<Weapon> possibleWeapons = new List<Weapon>();
            for (int i = 0; i < weaponList.Length; i++)
            {
                Weapon weapon = weaponList[i];
                if (!weapon.stats.isTwoHanded && weapon.isOfficialItem)
                {
                    possibleWeapons.Add(weapon);
                }
            }

            if (allowWeaponR)
            {
                newItem = possibleWeapons[UnityEngine.Random.Range(0, possibleWeapons.Count)].uniqueName;

                // Equip the weapon in the right hand
                curLoadout.SetWeaponR(newItem);
            }
            if(allowWeaponL)
            {
                newItem = possibleWeapons[UnityEngine.Random.Range(0, possibleWeapons.Count)].uniqueName;

                // Equip the weapon in the left hand
                curLoadout.SetWeaponL(newItem);
            }
        }
    }

    /// <summary>
    /// Randomises loadouts[characterIndex] and rebuilds its model. Unlike the static variant, it
    /// draws only items unlocked for the slot in question (weapons use isUnlocked[0]). A slot with
    /// no eligible item keeps its current value. The colour is applied to the live model at once,
    /// and the sliders follow when a character is being edited.
    /// </summary>
    private void randomizeCharacterLoadout(int characterIndex, bool includeLockedItems = false)
    {
		Loadout curLoadout = loadouts[characterIndex];

		// Randomize loadout: skin color
		Color c = UnityEngine.Random.ColorHSV(0f, 1f,
		0f, 1f,
		0.5f, 1f,
		1f, 1f);

		// Same HSV limits as the enemy randomiser: any hue and saturation, value at least 0.5,
		// opaque.
		Color32 skinColor = c;
		curLoadout.skinColor = skinColor;
		characters[characterIndex].SetSkinColor(skinColor);
		if (editingCharacterIndex > -1)
        {
			SetSlidersFromSkinColor();
		}

		// Randomize loadout: equipment
		string newItem = "";
		Armor[] armorList = ItemDatabase.instance.armorDictionary[curLoadout.armatureName].Values.ToArray();
		Weapon[] weaponList = ItemDatabase.instance.weaponDictionary[curLoadout.armatureName].Values.ToArray();

		// Randomize loadout: Head Armor, Upper Body Armor, Lower Body Armor
		for (int slot = 0; slot < 3; slot++)
		{
			// Eligibility per slot: not "No Armor", has a thumbnail for the slot and is unlocked
			// in that slot's index.
			List<Armor> possibleArmors = new List<Armor>();
			for (int i = 0; i < armorList.Length; i++)
			{
				Armor armor = armorList[i];
				if (armor.itemName != "No Armor" && armor.thumbnails[slot] != null && armor.isUnlocked[slot])
				{
					possibleArmors.Add(armor);
				}
			}

			// When nothing is unlocked for a slot, the draw is skipped so the slot keeps its
			// previous armor.
			if (possibleArmors.Count > 0)
			{
                newItem = possibleArmors[UnityEngine.Random.Range(0, possibleArmors.Count)].uniqueName;
				if (slot == 0)
				{
					curLoadout.SetHeadArmor(newItem);
				}
				else if (slot == 1)
				{
					curLoadout.SetUpperBodyArmor(newItem);
				}
				else if (slot == 2)
				{
					curLoadout.SetLowerBodyArmor(newItem);
				}
			}
		}

		// Randomize ranged Weapon and melee Weapon[s]; chance to equip a one-handed or two-handed melee weapon
		if (UnityEngine.Random.value < 0.5f)
		{
			// Coin flip: about half the time a two-handed weapon goes in the right hand; other
			// slots are left as they are.
			List<Weapon> possibleWeapons = new List<Weapon>();
			for (int i = 0; i < weaponList.Length; i++)
			{
				Weapon weapon = weaponList[i];
				if (weapon.stats.isTwoHanded && weapon.isUnlocked[0])
				{
					possibleWeapons.Add(weapon);
				}
			}
			if(possibleWeapons.Count > 0)
			{
                newItem = possibleWeapons[UnityEngine.Random.Range(0, possibleWeapons.Count)].uniqueName;
                curLoadout.SetWeaponR(newItem);
			}
		}
		else
		{
			// Otherwise both hands get independent picks from the unlocked one-handed weapons, so
			// duplicates are possible.
			List<Weapon> possibleWeapons = new List<Weapon>();
			for (int i = 0; i < weaponList.Length; i++)
			{
				Weapon weapon = weaponList[i];
				if (!weapon.stats.isTwoHanded && weapon.isUnlocked[0])
				{
					possibleWeapons.Add(weapon);
				}
			}

			if (possibleWeapons.Count > 0)
			{
                newItem = possibleWeapons[UnityEngine.Random.Range(0, possibleWeapons.Count)].uniqueName;
                
                // Equip the weapon in the right hand
                curLoadout.SetWeaponR(newItem);
                
                // Equip the weapon in the left hand
                newItem = possibleWeapons[UnityEngine.Random.Range(0, possibleWeapons.Count)].uniqueName;
				curLoadout.SetWeaponL(newItem);
			}
		}

		// Rebuilds the preview so the new equipment and colour show. The false means the armature
		// did not change, so the equipment just chosen is kept.
		updateCharacter(characterIndex, false);
	}

	public void RotateCharacter(int rotateDir)
	{
		// Stored rather than applied once; Update keeps rotating every frame until this is set
		// back to 0.
		rotateCharacterDir = rotateDir;
	}

    /// <summary>
    /// The slider object's first three children are read as red, green and blue. Each value is
    /// rounded and cast to a byte, so 200.6 becomes 201, and alpha is fixed at 255. The colour is
    /// stored in the loadout and applied to the live model without a rebuild.
    /// </summary>
    public void SetSkinColorFromSliders(GameObject uiObject)
    {
        byte[] colorArray = new byte[3];
        for (int i = 0; i < colorArray.Length; i++)
        {
            colorArray[i] = (byte)Mathf.RoundToInt(uiObject.transform.GetChild(i).GetComponent<Slider>().value);
        }
        Color32 skinColor = new Color32(colorArray[0], colorArray[1], colorArray[2], 255);
        loadouts[editingCharacterIndex].skinColor = skinColor;
        characters[editingCharacterIndex].SetSkinColor(skinColor);
    }

    /// <summary>
    /// Pushes the edited loadout's colour into the three sliders. SetValueWithoutNotify keeps this
    /// from triggering the slider handlers, so handle texts are refreshed by hand through
    /// SliderControl.
    /// </summary>
    public void SetSlidersFromSkinColor()
    {
        Transform skinColorMenu = GameObject.Find("UI/Canvas/CharacterEditMenu/SkinColor_Menu").transform;
        Color32 skinColor32 = loadouts[editingCharacterIndex].skinColor;
        for (int i = 0; i < 3; i++)
        {
            Slider slider = skinColorMenu.GetChild(i).GetComponent<Slider>();
            slider.SetValueWithoutNotify(i == 0 ? skinColor32.r : (i == 1 ? skinColor32.g : skinColor32.b));
			slider.GetComponent<SliderControl>().SetSliderHandleText();
		}       
    }

    /// <summary>
    /// Activates only the item menu child named after the armature and deactivates the rest, then
    /// selects that menu's first tab so a category grid is visible.
    /// </summary>
    public void SwitchItemMenu(string armatureName)
    {
        foreach(Transform itemMenu in GameObject.Find("UI/Canvas/CharacterEditMenu/Item_Menus").transform)
        {
            if(itemMenu.name == armatureName)
            {
				itemMenu.gameObject.SetActive(true);
			} else
            {
				itemMenu.gameObject.SetActive(false);
			}
        }

		Transform itemTabs = GameObject.Find("UI/Canvas/CharacterEditMenu/Item_Menus/" + armatureName + "/Item_Tabs").transform;
		SwitchItemTab(itemTabs.GetChild(0).gameObject);
	}

    /// <summary>
    /// uiObject is a tab whose name matches one category grid under Item_Menu/Viewport. The loadout
    /// list is hidden and the item list shown. The selected tab is widened to 170 against 150 for
    /// the others. Every grid is hidden and scrolled back to y 0, then only the matching grid is
    /// shown and made the ScrollRect content so scrolling moves it.
    /// </summary>
    public void SwitchItemTab(GameObject uiObject)
    {
        Transform itemTabs = uiObject.transform.parent;
		Transform itemMenu = itemTabs.parent.Find("Item_Menu");
        Transform itemGrid = itemMenu.Find("Viewport");

		itemMenu.parent.Find("Loadout_Menu").gameObject.SetActive(false);
		itemMenu.gameObject.SetActive(true);

		for (int i = 0; i < itemTabs.childCount; i++)
        {
            if(itemTabs.GetChild(i).gameObject == uiObject)
            {
                itemTabs.GetChild(i).GetComponent<RectTransform>().sizeDelta = new Vector2(170, 50);
            } else
            {
				itemTabs.GetChild(i).GetComponent<RectTransform>().sizeDelta = new Vector2(150, 50);
			}
            
        }

        for (int i = 0; i < itemGrid.childCount; i++)
        {
            Component categories = itemGrid.GetChild(i);
            categories.gameObject.SetActive(false);
            // Resetting local y to 0 returns each grid to its top, so a tab opens scrolled up.
            Vector3 categoryPos = categories.GetComponent<RectTransform>().localPosition;
            categoryPos.y = 0f;
            categories.GetComponent<RectTransform>().localPosition = categoryPos;
        }

        itemGrid.Find(uiObject.name).gameObject.SetActive(true);
		itemMenu.GetComponent<ScrollRect>().content = itemGrid.Find(uiObject.name).GetComponent<RectTransform>();
    }

    /// <summary>
    /// The clicked card's ItemInfo carries the item's unique name. Cards sit inside a category grid
    /// under Viewport, so parent.parent is Viewport. Because SwitchItemTab leaves only the chosen
    /// grid active, the first active child's name ("Head" through "WeaponL") picks the setter. The
    /// model is then rebuilt.
    /// </summary>
    public void SetItem(GameObject uiObject)
    {
        string selectedItem = uiObject.GetComponent<ItemInfo>().uniqueName;

        Transform itemMenu = uiObject.transform.parent.parent;
        string itemSlot = "";
        for (int i = 0; i < itemMenu.childCount; i++)
        {
            if (itemMenu.GetChild(i).gameObject.activeInHierarchy)
            {
                itemSlot = itemMenu.GetChild(i).name;
                break;
            }
        }

        switch (itemSlot)
        {
            case "Head":
				loadouts[editingCharacterIndex].SetHeadArmor(selectedItem);
				break;
            case "UpperBody":
                loadouts[editingCharacterIndex].SetUpperBodyArmor(selectedItem);
                break;
            case "LowerBody":
                loadouts[editingCharacterIndex].SetLowerBodyArmor(selectedItem);
                break;
            case "WeaponR":
                loadouts[editingCharacterIndex].SetWeaponR(selectedItem);
                break;
            case "WeaponL":
                loadouts[editingCharacterIndex].SetWeaponL(selectedItem);
                break;
            default:
                Debug.LogError("Loadout slot not found: " + itemSlot);
                break;
        }

		updateCharacter(editingCharacterIndex);
	}

	/// <summary>
	/// The remove button is named after its slot. Armor slots fall back to the "No Armor" item
	/// while weapon slots become null; generateCurrentLoadout keeps showing a card for an empty
	/// armor slot but skips a null weapon.
	/// </summary>
	public void RemoveItem(GameObject uiObject)
	{
		string itemSlot = uiObject.name;

		Loadout loadout = loadouts[editingCharacterIndex];
		string armatureName = loadout.armatureName;

		switch (itemSlot)
		{
            case "Head":
                loadout.SetHeadArmor("No Armor");
                break;
            case "UpperBody":
				loadout.SetUpperBodyArmor("No Armor");
				break;
			case "LowerBody":
				loadout.SetLowerBodyArmor("No Armor");
				break;
			case "WeaponR":
				loadout.SetWeaponR(null);
				break;
			case "WeaponL":
				loadout.SetWeaponL(null);
				break;
			default:
				Debug.LogError("Loadout slot not found!");
				break;
		}

		updateCharacter(editingCharacterIndex);
	}

    public void ToggleSaveLoadoutPopup()
    {
        GameObject popUp = GameObject.Find("UI/Canvas/CharacterEditMenu/SaveLoadout_Popup");
        // Flips the save-loadout popup between shown and hidden.
        popUp.SetActive(!popUp.activeSelf);
    }

    public void ValidateLoadoutName(GameObject uiObject)
    {
        TMP_InputField input = uiObject.GetComponent<TMP_InputField>();
        CanvasGroup saveButtonCanvasGroup = uiObject.transform.parent.Find("Save_Button").GetComponent<CanvasGroup>();
        bool isFileNameValid = ItemCreator.IsFileNameValid(input.text);

        // The Save button is enabled only while ItemCreator.IsFileNameValid accepts the typed
        // name.
        toggleCanvasGroup(saveButtonCanvasGroup, isFileNameValid);
	}

    /// <summary>
    /// Builds a fresh Loadout holding only the armature, the five equipment slots and the skin
    /// colour; player, team and size are not saved. It adds a PNG thumbnail and the display name of
    /// each item, so generateLoadoutMenu can still name items that are later missing from the
    /// database. The result is written to disk and mirrored into the in-memory loadout dictionary.
    /// </summary>
    public void SaveLoadout(GameObject uiObject)
    {
        Loadout saveLoadout = new Loadout();
        Loadout originalLoadout = loadouts[editingCharacterIndex];

        saveLoadout.armatureName = originalLoadout.armatureName;
        saveLoadout.SetHeadArmor(originalLoadout.GetHeadArmor());
        saveLoadout.SetUpperBodyArmor(originalLoadout.GetUpperBodyArmor());
        saveLoadout.SetLowerBodyArmor(originalLoadout.GetLowerBodyArmor());
        saveLoadout.SetWeaponR(originalLoadout.GetWeaponR());
        saveLoadout.SetWeaponL(originalLoadout.GetWeaponL());
        saveLoadout.skinColor = originalLoadout.skinColor;
        // Rendered while the character is being edited, since generateThumbnail reads
        // characters[editingCharacterIndex].
        saveLoadout.thumbnail = generateThumbnail();

		// Each display name is looked up in the database under the armature; an empty slot stores
		// null.
		saveLoadout.headArmorName = saveLoadout.headArmor != null ? ItemDatabase.instance.armorDictionary[saveLoadout.armatureName][saveLoadout.headArmor].itemName : null;
		saveLoadout.upperBodyArmorName = saveLoadout.upperBodyArmor != null ? ItemDatabase.instance.armorDictionary[saveLoadout.armatureName][saveLoadout.upperBodyArmor].itemName : null;
		saveLoadout.lowerBodyArmorName = saveLoadout.lowerBodyArmor != null ? ItemDatabase.instance.armorDictionary[saveLoadout.armatureName][saveLoadout.lowerBodyArmor].itemName : null;
        saveLoadout.weaponRName = saveLoadout.weaponR != null ? ItemDatabase.instance.weaponDictionary[saveLoadout.armatureName][saveLoadout.weaponR].itemName : null;
        saveLoadout.weaponLName = saveLoadout.weaponL != null ? ItemDatabase.instance.weaponDictionary[saveLoadout.armatureName][saveLoadout.weaponL].itemName : null;

		// Save the file
		string modDirectory = Application.dataPath + "/../Loadouts/";
        // Files go under a Loadouts folder next to the application's data folder ("/../" climbs
        // out of dataPath), in a subfolder named after the armature, as <name>.fh2l.
        string armatureName = saveLoadout.armatureName;
        string loadoutName = uiObject.GetComponent<TMP_InputField>().text;

        try
        {
            // An empty name is rejected with an error log and nothing is written; other exceptions
            // raised in the block are printed and not rethrown.
            if (loadoutName != "")
            {
                string currentItemPath = null;

                // Create the file
                currentItemPath = modDirectory + armatureName + "/" + loadoutName + ".fh2l";

                // Serialize the loadout
                JsonSerializerSettings settings = new JsonSerializerSettings();
                // Ignore makes Json.NET skip any property that would loop back into an object
                // already being serialized, instead of throwing.
                settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                string json = JsonConvert.SerializeObject(saveLoadout, settings);
                // The JSON passes through ItemCreator.ed before it is written.
                json = ItemCreator.ed(json);

                // An existing file with the same name is deleted first, so saving under an
                // existing name overwrites it.
                if (File.Exists(currentItemPath))
                {
                    File.Delete(currentItemPath);
                }
                File.WriteAllText(currentItemPath, json);
                // If the loadout already exists, replace its value; otherwise, add it using the "loadoutName" as the key
                if (ItemDatabase.instance.loadoutDictionary[armatureName].ContainsKey(loadoutName))
                {
                    // The dictionary is updated like the file: an existing name is replaced, a new
                    // one is added, and the card list is regenerated to show it.
                    ItemDatabase.instance.loadoutDictionary[armatureName][loadoutName] = saveLoadout;
                }
                else
                {
                    ItemDatabase.instance.loadoutDictionary[armatureName].Add(loadoutName, saveLoadout);
                }
                generateLoadoutMenu(armatureName);

                print("File saved!");
            }
            else
            {
                Debug.LogError("ERROR! Invalid filename.");
            }
        }
        catch (Exception e)
        {
            print(e.ToString());
        }
    }

    /// <summary>
    /// Applies a saved loadout card to the character being edited. The card's Name text is the
    /// dictionary key, and the armature name is the item-menu object four levels above the card.
    /// Only items that exist for the armature and are unlocked in the relevant slot are copied.
    /// Others fall back to "No Armor" for armor and null for weapons, so locked items in a saved
    /// file never reach a character. Player, team and size are left unchanged.
    /// </summary>
    public void LoadLoadout(GameObject uiObject)
    {
        string loadoutName = uiObject.transform.Find("Name").GetComponent<TextMeshProUGUI>().text;
        string armatureName = uiObject.transform.parent.parent.parent.parent.name;
        Loadout savedLoadout = ItemDatabase.instance.loadoutDictionary[armatureName][loadoutName];
        Loadout curLoadout = loadouts[editingCharacterIndex];
        curLoadout.armatureName = savedLoadout.armatureName;
        // Head checks isUnlocked[0], upper body [1] and lower body [2], matching the armor slot
        // indices used everywhere else.
        if (savedLoadout.GetHeadArmor() != null && ItemDatabase.instance.armorDictionary[armatureName].ContainsKey(savedLoadout.GetHeadArmor()) && ItemDatabase.instance.armorDictionary[armatureName][savedLoadout.GetHeadArmor()].isUnlocked[0])
        {
            curLoadout.SetHeadArmor(savedLoadout.GetHeadArmor());
        }
        else
        {
            curLoadout.SetHeadArmor("No Armor");
        }
        if (savedLoadout.GetUpperBodyArmor() != null && ItemDatabase.instance.armorDictionary[armatureName].ContainsKey(savedLoadout.GetUpperBodyArmor()) && ItemDatabase.instance.armorDictionary[armatureName][savedLoadout.GetUpperBodyArmor()].isUnlocked[1])
        {
            curLoadout.SetUpperBodyArmor(savedLoadout.GetUpperBodyArmor());
        }
        else
        {
            curLoadout.SetUpperBodyArmor("No Armor");
        }
        if (savedLoadout.GetLowerBodyArmor() != null && ItemDatabase.instance.armorDictionary[armatureName].ContainsKey(savedLoadout.GetLowerBodyArmor()) && ItemDatabase.instance.armorDictionary[armatureName][savedLoadout.GetLowerBodyArmor()].isUnlocked[2])
        {
            curLoadout.SetLowerBodyArmor(savedLoadout.GetLowerBodyArmor());
        }
        else
        {
            curLoadout.SetLowerBodyArmor("No Armor");
        }

        // A null weapon is copied as null, an existing unlocked weapon is copied, and anything
        // else is cleared.
        if (savedLoadout.GetWeaponR() == null || ((ItemDatabase.instance.weaponDictionary[armatureName].ContainsKey(savedLoadout.GetWeaponR()) && ItemDatabase.instance.weaponDictionary[armatureName][savedLoadout.GetWeaponR()].isUnlocked[0])))
        {
            curLoadout.SetWeaponR(savedLoadout.GetWeaponR());
        }
        else
        {
            curLoadout.SetWeaponR(null);
        }
        if (savedLoadout.GetWeaponL() == null || ((ItemDatabase.instance.weaponDictionary[armatureName].ContainsKey(savedLoadout.GetWeaponL()) && ItemDatabase.instance.weaponDictionary[armatureName][savedLoadout.GetWeaponL()].isUnlocked[0])))
        {
            curLoadout.SetWeaponL(savedLoadout.GetWeaponL());
        }
        else
        {
            curLoadout.SetWeaponL(null);
        }        

        // After the skin colour is copied, the sliders are refreshed and the model is rebuilt so
        // the loaded equipment appears.
        curLoadout.skinColor = savedLoadout.skinColor;
        SetSlidersFromSkinColor();

        updateCharacter(editingCharacterIndex);
    }

	public void SwitchToLoadoutMenu(GameObject uiObject)
	{
		// uiObject is a sibling of Item_Tabs inside one armature's menu. The item list is hidden,
		// the loadout list shown and every tab reset to width 150, so no tab looks selected.
		Transform itemMenu = uiObject.transform.parent;
		Transform itemTabs = itemMenu.Find("Item_Tabs");

		itemMenu.Find("Item_Menu").gameObject.SetActive(false);
		itemMenu.Find("Loadout_Menu").gameObject.SetActive(true);

		for (int i = 0; i < itemTabs.childCount; i++)
		{
			itemTabs.GetChild(i).GetComponent<RectTransform>().sizeDelta = new Vector2(150, 50);
		}
	}

	public void SetTimeLimit(GameObject uiObject)
    {
        Slider slider = uiObject.GetComponent<Slider>();
        // The slider value is rounded to a whole number; SaveSettings runs later in BeginBattle or
        // ReturnToMainMenu.
        SettingsControl.gameSettings.multiplayerTimeLimit = Mathf.RoundToInt(slider.value);
    }

    public void SetSlowmoMeter(GameObject uiObject)
    {
        Slider slider = uiObject.GetComponent<Slider>();
        // Rounded like the time limit and kept in gameSettings until the next SaveSettings.
        SettingsControl.gameSettings.multiplayerSlowmoMeter = Mathf.RoundToInt(slider.value);
    }

    public void SetWeaponFreezeMeter(GameObject uiObject)
    {
        Slider slider = uiObject.GetComponent<Slider>();
        // Same rounding, for the weapon freeze meter setting.
        SettingsControl.gameSettings.multiplayerFreezeWeaponMeter = Mathf.RoundToInt(slider.value);
    }    

    public void GotoMultiplayerOptionsMenu()
    {
        // Switches to the options menu and hides every preview character.
        GameObject.Find("UI/Canvas").transform.Find("CharacterSetupMenu").gameObject.SetActive(false);
        GameObject.Find("UI/Canvas").transform.Find("MultiplayerOptionsMenu").gameObject.SetActive(true);
        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].gameObject.SetActive(false);
        }

		// Loads the current settings into the sliders. Assigning value directly, rather than
		// SetValueWithoutNotify, notifies the sliders' listeners.
		Transform options = GameObject.Find("UI/Canvas/MultiplayerOptionsMenu/Options").transform;
		options.Find("TimeLimit_Slider").GetComponent<Slider>().value = SettingsControl.gameSettings.multiplayerTimeLimit;
		options.Find("SlowmoMeter_Slider").GetComponent<Slider>().value = SettingsControl.gameSettings.multiplayerSlowmoMeter;
        options.Find("WeaponFreezeMeter_Slider").GetComponent<Slider>().value = SettingsControl.gameSettings.multiplayerFreezeWeaponMeter;
	}

    public void BackToCharacterSetup()
    {
        // Reverses GotoMultiplayerOptionsMenu: the options menu is hidden and the setup menu and
        // characters are shown again.
        GameObject.Find("UI/Canvas").transform.Find("MultiplayerOptionsMenu").gameObject.SetActive(false);
        GameObject.Find("UI/Canvas").transform.Find("CharacterSetupMenu").gameObject.SetActive(true);
        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].gameObject.SetActive(true);
        }
    }

    public void ReturnToMainMenu()
    {
        SettingsControl.SaveSettings();
        // Clearing the static list makes the next Initialize create default characters instead of
        // restoring these.
        loadouts = null;
        InfoUIControl.instance.LoadScene("MainMenu");
    }

    // Method must be public because it is called from the GameObject onClickEvent
    public void OpenItemChest(GameObject uiObject)
    {
        // Opens the chest named by uiObject; chests only ever hold Human items. Candidates are
        // official items not yet unlocked in the relevant slot, with weapons split by isTwoHanded
        // and armor excluding "No Armor". A draw happens only with at least one candidate and at
        // least one key; otherwise only the close sound plays. For example, 5 official one-handed
        // weapons with 2 unlocked leave 3 candidates, and Random.Range(0, 3) returns 0, 1 or 2.
        string objectName = uiObject.name;
        string armatureName = "Human";

        // 0, 1 and 2 are the armor slots and 3 stands for weapons; generateChestItemCard uses a
        // value below 3 to pick the armor thumbnail for that slot.
        int itemSlot = -1;
        List<string> candidateKeys = null;
        switch (objectName)
        {
            case "Weapons1H":
                itemSlot = 3;
                candidateKeys = ItemDatabase.instance.weaponDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.weaponDictionary[armatureName][x].isOfficialItem).ToList();
                // Iterating backwards lets RemoveAt drop entries without skipping the element that
                // shifts into the removed index.
                for (int i = candidateKeys.Count - 1; i >= 0; i--)
                {
                    Weapon curItem = ItemDatabase.instance.weaponDictionary[armatureName][candidateKeys[i]];

                    if (curItem.isUnlocked[0] || curItem.stats.isTwoHanded)
                    {
                        candidateKeys.RemoveAt(i);
                    }
                }
                break;
            case "Weapons2H":
                itemSlot = 3;
				candidateKeys = ItemDatabase.instance.weaponDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.weaponDictionary[armatureName][x].isOfficialItem).ToList();
                for (int i = candidateKeys.Count - 1; i >= 0; i--)
                {
                    Weapon curItem = ItemDatabase.instance.weaponDictionary[armatureName][candidateKeys[i]];

                    if (curItem.isUnlocked[0] || !curItem.stats.isTwoHanded)
                    {
                        candidateKeys.RemoveAt(i);
                    }
                }
                break;
            case "HeadArmor":
                itemSlot = 0;
				candidateKeys = ItemDatabase.instance.armorDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.armorDictionary[armatureName][x].isOfficialItem).ToList();
				for (int i = candidateKeys.Count - 1; i >= 0; i--)
                {
                    Armor curItem = ItemDatabase.instance.armorDictionary[armatureName][candidateKeys[i]];

                    if(curItem.isUnlocked[0] || candidateKeys[i] == "No Armor")
                    {
                        candidateKeys.RemoveAt(i);
                    }
                }
                break;
            case "UpperBodyArmor":
                itemSlot = 1;
				candidateKeys = ItemDatabase.instance.armorDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.armorDictionary[armatureName][x].isOfficialItem).ToList();
				for (int i = candidateKeys.Count - 1; i >= 0; i--)
				{
					Armor curItem = ItemDatabase.instance.armorDictionary[armatureName][candidateKeys[i]];

					if (curItem.isUnlocked[1] || candidateKeys[i] == "No Armor")
					{
						candidateKeys.RemoveAt(i);
					}
				}
				break;
            case "LowerBodyArmor":
                itemSlot = 2;
				candidateKeys = ItemDatabase.instance.armorDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.armorDictionary[armatureName][x].isOfficialItem).ToList();
				for (int i = candidateKeys.Count - 1; i >= 0; i--)
				{
					Armor curItem = ItemDatabase.instance.armorDictionary[armatureName][candidateKeys[i]];

					if (curItem.isUnlocked[2] || candidateKeys[i] == "No Armor")
					{
						candidateKeys.RemoveAt(i);
					}
				}
				break;
        }
        
        if (candidateKeys.Count > 0 && GameProgressControl.gameProgress.keyCount > 0)
        {        
            int index = UnityEngine.Random.Range(0, candidateKeys.Count);
            string itemName = candidateKeys[index];

            // The card is filled before the item is marked unlocked, inside the chest's Item child
            // that is shown below.
            generateChestItemCard(armatureName, itemName, itemSlot, uiObject.transform.Find("Item"));

            // Mark this item as "unlocked" and add it to the unlocked items list as well
            switch (objectName)
            {
                case "Weapons1H":
                    // The unlock is recorded twice: on the live database entry, so menus and
                    // randomisers see it now, and in the progress list, which SaveProgress
                    // persists.
                    ItemDatabase.instance.weaponDictionary[armatureName][itemName].isUnlocked[0] = true;
					GameProgressControl.gameProgress.unlockedWeapons1H.Add(itemName);
                    break;
                case "Weapons2H":
					ItemDatabase.instance.weaponDictionary[armatureName][itemName].isUnlocked[0] = true;
					GameProgressControl.gameProgress.unlockedWeapons2H.Add(itemName);
                    break;
                case "HeadArmor":
					ItemDatabase.instance.armorDictionary[armatureName][itemName].isUnlocked[0] = true;
					GameProgressControl.gameProgress.unlockedHeadArmor.Add(itemName);
                    break;
                case "UpperBodyArmor":
					ItemDatabase.instance.armorDictionary[armatureName][itemName].isUnlocked[1] = true;
					GameProgressControl.gameProgress.unlockedUpperBodyArmor.Add(itemName);
                    break;
                case "LowerBodyArmor":
					ItemDatabase.instance.armorDictionary[armatureName][itemName].isUnlocked[2] = true;
					GameProgressControl.gameProgress.unlockedLowerBodyArmor.Add(itemName);
                    break;
            }

			// Marks the Human menu for a rebuild on the next EditCharacter and spends one key.
			newItemUnlocked = true;
			GameProgressControl.gameProgress.keyCount--;
            // Every other chest except the "Keys" panel is reset to its closed look, so only this
            // chest shows an item card.
            foreach (Transform child in uiObject.transform.parent)
            {
                GameObject itemChest = child.gameObject;
                if (itemChest.name != objectName && itemChest.name != "Keys" )
                {
                    itemChest.transform.Find("Chest").gameObject.SetActive(true);
                    itemChest.transform.Find("Item").gameObject.SetActive(false);
                }
            }
            uiObject.transform.Find("Chest").gameObject.SetActive(false);
            uiObject.transform.Find("Item").gameObject.SetActive(true);
            uiObject.transform.Find("OpenChestEffect").GetComponent<ParticleSystem>().Play();
            AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ChestOpen, Vector3.zero, false, 1f, false, false);

            // Progress is saved right after the unlock, then this chest's count label and the key
            // counter are refreshed.
            GameProgressControl.SaveProgress();
            updateItemChestText(uiObject);
            updateKeyCount();
        }
        else
        {
            AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ChestClose, Vector3.zero, false, 1f, false, false);
        }
    }

    public void CloseItemChest(GameObject uiObject)
    {
        string objectName = uiObject.name;

        // Hides the item card and shows the closed chest again; no progress changes.
        uiObject.transform.Find("Chest").gameObject.SetActive(true);
        uiObject.transform.Find("Item").gameObject.SetActive(false);

        AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ChestClose, Vector3.zero, false, 1f, false, false);
    }

    /// <summary>
    /// Writes a chest's title as a localised label with "(unlocked/total)". The total counts
    /// official Human items in the category: one- or two-handed weapons, or for armor every
    /// official piece except "No Armor", whether or not it has a thumbnail for that slot. The
    /// unlocked figure is the matching progress list's length, minus one for armor. For example, an
    /// unlockedHeadArmor list of 4 entries and 10 counted head pieces gives "(3/10)".
    /// </summary>
    private void updateItemChestText(GameObject uiObject)
    {
        string objectName = uiObject.name;
        TextMeshProUGUI itemChestText = uiObject.transform.Find("Title/Text").GetComponent<TextMeshProUGUI>();

		string armatureName = "Human";
        List<string> objectKeysList = null;
        int amountNotInShop = 0;
        int amountUnlocked = 0;

        switch (objectName)
        {
            case "Weapons1H":
				objectKeysList = ItemDatabase.instance.weaponDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.weaponDictionary[armatureName][x].isOfficialItem).ToList();
				for (int i = objectKeysList.Count - 1; i >= 0; i--)
                {
                    if (!ItemDatabase.instance.weaponDictionary[armatureName][objectKeysList[i]].stats.isTwoHanded)
                    {
                        amountNotInShop += 1;
                    }
                }
                amountUnlocked = GameProgressControl.gameProgress.unlockedWeapons1H.Count;
                itemChestText.GetComponent<UIObjectData>().SetLabelKey("<BattleSetup_ItemChest_OneHandedWeapon>", new string[] { String.Format("({0}/{1})", amountUnlocked, amountNotInShop) });
                break;
            case "Weapons2H":
				objectKeysList = ItemDatabase.instance.weaponDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.weaponDictionary[armatureName][x].isOfficialItem).ToList();
				for (int i = objectKeysList.Count - 1; i >= 0; i--)
				{
					if (ItemDatabase.instance.weaponDictionary[armatureName][objectKeysList[i]].stats.isTwoHanded)
					{
						amountNotInShop += 1;
					}
				}
				amountUnlocked = GameProgressControl.gameProgress.unlockedWeapons2H.Count;
				itemChestText.GetComponent<UIObjectData>().SetLabelKey("<BattleSetup_ItemChest_TwoHandedWeapon>", new string[] { String.Format("({0}/{1})", amountUnlocked, amountNotInShop) });
				break;
            case "HeadArmor":
                objectKeysList = ItemDatabase.instance.armorDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.armorDictionary[armatureName][x].isOfficialItem).ToList();
                for (int i = objectKeysList.Count - 1; i >= 0; i--)
                {
                    Armor curItem = ItemDatabase.instance.armorDictionary[armatureName][objectKeysList[i]];
                    if (objectKeysList[i] != "No Armor")
                    {
                        amountNotInShop += 1;
                    }
                }
                amountUnlocked = GameProgressControl.gameProgress.unlockedHeadArmor.Count - 1;
                itemChestText.GetComponent<UIObjectData>().SetLabelKey("<BattleSetup_ItemChest_HeadArmor>", new string[] { String.Format("({0}/{1})", amountUnlocked, amountNotInShop) });
                break;
            case "UpperBodyArmor":
				objectKeysList = ItemDatabase.instance.armorDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.armorDictionary[armatureName][x].isOfficialItem).ToList();
                for (int i = objectKeysList.Count - 1; i >= 0; i--)
                {
                    Armor curItem = ItemDatabase.instance.armorDictionary[armatureName][objectKeysList[i]];
                    if (objectKeysList[i] != "No Armor")
                    {
                        amountNotInShop += 1;
                    }
                }
                amountUnlocked = GameProgressControl.gameProgress.unlockedUpperBodyArmor.Count - 1;
                itemChestText.GetComponent<UIObjectData>().SetLabelKey("<BattleSetup_ItemChest_UpperBodyArmor>", new string[] { String.Format("({0}/{1})", amountUnlocked, amountNotInShop) });
                break;
            case "LowerBodyArmor":
				objectKeysList = ItemDatabase.instance.armorDictionary[armatureName].Keys.Where(x => ItemDatabase.instance.armorDictionary[armatureName][x].isOfficialItem).ToList();
				for (int i = objectKeysList.Count - 1; i >= 0; i--)
				{
					Armor curItem = ItemDatabase.instance.armorDictionary[armatureName][objectKeysList[i]];
					if (objectKeysList[i] != "No Armor")
					{
						amountNotInShop += 1;
					}
				}
				amountUnlocked = GameProgressControl.gameProgress.unlockedLowerBodyArmor.Count - 1;
				itemChestText.GetComponent<UIObjectData>().SetLabelKey("<BattleSetup_ItemChest_LowerBodyArmor>", new string[] { String.Format("({0}/{1})", amountUnlocked, amountNotInShop) });
				break;
        }
    }

    private void updateKeyCount()
    {
        Transform keyCountPanel = GameObject.Find("UI").transform.Find("Canvas_ItemChests/KeyCount");
        // The counter shows the stored key total.
        int keyCount = GameProgressControl.gameProgress.keyCount;
        keyCountPanel.Find("Text").GetComponent<TextMeshProUGUI>().text = keyCount.ToString();

        // keyProgress is divided by 100 and used as the fill bar's x scale, so a progress of 25
        // draws the bar at a quarter width.
        float keyProgress = GameProgressControl.gameProgress.keyProgress / 100f;
        Vector3 newLocalScale = new Vector3(keyProgress, 1f, 1f);
        keyCountPanel.Find("Fill").GetComponent<RectTransform>().localScale = newLocalScale;
    }

	/// <summary>
	/// Shared enabled or disabled look: disabled groups are drawn at half alpha and neither take
	/// input nor block raycasts.
	/// </summary>
	private void toggleCanvasGroup(CanvasGroup canvasGroup, bool isEnabled)
	{
		canvasGroup.alpha = isEnabled ? 1f : 0.5f;
		canvasGroup.interactable = isEnabled;
		canvasGroup.blocksRaycasts = isEnabled;
	}    

	/// <summary>
	/// Renders the edited character twice through the child "Thumbnail Camera", once over white and
	/// once over black, and recovers per-pixel transparency from the difference in the red channel.
	/// A solid pixel reads the same on both backgrounds (difference 0, alpha 1). An empty pixel
	/// reads 1 against 0 (alpha 0). The black-background colour divided by alpha undoes the blend.
	/// For example, half-transparent red reads r 1.0 on white and 0.5 on black, so alpha is 0.5 and
	/// 0.5 / 0.5 restores full red. The result is PNG bytes.
	/// </summary>
	private byte[] generateThumbnail()
	{
        Camera thumbnailCamera = transform.Find("Thumbnail Camera").GetComponent<Camera>();
        RenderTexture tempRenderTexture = thumbnailCamera.targetTexture;
        int thumbnailWidth = tempRenderTexture.width;
        int thumbnailHeight = tempRenderTexture.height;

        RenderTexture originalActiveRenderTexture = RenderTexture.active;
        // ReadPixels copies from RenderTexture.active, so the camera's target is made active and
        // the previous active texture is restored once both renders are read.
        RenderTexture.active = tempRenderTexture;

        Texture2D texWhiteCover = new Texture2D(thumbnailWidth, thumbnailHeight);
        Texture2D texBlackCover = new Texture2D(thumbnailWidth, thumbnailHeight);
        Texture2D tex = new Texture2D(thumbnailWidth, thumbnailHeight);

        // reset pose (during render)
		Vector3 curEuler = characters[editingCharacterIndex].transform.eulerAngles;
		// The model is turned to the default yaw of 150 only for the two renders, so every
		// thumbnail shows the same facing; the player's rotation is put back afterwards.
		characters[editingCharacterIndex].transform.eulerAngles = new Vector3(0f, 150f, 0f);

		thumbnailCamera.gameObject.SetActive(true);
        thumbnailCamera.backgroundColor = Color.white;
		thumbnailCamera.Render();
        texWhiteCover.ReadPixels(new Rect(0f, 0f, thumbnailWidth, thumbnailHeight), 0, 0);
        texWhiteCover.Apply();

        thumbnailCamera.backgroundColor = Color.black;
        thumbnailCamera.Render();
        texBlackCover.ReadPixels(new Rect(0f, 0f, thumbnailWidth, thumbnailHeight), 0, 0);
        texBlackCover.Apply();

        RenderTexture.active = originalActiveRenderTexture;

        thumbnailCamera.gameObject.SetActive(false);

        characters[editingCharacterIndex].transform.eulerAngles = curEuler;

        Color[] whitePixels = texWhiteCover.GetPixels();
        Color[] blackPixels = texBlackCover.GetPixels();
        Color[] thumbnailPixels = new Color[whitePixels.Length];
        for (int i = 0; i < thumbnailPixels.Length; ++i)
        {
            float alpha = whitePixels[i].r - blackPixels[i].r;
            alpha = 1 - alpha;

            Color pixelColor;
            // Skips the division for fully transparent pixels, where dividing by an alpha near
            // zero would blow the colour up.
            if(Mathf.Approximately(alpha, 0))
            {
                pixelColor = Color.clear;
            } else
            {
                pixelColor = blackPixels[i] / alpha;
            }

            pixelColor.a = alpha;

            thumbnailPixels[i] = pixelColor;
        }

        tex.SetPixels(thumbnailPixels);
        byte[] thumbnail = tex.EncodeToPNG();

        // The three temporary textures are destroyed once the PNG bytes are encoded, since the
        // bytes no longer reference them.
        Destroy(texWhiteCover);
        Destroy(texBlackCover);
        Destroy(tex);
        return thumbnail;
    }

    private void setCharacterPositions()
    {
		// Reposition the UI character panels and characters
		Camera MainCam = GameObject.Find("Main Camera").GetComponent<Camera>();
        // Lays out the active children of Character_Panels, including the add button when it is
        // shown, on a grid of at most 4 columns and 2 rows in viewport coordinates. It then places
        // each character at the world point under its panel's CharacterPos marker. The multiplayer
        // and other branches differ only in base offsets: 0.6 and 0.3 against 0.7 and 0.5.
        Transform characterPanels = GameObject.Find("UI/Canvas/CharacterSetupMenu/Character_Panels").transform;

        // Matches the 8-character cap in AddCharacter and the 2 x 4 grid below.
        int maxCharacterCount = 8;
		int rowCount = 2;
		int colCount = 4;
		bool isAddButtonHidden = !characterPanels.Find("AddCharacter_Button").gameObject.activeSelf;

		List<RectTransform> character_Panels = new List<RectTransform>();
		List<Transform> characterObjectList = new List<Transform>();
		for (int i = 0; i < characterPanels.childCount; i++)
		{
			// Inactive panels, such as one just removed, are left out of the layout. The
			// characters list is read by child index, so this must run before characters is
			// trimmed.
			if (characterPanels.GetChild(i).gameObject.activeSelf)
			{
				character_Panels.Add(characterPanels.GetChild(i).GetComponent<RectTransform>());
				if (i < characterPanels.childCount - 1)
				{
                    characterObjectList.Add(characters[i].transform);
				}
			}
		}

        int panelCount = character_Panels.Count;
		// Rows in use, capped at two; 3 active panels give min(ceil(3 / 4), 2) = 1 row.
		int actualRowCount = Mathf.Min(Mathf.CeilToInt((float)panelCount / colCount), rowCount);

		if (BattleControl.battleMode == BattleControl.BattleMode.Multiplayer)
        {
			for (int i = 0; i < panelCount; i++)
			{
				RectTransform curPanel = character_Panels[i];

				int rowIndex = i / colCount;
				// Rows before the last are full (4 panels); the last holds the remainder. With 3
				// panels in one row, (3 - 1) % 4 + 1 = 3.
				int panelsInThisRow = i < (actualRowCount - 1) * colCount ? colCount : (panelCount - 1) % colCount + 1;
				int colIndex = i % colCount;

				Vector3 newPos = Vector3.zero;
				// Centres each row: with 3 panels the multiplayer x values are 0.6 - 0.3 + 0.2 *
				// col, giving 0.3, 0.5 and 0.7 around the screen centre. Each extra row raises the
				// top row by 0.2, and later rows step down by 0.4.
				newPos.x = 0.6f - panelsInThisRow / 10f + 0.2f * colIndex;
				newPos.y = 0.3f + actualRowCount / 5f - 0.4f * rowIndex;
				curPanel.position = MainCam.ViewportToScreenPoint(newPos);

				// The last active panel is the add button and has no character, unless the button
				// is hidden and this is the eighth panel, which then holds a character.
				// characterObjectList was filled for the same panels in the same order, so index i
				// lines up.
				if (i < panelCount - 1 || (isAddButtonHidden && i == maxCharacterCount - 1))
				{
					curPanel = character_Panels[i].Find("CharacterPos").GetComponent<RectTransform>();
					// Converts the marker's screen point to world space, then slides it along the
					// camera's pitch so the character stands on the z = 0 plane under its panel.
					// Offsets are computed relative to the camera's height and added back
					// afterwards.
					newPos = MainCam.ScreenToWorldPoint(curPanel.position);
					newPos.y -= MainCam.transform.localPosition.y;
					float tempDist = Mathf.Abs(MainCam.transform.position.z) - Mathf.Tan(MainCam.transform.eulerAngles.x * Mathf.Deg2Rad) * newPos.y;
					newPos.z = 0;
					newPos.y -= Mathf.Tan(MainCam.transform.eulerAngles.x * Mathf.Deg2Rad) * tempDist;
					newPos.y += MainCam.transform.localPosition.y;
					characterObjectList[i].position = newPos;
				}
			}
		}
		else
		{
			for (int i = 0; i < panelCount; i++)
			{
				RectTransform curPanel = character_Panels[i];

				int rowIndex = i / colCount;
				int panelsInThisRow = i < (actualRowCount - 1) * colCount ? colCount : (panelCount - 1) % colCount + 1;
				int colIndex = i % colCount;

				Vector3 newPos = Vector3.zero;
				newPos.x = 0.7f - panelsInThisRow / 10f + 0.2f * colIndex;
				newPos.y = 0.5f + actualRowCount / 5f - 0.4f * rowIndex;
				curPanel.position = MainCam.ViewportToScreenPoint(newPos);

				if (i < panelCount - 1 || (isAddButtonHidden && i == maxCharacterCount - 1))
				{
					curPanel = character_Panels[i].Find("CharacterPos").GetComponent<RectTransform>();
					newPos = MainCam.ScreenToWorldPoint(curPanel.position);
					newPos.y -= MainCam.transform.localPosition.y;
					float tempDist = Mathf.Abs(MainCam.transform.position.z) - Mathf.Tan(MainCam.transform.eulerAngles.x * Mathf.Deg2Rad) * newPos.y;
					newPos.z = 0;
					newPos.y -= Mathf.Tan(MainCam.transform.eulerAngles.x * Mathf.Deg2Rad) * tempDist;
					newPos.y += MainCam.transform.localPosition.y;
					characterObjectList[i].position = newPos;
				}
			}
		}
	}

	private void setCharacterEditPos()
    {
        // Reposition the current editing character
        Camera MainCam = GameObject.Find("Main Camera").GetComponent<Camera>();
        // Uses the same screen-to-world projection as setCharacterPositions, but for the single
        // CharacterEditPos marker in the edit menu.
        Transform characterObject = characters[editingCharacterIndex].transform;

        RectTransform characterPanel = GameObject.Find("UI/Canvas/CharacterEditMenu/CharacterEditPos").GetComponent<RectTransform>();
        Vector3 newPos = MainCam.ScreenToWorldPoint(characterPanel.position);

        newPos.y -= MainCam.transform.localPosition.y;
        float tempDist = Mathf.Abs(MainCam.transform.position.z) - Mathf.Tan(MainCam.transform.eulerAngles.x * Mathf.Deg2Rad) * newPos.y;
        newPos.z = 0;
        newPos.y -= Mathf.Tan(MainCam.transform.eulerAngles.x * Mathf.Deg2Rad) * tempDist;
        newPos.y += MainCam.transform.localPosition.y;
        characterObject.position = newPos;
    }

	/// <summary>
	/// Fills a chest's item card. Below 3, loadoutIndex is the armor slot whose thumbnail and stats
	/// are shown, and the card is filled only when that slot has a thumbnail. Otherwise the weapon
	/// dictionary is used with thumbnail 0, health is hidden and the ranged stats appear only for
	/// ranged weapons. LoadImage resizes the 256 x 256 placeholder texture to the image's actual
	/// size.
	/// </summary>
	private void generateChestItemCard(string armatureName, string itemName, int loadoutIndex, Transform itemTransform)
	{
		Item item = null;
		if (loadoutIndex < 3)
		{
			item = ItemDatabase.instance.armorDictionary[armatureName][itemName];
			if (item.thumbnails[loadoutIndex] != null)
			{
				itemTransform.Find("Name").GetComponent<TextMeshProUGUI>().text = itemName;
				Texture2D tempTexture = new Texture2D(256, 256);
				byte[] thumbnail = item.thumbnails[loadoutIndex];
				tempTexture.LoadImage(thumbnail);
				itemTransform.Find("Thumbnail").GetComponent<RawImage>().texture = tempTexture;

				itemTransform.Find("Stats/BaseStats").gameObject.SetActive(true);

				itemTransform.Find("Stats/BaseStats/Health/Text").GetComponent<TextMeshProUGUI>().text = item.stats.maxHealth.ToString();
				itemTransform.Find("Stats/BaseStats/Mass/Text").GetComponent<TextMeshProUGUI>().text = item.stats.mass.ToString();
				itemTransform.Find("Stats/BaseStats/MeleeDamage/Text").GetComponent<TextMeshProUGUI>().text = item.stats.meleeDamage.ToString();
				itemTransform.Find("Stats/BaseStats/RangedDamage").gameObject.SetActive(false);
				itemTransform.Find("Stats/RangedStats").gameObject.SetActive(false);
                itemTransform.Find("CustomItem_Icon").gameObject.SetActive(false);
			}
		}
		else
		{
			item = ItemDatabase.instance.weaponDictionary[armatureName][itemName];
			itemTransform.Find("Name").GetComponent<TextMeshProUGUI>().text = itemName;
			if (item.thumbnails[0] != null)
			{
				Texture2D tempTexture = new Texture2D(256, 256);
				byte[] thumbnail = item.thumbnails[0];
				tempTexture.LoadImage(thumbnail);
				itemTransform.Find("Thumbnail").GetComponent<RawImage>().texture = tempTexture;

				itemTransform.Find("Stats/BaseStats").gameObject.SetActive(true);
				itemTransform.Find("Stats/BaseStats/Health").gameObject.SetActive(false);
				itemTransform.Find("Stats/BaseStats/Health/Text").GetComponent<TextMeshProUGUI>().text = item.stats.maxHealth.ToString();
				itemTransform.Find("Stats/BaseStats/Mass/Text").GetComponent<TextMeshProUGUI>().text = item.stats.mass.ToString();
				itemTransform.Find("Stats/BaseStats/MeleeDamage/Text").GetComponent<TextMeshProUGUI>().text = item.stats.meleeDamage.ToString();
                itemTransform.Find("CustomItem_Icon").gameObject.SetActive(false);

                if (((Weapon)item).stats.isRanged)
				{
					itemTransform.Find("Stats/BaseStats/RangedDamage/Text").GetComponent<TextMeshProUGUI>().text = item.stats.rangedDamage.ToString();
					itemTransform.Find("Stats/RangedStats").gameObject.SetActive(true);
					itemTransform.Find("Stats/RangedStats/ProjectileSpeed/Text").GetComponent<TextMeshProUGUI>().text = item.stats.projectileSpeed.ToString();
					itemTransform.Find("Stats/RangedStats/ReloadTime/Text").GetComponent<TextMeshProUGUI>().text = item.stats.reloadTime.ToString();
				}
				else
				{
					itemTransform.Find("Stats/BaseStats/RangedDamage").gameObject.SetActive(false);
					itemTransform.Find("Stats/RangedStats").gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds one armature's item menu from the template. Any existing menu with that name is
	/// destroyed, the template is cloned and renamed, and one tab and one card grid are added per
	/// slot; Dragon gets only the three armor slots. Cards list unlocked items first, then by name;
	/// locked cards read "Locked", with a black thumbnail and disabled input. Each card's ItemInfo
	/// carries the unique name that SetItem equips. The saved-loadout list is built last.
	/// </summary>
	private void generateMenu(string armatureName)
	{
        Transform Item_Menus = GameObject.Find("UI/Canvas/CharacterEditMenu/Item_Menus").transform;
        Transform itemMenuParentTransform = Item_Menus.Find(armatureName);
        if (itemMenuParentTransform != null)
        {
            Destroy(itemMenuParentTransform.gameObject);
        }

        GameObject itemMenuParent = GameObject.Find("UI/Canvas/CharacterEditMenu/Item_Menu_Parent_Template");
        Transform itemMenu = Instantiate(itemMenuParent, Item_Menus).transform;
		itemMenu.gameObject.name = armatureName;
		itemMenuParent.SetActive(false);

		Transform itemGrid = itemMenu.Find("Item_Menu/Viewport").transform;
		GameObject grid = itemGrid.Find("Content").gameObject;

		Transform itemTabs = itemMenu.Find("Item_Tabs");
		GameObject itemTab = itemTabs.Find("ItemType").gameObject;

		GameObject item;
		string[] slots = humanLoadoutSlots;

		for (int i = 0; i < slots.Length; i++)
		{
            if(armatureName == "Dragon" && i >= 3)
            {
                continue;
            }
			item = Instantiate(itemTab, itemTabs);
			item.name = slots[i];
			string labelKey = "<EquipmentSlot_" + slots[i] + ">";
			item.transform.Find("Text").GetComponent<UIObjectData>().SetLabelKey(labelKey);
			item.GetComponent<UIObjectData>().SetTooltipKey(labelKey);

			item = Instantiate(grid, itemGrid);
			item.name = slots[i];

			// Only the first slot's grid starts visible; SwitchItemTab at the end settles which
			// one is shown.
			if (i > 0) item.SetActive(false);

			Item curItem = null;

            Transform curTransform = item.transform;

            GameObject itemTemplate = curTransform.Find("Item_Template").gameObject;
            GameObject tempItem = null;

            Transform statsList = itemTemplate.transform.Find("Stats");
            // Every stat row on the card template starts hidden, so each card enables only the
            // rows that apply to it.
            for (int j = 0; j < statsList.childCount; j++)
            {
                statsList.GetChild(j).gameObject.SetActive(false);
            }

            if (i < 3)
			{
                // Sorting on !isUnlocked puts false (unlocked) before true, then alphabetically;
                // for example, unlocked "Visor", locked "Crown" and unlocked "Cap" order as Cap,
                // Visor, Crown.
                List<Armor> armorList = ItemDatabase.instance.armorDictionary[armatureName].Values.OrderBy(f => !f.isUnlocked[i]).ThenBy(f => f.itemName).ToList();
                for (int j = 0; j < armorList.Count; j++)
				{
					curItem = armorList[j];
					// Armor is listed only when it has a thumbnail for this slot; the "No Armor"
					// entry gets no card because RemoveItem covers emptying a slot.
					if (curItem.thumbnails[i] != null && curItem.itemName != "No Armor")
					{
						tempItem = Instantiate(itemTemplate, curTransform);

						Transform tempTransform = tempItem.transform;
						tempTransform.Find("Name").GetComponent<TextMeshProUGUI>().text = curItem.isUnlocked[i] ? curItem.itemName : "Locked";

						Texture2D tempTexture = new Texture2D(256, 256);
						byte[] thumbnail = curItem.thumbnails[i];
						tempTexture.LoadImage(thumbnail);
						tempTransform.Find("Thumbnail").GetComponent<RawImage>().texture = tempTexture;
                        tempTransform.Find("CustomItem_Icon").gameObject.SetActive(!curItem.isOfficialItem && !curItem.isWorkshopItem);
                        tempTransform.Find("WorkshopItem_Icon").gameObject.SetActive(curItem.isWorkshopItem);

                        if (!curItem.isUnlocked[i])
                        {
                            toggleCanvasGroup(tempItem.GetComponent<CanvasGroup>(), false);
                            tempTransform.Find("Thumbnail").GetComponent<RawImage>().color = Color.black;
                            tempTransform.Find("Stats").gameObject.SetActive(false);
                        } else
                        {
							tempTransform.Find("Stats/BaseStats").gameObject.SetActive(true);
                            
							tempTransform.Find("Stats/BaseStats/Health/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.maxHealth.ToString();
							tempTransform.Find("Stats/BaseStats/Mass/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.mass.ToString();
							tempTransform.Find("Stats/BaseStats/MeleeDamage/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.meleeDamage.ToString();
							tempTransform.Find("Stats/BaseStats/RangedDamage").gameObject.SetActive(false);
						}

						ItemInfo itemInfo = tempItem.GetComponent<ItemInfo>();
                        itemInfo.itemName = curItem.itemName;
                        itemInfo.creatorID = curItem.creatorID;
                        itemInfo.uniqueName = curItem.uniqueName;
                    }
				}
			}
			else
			{
                List <Weapon> weaponList = ItemDatabase.instance.weaponDictionary[armatureName].Values.OrderBy(f => !f.isUnlocked[0]).ThenBy(f => f.itemName).ToList();
                for (int j = 0; j < weaponList.Count; j++)
				{
					curItem = weaponList[j];
					// The WeaponR grid (i == 3) lists every weapon, while WeaponL lists only
					// one-handed weapons.
					if (i == 3 || !((Weapon)curItem).stats.isTwoHanded)
					{
						if (curItem.thumbnails[0] != null)
						{
							tempItem = Instantiate(itemTemplate, curTransform);

							Transform tempTransform = tempItem.transform;
							tempTransform.Find("Name").GetComponent<TextMeshProUGUI>().text = curItem.isUnlocked[0] ? curItem.itemName : "Locked";

							Texture2D tempTexture = new Texture2D(256, 256);
							byte[] thumbnail = curItem.thumbnails[0];
							tempTexture.LoadImage(thumbnail);
							tempTransform.Find("Thumbnail").GetComponent<RawImage>().texture = tempTexture;
                            tempTransform.Find("CustomItem_Icon").gameObject.SetActive(!curItem.isOfficialItem && !curItem.isWorkshopItem);
                            tempTransform.Find("WorkshopItem_Icon").gameObject.SetActive(curItem.isWorkshopItem);

                            if (!curItem.isUnlocked[0])
                            {
                                toggleCanvasGroup(tempItem.GetComponent<CanvasGroup>(), false);
                                tempTransform.Find("Thumbnail").GetComponent<RawImage>().color = Color.black;
                                tempTransform.Find("Stats").gameObject.SetActive(false);
                            }
                            else
                            {
								tempTransform.Find("Stats/BaseStats").gameObject.SetActive(true);
								tempTransform.Find("Stats/BaseStats/Health").gameObject.SetActive(false);

								tempTransform.Find("Stats/BaseStats/Health/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.maxHealth.ToString();
								tempTransform.Find("Stats/BaseStats/Mass/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.mass.ToString();
								tempTransform.Find("Stats/BaseStats/MeleeDamage/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.meleeDamage.ToString();
								if (((Weapon)curItem).stats.isRanged)
								{
									tempTransform.Find("Stats/BaseStats/RangedDamage/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.rangedDamage.ToString();
									tempTransform.Find("Stats/RangedStats").gameObject.SetActive(true);
									tempTransform.Find("Stats/RangedStats/ProjectileSpeed/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.projectileSpeed.ToString();
									tempTransform.Find("Stats/RangedStats/ReloadTime/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.reloadTime.ToString();
								}
								else
								{
									tempTransform.Find("Stats/BaseStats/RangedDamage").gameObject.SetActive(false);
								}
							}

							ItemInfo itemInfo = tempItem.GetComponent<ItemInfo>();
                            itemInfo.itemName = curItem.itemName;
                            itemInfo.creatorID = curItem.creatorID;
                            itemInfo.uniqueName = curItem.uniqueName;
                        }
					}
				}
			}

            // The per-slot card template is destroyed once all of that grid's cards are cloned.
            Destroy(itemTemplate);

		}

        // Destroy is deferred, so the grid template "Content" still sits at child index 0 this
        // frame; child 1 is the first slot's grid. The same reasoning applies to the tab picked
        // below.
        itemGrid.parent.GetComponent<ScrollRect>().content = itemGrid.GetChild(1).GetComponent<RectTransform>();

        Destroy(grid);
        Destroy(itemTab);

		SwitchItemTab(itemTabs.GetChild(1).gameObject);

		// The saved-loadout cards are built after the item tabs and grids.
		generateLoadoutMenu(armatureName);
	}

    /// <summary>
    /// Rebuilds the saved-loadout cards for one armature. Every child but index 0, the template, is
    /// destroyed, and cards are created in name order. Each card lists one bullet line per filled
    /// slot. Items missing from the database or locked are wrapped in a red colour tag. When the
    /// database lacks an item, the display name stored at save time is shown, or "?" if none was
    /// stored.
    /// </summary>
    private void generateLoadoutMenu(string armatureName)
    {
        Transform loadoutContent = GameObject.Find("UI/Canvas/CharacterEditMenu/Item_Menus/" + armatureName).transform.Find("Loadout_Menu").Find("Viewport/Content");
        for (int i = loadoutContent.childCount - 1; i > 0; i--)
        {
            Destroy(loadoutContent.GetChild(i).gameObject);
        }

        List<string> loadoutNames = ItemDatabase.instance.loadoutDictionary[armatureName].Keys.OrderBy(f => f).ToList();
        GameObject LoadoutCard = loadoutContent.Find("Loadout_Template").gameObject;

        GameObject tempLoadout = null;
        string[] slot = humanLoadoutSlots;
        for (int i = 0; i < loadoutNames.Count; i++)
        {
            string loadoutName = loadoutNames[i];
            Loadout curLoadout = ItemDatabase.instance.loadoutDictionary[armatureName][loadoutName];
            tempLoadout = Instantiate(LoadoutCard, loadoutContent);

            tempLoadout.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = loadoutName;

            string itemName = null;
            string itemBackupName = null;
            bool isItemInDictionary = false;
            Item curItem = null;
            bool isItemUnlocked = false;

            string loadoutListString = "";
            for (int j = 0; j < slot.Length; j++)
            {
                switch (slot[j])
                {
                    case "Head":
                        itemName = curLoadout.GetHeadArmor();
                        itemBackupName = curLoadout.headArmorName;
                        
                        if(itemName != null)
                        {
                            isItemInDictionary = ItemDatabase.instance.armorDictionary[armatureName].ContainsKey(itemName);
                            curItem = isItemInDictionary ? ItemDatabase.instance.armorDictionary[armatureName][itemName] : null;
                            isItemUnlocked = curItem != null ? curItem.isUnlocked[0] : false;
                        }

						break;
                    case "UpperBody":
						itemName = curLoadout.GetUpperBodyArmor();
						itemBackupName = curLoadout.upperBodyArmorName;
                        
                        if (itemName != null)
                        {
							isItemInDictionary = ItemDatabase.instance.armorDictionary[armatureName].ContainsKey(itemName);
							curItem = isItemInDictionary ? ItemDatabase.instance.armorDictionary[armatureName][itemName] : null;
							isItemUnlocked = curItem != null ? curItem.isUnlocked[1] : false;
                        }
                        break;
                    case "LowerBody":
						itemName = curLoadout.GetLowerBodyArmor();
						itemBackupName = curLoadout.lowerBodyArmorName;

						if (itemName != null)
						{
							isItemInDictionary = ItemDatabase.instance.armorDictionary[armatureName].ContainsKey(itemName);
							curItem = isItemInDictionary ? ItemDatabase.instance.armorDictionary[armatureName][itemName] : null;
							isItemUnlocked = curItem != null ? curItem.isUnlocked[2] : false;
						}
						break;
                    case "WeaponR":
						itemName = curLoadout.GetWeaponR();
						itemBackupName = curLoadout.weaponRName;

						if (itemName != null)
						{
							isItemInDictionary = ItemDatabase.instance.weaponDictionary[armatureName].ContainsKey(itemName);
							curItem = isItemInDictionary ? ItemDatabase.instance.weaponDictionary[armatureName][itemName] : null;
							isItemUnlocked = curItem != null ? curItem.isUnlocked[0] : false;
						}
						break;
                    case "WeaponL":
						itemName = curLoadout.GetWeaponL();
						itemBackupName = curLoadout.weaponLName;

						if (itemName != null)
						{
							isItemInDictionary = ItemDatabase.instance.weaponDictionary[armatureName].ContainsKey(itemName);
							curItem = isItemInDictionary ? ItemDatabase.instance.weaponDictionary[armatureName][itemName] : null;
							isItemUnlocked = curItem != null ? curItem.isUnlocked[0] : false;
						}
						break;
                    default:
                        itemName = null;
                        isItemInDictionary = false;
						curItem = null;
						isItemUnlocked = false;
						Debug.LogError("Loadout slot not found!");
                        break;
                }

                if(itemName != null)
                {
                    if (itemBackupName == null && curItem != null)
                    {
                        itemBackupName = curItem.itemName;
                    }
                    // The format places the optional colour tag around "• name" and a newline
                    // after every slot but the last. A locked right weapon named Sword, for
                    // example, produces "<color=#FF0000>• Sword</color>" followed by a newline.
                    loadoutListString += string.Format("{2}• {0}{3}{1}", (itemBackupName != null ? itemBackupName : "?"), j < slot.Length - 1 ? "\n" : "", (isItemInDictionary && isItemUnlocked ? "" : "<color=#FF0000>"), (isItemInDictionary && isItemUnlocked ? "" : "</color>"));
                    
                }
            }
			tempLoadout.transform.Find("ItemList").GetComponent<TextMeshProUGUI>().text = loadoutListString;

			Texture2D tempTexture = new Texture2D(256, 256);
			byte[] thumbnail = curLoadout.thumbnail;
			tempTexture.LoadImage(thumbnail);
			tempLoadout.transform.Find("Thumbnail").GetComponent<RawImage>().texture = tempTexture;

			tempLoadout.SetActive(true); // Needs to be set active AFTER the data is filled
		}

		// The template stays hidden so only the filled clones are shown.
		LoadoutCard.SetActive(false);
	}

    /// <summary>
    /// Rebuilds the equipped-items list for the character being edited. Old cards are cleared
    /// except child 0, the template. An empty armor slot is shown as the "No Armor" item, so three
    /// armor cards always appear, while an empty weapon slot gets no card. Armor uses the thumbnail
    /// for its slot index and weapons thumbnail 0. Weapons hide health and show ranged stats only
    /// when ranged.
    /// </summary>
    private void generateCurrentLoadout()
    {
        Transform loadoutListParent = GameObject.Find("UI/Canvas/CharacterEditMenu/EquippedItems_Menu/Item_List").transform;
        GameObject originalObject = loadoutListParent.Find("Item_Template").gameObject;

        string[] slot = humanLoadoutSlots;
        Loadout curLoadout = loadouts[editingCharacterIndex];
        string armatureName = curLoadout.armatureName;

        // Destroy previous generated loadout cards
        for (int i = loadoutListParent.childCount - 1; i > 0; i--)
        {
            // Iterating down to index 1 destroys every generated card while keeping the template
            // at index 0.
            Destroy(loadoutListParent.GetChild(i).gameObject);
        }


		// Disable the default Item_Template transform
		originalObject.gameObject.SetActive(false);
		// Set all the Item_Template substats (Health, Mass, Melee Damage, Ranged Damage) as inactive in order for them to be enabled on an individual basis when iterated over below
		Transform statsList = originalObject.transform.Find("Stats");
		// The template's stat rows start hidden so each clone enables only the rows it fills.
		for (int i = 0; i < statsList.childCount; i++)
		{
			statsList.GetChild(i).gameObject.SetActive(false);
		}

		// Instantiate all new clones based on the "Item_Template" object
		for (int i = 0; i < slot.Length; i++)
        {
            // Each case resolves the item for one slot; a null weapon continues to the next slot,
            // and the default case leaves curItemName null so no card is made.
            string curItemName = null;
            Item curItem = null;
            // If a slot has no item, it won't be displayed

            switch (slot[i])
            {
                case "Head":
                    curItemName = curLoadout.GetHeadArmor();
                    if (curItemName == null)
                    {
                        curItemName = "No Armor";
                    }
                    curItem = ItemDatabase.instance.armorDictionary[armatureName][curItemName];
                    break;
                case "UpperBody":
                    curItemName = curLoadout.GetUpperBodyArmor();
                    if (curItemName == null)
                    {
                        curItemName = "No Armor";
                    }
                    curItem = ItemDatabase.instance.armorDictionary[armatureName][curItemName];
                    break;
                case "LowerBody":
                    curItemName = curLoadout.GetLowerBodyArmor();
                    if (curItemName == null)
                    {
                        curItemName = "No Armor";
                    }
                    curItem = ItemDatabase.instance.armorDictionary[armatureName][curItemName];
                    break;
                case "WeaponR":
                    curItemName = curLoadout.GetWeaponR();
                    if (curItemName == null)
                    {
                        continue;
                    }
                    
                    curItem = ItemDatabase.instance.weaponDictionary[armatureName][curItemName];
                    break;
                case "WeaponL":
                    curItemName = curLoadout.GetWeaponL();
                    if (curItemName == null)
                    {
                        continue;
                    }
                    curItem = ItemDatabase.instance.weaponDictionary[armatureName][curItemName];
                    break;
                default:
                    Debug.LogError("Loadout slot not found!");
                    break;
            }


            if(curItemName != null)
            {
				GameObject tempObject = Instantiate(originalObject, loadoutListParent);
				tempObject.SetActive(true);
				tempObject.name = slot[i];

				tempObject.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = curItem.itemName;

				Texture2D tempTexture = new Texture2D(256, 256);
				// Slots 0 to 2 are armor and use the matching thumbnail index; weapons store their
				// only thumbnail at index 0.
				byte[] thumbnail = curItem.thumbnails[i < 3 ? i : 0];
				tempTexture.LoadImage(thumbnail);
				tempObject.transform.Find("Thumbnail").GetComponent<RawImage>().texture = tempTexture;
				tempObject.transform.Find("Stats/BaseStats").gameObject.SetActive(true);
				tempObject.transform.Find("Stats/BaseStats/Health/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.maxHealth.ToString();
				tempObject.transform.Find("Stats/BaseStats/Mass/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.mass.ToString();
				tempObject.transform.Find("Stats/BaseStats/MeleeDamage/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.meleeDamage.ToString();
				tempObject.transform.Find("Stats/BaseStats/RangedDamage").gameObject.SetActive(false);
                tempObject.transform.Find("CustomItem_Icon").gameObject.SetActive(!curItem.isOfficialItem && !curItem.isWorkshopItem);
                tempObject.transform.Find("WorkshopItem_Icon").gameObject.SetActive(curItem.isWorkshopItem);

                if (slot[i] == "WeaponR" || slot[i] == "WeaponL")
				{
					tempObject.transform.Find("Stats/BaseStats/Health").gameObject.SetActive(false);
                    if (((Weapon)curItem).stats.isRanged)
                    {
						tempObject.transform.Find("Stats/BaseStats/RangedDamage").gameObject.SetActive(true);
						tempObject.transform.Find("Stats/BaseStats/RangedDamage/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.rangedDamage.ToString();
						tempObject.transform.Find("Stats/RangedStats").gameObject.SetActive(true);
						tempObject.transform.Find("Stats/RangedStats/ProjectileSpeed/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.projectileSpeed.ToString();
						tempObject.transform.Find("Stats/RangedStats/ReloadTime/Text").GetComponent<TextMeshProUGUI>().text = curItem.stats.reloadTime.ToString();
					}
				}
			}
		}
	}

    /// <summary>
    /// Applies a loadout by replacing the model outright. The old object is destroyed and a fresh
    /// prefab for the loadout's armature is instantiated with the same Loadout instance and
    /// initialised. Its position, rotation and sibling order under Characters are restored, so
    /// hierarchy order matches the list index. When the armature changed, equipment is cleared
    /// first and the three armor slots are set to "No Armor". Every loadout change in this class
    /// ends with a call here.
    /// </summary>
    private void updateCharacter(int characterIndex, bool armatureChanged = false)
    {
        Loadout saveLoadout = loadouts[characterIndex];
		Vector3 oldPos = characters[characterIndex].transform.position;
		Quaternion oldRot = characters[characterIndex].transform.rotation;
        Destroy(characters[characterIndex].gameObject);

		GameObject newArmature = (GameObject)Instantiate(Resources.Load("Armatures/" + saveLoadout.armatureName));
		newArmature.name = saveLoadout.armatureName;
		CharacterControl newCharacter = newArmature.AddComponent<CharacterControl>();
		newCharacter.setupMode = true;

        if(armatureChanged)
        {
            saveLoadout.ClearEquipment();
			saveLoadout.SetHeadArmor("No Armor");
            saveLoadout.SetUpperBodyArmor("No Armor");
            saveLoadout.SetLowerBodyArmor("No Armor");
        }

		newCharacter.loadout = saveLoadout;
		newArmature.transform.parent = GameObject.Find("Characters").transform;
		// The list entry is replaced before Initialize, so other code indexing characters reaches
		// the new object.
		characters[characterIndex] = newCharacter;
        newCharacter.Initialize();
		newArmature.transform.position = oldPos;
        newArmature.transform.rotation = oldRot;

		newArmature.transform.SetSiblingIndex(characterIndex);

		// While a character is being edited, the equipped-items list is refreshed to match.
		if (editingCharacterIndex > -1)
        {
			generateCurrentLoadout();
        }
	}
}

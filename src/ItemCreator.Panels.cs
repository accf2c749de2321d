/*
 * Runs the item editor's screen flow: starting a new or existing armor or weapon, building the
 * editor state, switching between its panels and resetting back to the startup screen. The entry
 * points (EditNewArmor, EditArmor, EditWeapon) set the item type and the step and panel
 * transforms, call Initialize, load the project, then open the Draw panel through SwitchPanel.
 * Initialize builds the tool and bone dropdowns and the character. Those dropdowns, the bones
 * array and the tools list share one index order that later handlers such as SetTool read.
 * ResetItemCreator tears that state back down so another item can be opened.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public partial class ItemCreator : MonoBehaviour {

	/// <summary>
	/// Sets up one editing session for the current item type. The caller must set curItemType,
	/// currentStepTransform and currentPanelTransform first, because the color, opacity,
	/// ShowAllLayers and filename lookups below read them.
	/// </summary>
	public void Initialize() {
		// Initialize UI
		Transform editorUITransform = null;
		// Only the Armor and Weapon editors are looked up, so the item type picks which editor
		// canvas every later Find runs against.
		if (curItemType == ItemType.Armor) editorUITransform = GameObject.Find("UI/Canvas/Armor_Editor").transform;
		else if (curItemType == ItemType.Weapon) editorUITransform = GameObject.Find("UI/Canvas/Weapon_Editor").transform;
		// Each session starts with an empty undo history.
		history = new List<HistoryData>();
		// Resetting the opacity here gives the color an alpha of 255 before the color picker is
		// synced to it.
		SetColor(Color.white, resetOpacity: true);
		editorUITransform.Find("Panels/Draw/ColorGradientBox").GetComponent<ColorPickerControl>().UpdateColorPickerColor(curColor);
		// With the flag set, the opacity slider is moved to 255 and the alpha is read back from
		// it, so the slider and curColor start out equal.
		SetOpacity(resetToZero: true);
		SetSmoothAndGlow(resetToZero: true);

		// Initialize dropdowns
		boneDropdown = editorUITransform.Find("Panels/Draw/Bone Dropdown").GetComponent<TMP_Dropdown>();
		// The joint dropdown is stored here, and SetTool enables its canvas group only while the
		// Joint tool is selected.
		jointDropdown = editorUITransform.Find("Panels/Draw/Joint Dropdown").GetComponent<TMP_Dropdown>();
		toolDropdown = editorUITransform.Find("Panels/Draw/Tool Dropdown").GetComponent<TMP_Dropdown>();
		
		// The tool dropdown lists the Tool enum's names, filtered by debug mode and item type.
		string[] toolNames = Enum.GetNames(typeof(Tool));
		// The tools list is built in step with toolOptions, so dropdown index i always names the
		// tool shown at option i.
		tools = new List<string>();
		List<TMP_Dropdown.OptionData> toolOptions = new List<TMP_Dropdown.OptionData>(toolNames.Length);

		for (int i = 0; i < toolNames.Length; i++) {
			// EditPermission is offered only in debug mode.
			if (debugMode || toolNames[i] != "EditPermission") {
				// Joint and Robe are offered only when editing armor. For a weapon they are
				// dropped, and every later option shifts down one index.
				if (curItemType == ItemType.Armor || (toolNames[i] != "Joint" && toolNames[i] != "Robe")) {
					tools.Add(toolNames[i]);
					// Each label is looked up by key, e.g. Add gives the key
					// "<ItemCreator_Tool_Add>".
					string keyString = "<ItemCreator_Tool_" + toolNames[i] + ">";
					string localisedString = LanguageDatabase.instance.GetStringFromKey(keyString);
					toolOptions.Add(new TMP_Dropdown.OptionData(localisedString));
				}
			}
		}
		toolDropdown.options = toolOptions;
		curTool = Tool.Add;
		// The dropdown index is set from the enum value, and SetTool then reads the selected entry
		// back through the tools list.
		toolDropdown.value = (int)curTool;
		SetTool();

		// Makes sure that the voxel primitive isn't being drawn by a ray out of scope of the button UI
		isEditingText = false;

		// Reset Camera
		ResetCamera();
		

		// Initialize the character
		character = (Instantiate(Resources.Load("Armatures/" + armatureName)) as GameObject).transform;
		// The clone is renamed to the armature name, which drops the "(Clone)" suffix Unity
		// appends to instantiated objects.
		character.name = armatureName;
		character.parent = transform.Find("Character");
		// The armature is expected to be the first child of the loaded prefab, with the bone
		// hierarchy under its own first child.
		armature = character.GetChild(0);

		// Grab all bones of character's armature
		Rigidbody[] boneRigidbodies = armature.GetChild(0).GetComponentsInChildren<Rigidbody>();
		// A bone is any transform in that hierarchy carrying a Rigidbody. The
		// GetComponentsInChildren order fixes the bone indices used by the bone dropdown and
		// curBoneIndex.
		bones = new Transform[boneRigidbodies.Length];
		for (int i = 0; i < boneRigidbodies.Length; i++) bones[i] = boneRigidbodies[i].transform;

		// Bone meshes are created only after the bones array exists.
		createBoneMeshes();
		
		// Create bone options
		boneOptions = new List<TMP_Dropdown.OptionData>(bones.Length);
		for (int i = 0; i < bones.Length; i++) {
			// E.g. armature "Human" and bone "Head" give the key "<BodyPart_Human_Head>".
			string keyString = string.Format("<BodyPart_{0}_{1}>", armatureName, bones[i].name); // Armature name is the prefix
			string localisedString = LanguageDatabase.instance.GetStringFromKey(keyString);
			boneOptions.Add(new TMP_Dropdown.OptionData(localisedString));
		}
		boneDropdown.options = boneOptions;
		// Selecting the first bone without notify avoids firing the dropdown's change handler
		// while setup is still running. The layer is then set explicitly.
		boneDropdown.SetValueWithoutNotify(0);
		curLayerIndex = 0;
		SetLayer();

		// Show all layers by default
		showAllLayers = true;
		// Assigning isOn, unlike SetIsOnWithoutNotify, runs the toggle's change listeners.
		currentPanelTransform.Find("ShowAllLayers_Toggle").GetComponent<Toggle>().isOn = showAllLayers;

		// Turn off symmetry and set current editing state to true
		disableVoxelSymmetry();

        // Calculate joint normals for 'Move' tool input checking purposes
        calculateJointNormals();

        // Reset Name validation
        GameObject nameInput = currentStepTransform.Find("Filename_Input").gameObject;
        // The filename input is looked up under the current step, so its validation state matches
        // the editor being opened.
        ValidateItemName(nameInput);

        // Drawing is enabled only once setup has finished.
        editing = true;
	}

	public void ReturnToMainMenu() {
		// Scene loading goes through the info UI controller rather than straight through the
		// SceneManager.
		InfoUIControl.instance.LoadScene("MainMenu");
	}

    /// <summary>
    /// Rebuilds only the tool dropdown's entries so EditPermission appears or disappears. The
    /// selected index and curTool are left as they are.
    /// </summary>
    public void ToggleDebugMode(GameObject uiObject) {
        // The new mode is read from the toggle that raised the event.
        debugMode = uiObject.GetComponent<Toggle>().isOn;

        // Reset the dropdown entries for the tool
        // Initialize UI
        Transform editorUITransform = null;
        // The editor canvas is resolved the same way as in Initialize.
        if (curItemType == ItemType.Armor) editorUITransform = GameObject.Find("UI/Canvas/Armor_Editor").transform;
        else if (curItemType == ItemType.Weapon) editorUITransform = GameObject.Find("UI/Canvas/Weapon_Editor").transform;
        toolDropdown = editorUITransform.Find("Panels/Draw/Tool Dropdown").GetComponent<TMP_Dropdown>();

        // The filter below matches Initialize's, so the same tools appear in both places.
        string[] toolNames = Enum.GetNames(typeof(Tool));
        string keyString, localisedString;
        tools = new List<string>();
        List<TMP_Dropdown.OptionData> toolOptions = new List<TMP_Dropdown.OptionData>(toolNames.Length);

        // tools is rebuilt with the options, as in Initialize, so SetTool's index lines up.
        for (int i = 0; i < toolNames.Length; i++) {
            if (debugMode || toolNames[i] != "EditPermission") {
                if (curItemType == ItemType.Armor || (toolNames[i] != "Joint" && toolNames[i] != "Robe")) {
                    tools.Add(toolNames[i]);
                    keyString = "<ItemCreator_Tool_" + toolNames[i] + ">";
                    localisedString = LanguageDatabase.instance.GetStringFromKey(keyString);
                    toolOptions.Add(new TMP_Dropdown.OptionData(localisedString));
                }
            }
        }
        toolDropdown.options = toolOptions;
    }

    /// <summary>
    /// Flips the reset confirmation popup between shown and hidden.
    /// </summary>
    public void ToggleResetItemCreatorPopup() {
        GameObject popup = GameObject.Find("UI/Canvas/ResetItemCreator_Popup");
        popup.SetActive(!popup.activeSelf);
        // popupActive mirrors the popup's visibility so other code can tell whether it is open.
        popupActive = popup.activeSelf;
    }

	/// <summary>
	/// Returns to the startup screen and drops everything Initialize and Load built, so the next
	/// Edit call starts from a blank state.
	/// </summary>
	public void ResetItemCreator() {
        // Editing is switched off first so no drawing input lands on the character while it is
        // being torn down.
        editing = false;
        ResetCamera();

        GameObject.Find("UI/Canvas/Startup").SetActive(true);
		GameObject.Find("UI/Canvas/Armor_Editor").SetActive(false);
		GameObject.Find("UI/Canvas/Weapon_Editor").SetActive(false);

		// The step and panel references now point at the startup canvas, since both editor
		// canvases are hidden.
		currentStepTransform = GameObject.Find("UI/Canvas/Startup").transform;
		currentPanelTransform = currentStepTransform.Find("Panels/Draw");

        transform.Find("HandleA").gameObject.SetActive(false);
        transform.Find("HandleB").gameObject.SetActive(false);

		// The character may already be null if no item was opened, so it is destroyed only when
		// present.
		if (character != null) Destroy(character.gameObject);
		character = null;
		armature = null;
		bones = null;
		curBoneIndex = 0;
		curLayerIndex = 0;
		curItemTraitIndex = 0;
		curTool = Tool.Add;
		itemProject = null;
		// history is set to null here and recreated by the next Initialize.
		history = null;
		curHistoryIndex = 0;
	}

	/// <summary>
	/// Opens a blank armor project. Initialize runs before the editor canvas is activated and
	/// before Load, so the character and bones exist when the project is loaded.
	/// </summary>
	public void EditNewArmor() {
		curItemType = ItemType.Armor;
		currentStepTransform = GameObject.Find("UI/Canvas/Armor_Editor").transform;
		currentPanelTransform = currentStepTransform.Find("Panels/Draw");

		Initialize();

		GameObject.Find("UI/Canvas/Startup").SetActive(false);
		GameObject.Find("UI/Canvas/Armor_Editor").SetActive(true);
		
		// The item type is applied again through SetItemType, the path that adds the weapon bone
		// for weapons.
		SetItemType(ItemType.Armor);
		filename = "New Armor";
		// Load's second argument is true only on this new-item path.
		Load(false, true);

        // Trait menus are built after Load, so they reflect the loaded project.
        generateItemTraitMenu();
        generateSelectedItemTraits();
        // Opening the Draw panel runs its setup, including SetTool and showing only the current
        // bone.
        SwitchPanel(currentStepTransform.Find("Panel_Buttons/Draw").gameObject);

		LoadFilename();
		// The bone and layer are set after the panel switch, so the dropdowns and visible meshes
		// match the loaded data.
		SetBone();
		SetLayer();
		// Set last, so no drawing happens while the setup steps above are running.
		editing = true;
	}

	/// <summary>
	/// The item list's parent object name selects the editor. Anything not under "Armor" is opened
	/// as a weapon.
	/// </summary>
	public void EditItem(GameObject uiObject) {
		ItemType itemType = (uiObject.transform.parent.name == "Armor") ? ItemType.Armor : ItemType.Weapon;
		if (itemType == ItemType.Armor) EditArmor(uiObject);
		else if (itemType == ItemType.Weapon) EditWeapon(uiObject);
	}


	public void EditArmor() { EditArmor(null); }
	/// <summary>
	/// Opens an existing armor from a clicked list entry, whose ItemInfo supplies the display name
	/// and unique name.
	/// </summary>
	public void EditArmor(GameObject uiObject) {
		curItemType = ItemType.Armor;
		currentStepTransform = GameObject.Find("UI/Canvas/Armor_Editor").transform;
		currentPanelTransform = currentStepTransform.Find("Panels/Draw");
		Initialize();

		GameObject.Find("UI/Canvas/Startup").SetActive(false);
		GameObject.Find("UI/Canvas/Armor_Editor").SetActive(true);

		// An entry counts as a default item when neither its custom icon nor its workshop icon is
		// showing. This is read before Load, from the list entry's icons.
		bool uiObjectIsDefault = !uiObject.transform.Find("CustomItem_Icon").gameObject.activeSelf && !uiObject.transform.Find("WorkshopItem_Icon").gameObject.activeSelf;

		SetItemType(ItemType.Armor);
		filename = uiObject.GetComponent<ItemInfo>().itemName;
		uniqueFilename = uiObject.GetComponent<ItemInfo>().uniqueName;
		// Load is called after both filename and uniqueFilename are set, since the project is
		// loaded by those values.
		Load(false);

        generateItemTraitMenu();
        generateSelectedItemTraits();
        SwitchPanel(currentStepTransform.Find("Panel_Buttons/Draw").gameObject);

		LoadFilename();
		SetBone();
		SetLayer();

        // Show default voxels by default
        currentPanelTransform.Find("ShowDefaultVoxels_Toggle").GetComponent<Toggle>().SetIsOnWithoutNotify(true);
        // The toggle is set without notify, then its handler is called directly so the visibility
        // is applied once.
        ToggleDefaultVoxelVisibility(currentPanelTransform.Find("ShowDefaultVoxels_Toggle").gameObject);

        // E.g. a default item named "Helmet" is renamed "Copy of Helmet", and the input field is
        // refreshed through LoadFilename.
        if (uiObjectIsDefault) {
			// Default items are edited as a copy
            filename = "Copy of " + filename;
            LoadFilename();
		}

		editing = true;
	}

	public void EditWeapon() { EditWeapon(null); }
	/// <summary>
	/// Opens an existing weapon in two loads: first the "No Armor" armor state, then the weapon
	/// itself.
	/// </summary>
	public void EditWeapon(GameObject uiObject) {
        // Start with No Armor state, then begin state traversal to applied armour if applicable
        showDefaultVoxels = true;

        // Initialize runs with the Weapon type, so the tool list leaves out Joint and Robe.
        curItemType = ItemType.Weapon;
		currentStepTransform = GameObject.Find("UI/Canvas/Weapon_Editor").transform;
		currentPanelTransform = currentStepTransform.Find("Panels/Draw");

		Initialize();

		GameObject.Find("UI/Canvas/Startup").SetActive(false);
		GameObject.Find("UI/Canvas/Weapon_Editor").SetActive(true);

		// Load in No Armor state, to prepare for state traversal
        SetItemType(ItemType.Armor);
		filename = "No Armor";
        uniqueFilename = filename;
        Load(false);

        bool uiObjectIsDefault = !uiObject.transform.Find("CustomItem_Icon").gameObject.activeSelf && !uiObject.transform.Find("WorkshopItem_Icon").gameObject.activeSelf;

        // Switching back to Weapon calls addWeaponBone before the weapon project is loaded.
        SetItemType(ItemType.Weapon);
		filename = uiObject.GetComponent<ItemInfo>().itemName;
        uniqueFilename = uiObject.GetComponent<ItemInfo>().uniqueName;
        Load(false);

        generateItemTraitMenu();
        generateSelectedItemTraits();
        SwitchPanel(currentStepTransform.Find("Panel_Buttons/Draw").gameObject);

        // From here the steps match EditArmor: filename, bone, layer, then the copy rename for
        // default items.
        LoadFilename();
		SetBone();
		SetLayer();

        if (uiObjectIsDefault) {
            // Default items are edited as a copy
            filename = "Copy of " + filename;
            LoadFilename();
        }

        editing = true;
	}

    /// <summary>
    /// Re-runs the current panel's setup. It finds the panel's button by name, because SwitchPanel
    /// expects a button object.
    /// </summary>
    private void reloadCurrentPanel() {
        GameObject panelButton = currentPanelTransform.parent.parent.Find("Panel_Buttons/" + currentPanelTransform.name).gameObject;
        SwitchPanel(panelButton);
    }

    public void SwitchPanel(string panelName) {
        // currentPanelTransform.parent.parent is the step's root, so this finds the button named
        // after the panel, e.g. "Panel_Buttons/Stats".
        GameObject panelButton = currentPanelTransform.parent.parent.Find("Panel_Buttons/" + panelName).gameObject;
        SwitchPanel(panelButton);
    }

    /// <summary>
    /// Shows the panel whose name matches the clicked button and hides the rest. It then runs that
    /// panel's setup for the current item type.
    /// </summary>
    public void SwitchPanel(GameObject uiObject) {
		Transform panelButtons = uiObject.transform.parent;
		Transform panels = uiObject.transform.parent.parent.Find("Panels");

		// Panels and their buttons are paired by name. Each child of Panels must have a button of
		// the same name, or the Find calls below return null.
		currentPanelTransform = currentStepTransform.Find("Panels/" + uiObject.name);

		for (int i = 0; i < panels.childCount; i++) {
			GameObject panel = panels.GetChild(i).gameObject;
			if (panel.name == uiObject.name) {
				panels.GetChild(i).gameObject.SetActive(true);
				// The active tab's button is widened from 200 to 240 so it stands out.
				panelButtons.Find(panel.name).GetComponent<RectTransform>().sizeDelta = new Vector2(240, 50);
			} else {
				panels.GetChild(i).gameObject.SetActive(false);
				panelButtons.Find(panel.name).GetComponent<RectTransform>().sizeDelta = new Vector2(200, 50);
			}
		}

		// Each panel case sets editing, resets or loads the joint rotations, and picks which bones
		// are shown. Only Draw keeps editing on.
		if (curItemType == ItemType.Armor) {
			ArmorProject curItemProject = (ArmorProject)itemProject;
			switch (uiObject.name) {
				case "Draw":
					editing = true;
					ResetJointRotations();
					showCurBoneOnly();
					transform.Find("HandleA").gameObject.SetActive(false);
					transform.Find("HandleB").gameObject.SetActive(false);
					SetTool();
					break;
				case "Stats":
					editing = false;
					ResetJointRotations();
					showAllBones();
					// Assigning Slider.value runs the slider's change listeners with the project's
					// stored stats.
					currentPanelTransform.Find("BasicStats/Health").GetComponent<Slider>().value = itemProject.stats.maxHealth;
					currentPanelTransform.Find("BasicStats/Mass").GetComponent<Slider>().value = itemProject.stats.mass;
					currentPanelTransform.Find("BasicStats/MeleeDamage").GetComponent<Slider>().value = itemProject.stats.meleeDamage;
					// Armor has no ranged stats, so that group is always hidden here.
					currentPanelTransform.Find("RangedStats").gameObject.SetActive(false);
					transform.Find("HandleA").gameObject.SetActive(false);
					transform.Find("HandleB").gameObject.SetActive(false);
					break;
                case "Traits":
                    editing = false;
                    ResetJointRotations();
                    showAllBones();

                    generateSelectedItemTraits();

					transform.Find("HandleA").gameObject.SetActive(false);
					transform.Find("HandleB").gameObject.SetActive(false);
					break;
				default:
					Debug.LogError("ItemCreator panel not found: " + uiObject.name);
					break;
			}
		} else if (curItemType == ItemType.Weapon) {
			WeaponProject curItemProject = (WeaponProject)itemProject;
			switch (uiObject.name) {
				case "Draw":
					editing = true;
					ResetJointRotations();
					showCurBoneOnly();
					transform.Find("HandleA").gameObject.SetActive(false);
					transform.Find("HandleB").gameObject.SetActive(false);
					SetTool();
					break;
				// The weapon type dropdown is rebuilt from the WeaponType enum each time. Option i
				// therefore matches enum value i, which the cast on weaponType depends on.
				case "Weapon":
					editing = false;
					ResetJointRotations();
					showAllBones();

					TMP_Dropdown weaponDropdown = currentPanelTransform.Find("WeaponType_Dropdown").GetComponent<TMP_Dropdown>();
					List<TMP_Dropdown.OptionData> weaponOptions = new List<TMP_Dropdown.OptionData>();
					string[] weaponNames = Enum.GetNames(typeof(WeaponType));
					for (int i = 0; i < weaponNames.Length; i++) {
						string keyString = "<WeaponType_" + weaponNames[i] + ">";
						string localisedString = LanguageDatabase.instance.GetStringFromKey(keyString);
						weaponOptions.Add(new TMP_Dropdown.OptionData(localisedString));
					}
					weaponDropdown.options = weaponOptions;

					currentPanelTransform.Find("WeaponTrail_Toggle").GetComponent<Toggle>().SetIsOnWithoutNotify(curItemProject.showWeaponTrail);
					currentPanelTransform.Find("WeaponType_Dropdown").GetComponent<TMP_Dropdown>().SetValueWithoutNotify((int)curItemProject.weaponType);
					// The trail settings are interactive only while the trail is shown.
					toggleCanvasGroup(currentPanelTransform.Find("WeaponTrail_Settings").GetComponent<CanvasGroup>(), curItemProject.showWeaponTrail);

					Transform trailStartPos = currentPanelTransform.Find("WeaponTrail_Settings/HandleStartPos");
					// Positions are shown rounded, e.g. x = 2.6 appears as "3". The stored vector
					// keeps its fractional value.
					trailStartPos.Find("PosX").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.trailStartPos.x).ToString();
					trailStartPos.Find("PosY").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.trailStartPos.y).ToString();
					trailStartPos.Find("PosZ").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.trailStartPos.z).ToString();

					Transform trailEndPos = currentPanelTransform.Find("WeaponTrail_Settings/HandleEndPos");
					trailEndPos.Find("PosX").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.trailEndPos.x).ToString();
					trailEndPos.Find("PosY").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.trailEndPos.y).ToString();
					trailEndPos.Find("PosZ").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.trailEndPos.z).ToString();

					// The two scene handles mark the trail's start and end and are visible only
					// when the trail is on.
					transform.Find("HandleA").position = curItemProject.trailStartPos;
					transform.Find("HandleB").position = curItemProject.trailEndPos;
					transform.Find("HandleA").gameObject.SetActive(curItemProject.showWeaponTrail);
					transform.Find("HandleB").gameObject.SetActive(curItemProject.showWeaponTrail);
					break;
				case "JointLimits":
					editing = false;
                    // This panel loads the stored joint rotations instead of resetting them, so
                    // the limits being edited are visible.
                    LoadJointRotations();
					showAllBones();
					// The left arm settings are enabled only for two-handed weapons.
					toggleCanvasGroup(currentPanelTransform.Find("Arm_L").GetComponent<CanvasGroup>(), curItemProject.isTwoHanded);

					transform.Find("HandleA").gameObject.SetActive(false);
					transform.Find("HandleB").gameObject.SetActive(false);
					break;
				case "Projectile":
					editing = false;

					TMP_Dropdown projectileDropdown = currentPanelTransform.Find("Projectile_Settings/ProjectileType_Dropdown").GetComponent<TMP_Dropdown>();
					List<TMP_Dropdown.OptionData> projectileOptions = new List<TMP_Dropdown.OptionData>();
					string[] projectileNames = Enum.GetNames(typeof(ProjectileType));
					for (int i = 0; i < projectileNames.Length; i++) {
						string keyString = "<ProjectileType_" + projectileNames[i] + ">";
						string localisedString = LanguageDatabase.instance.GetStringFromKey(keyString);
						projectileOptions.Add(new TMP_Dropdown.OptionData(localisedString));
					}
					projectileDropdown.options = projectileOptions;

					TMP_Dropdown firingDropdown = currentPanelTransform.Find("Projectile_Settings/FiringStyle_Dropdown").GetComponent<TMP_Dropdown>();
					List<TMP_Dropdown.OptionData> firingOptions = new List<TMP_Dropdown.OptionData>();
					string[] firingNames = Enum.GetNames(typeof(FiringStyle));
					for (int i = 0; i < firingNames.Length; i++) {
						string keyString = "<FiringStyle_" + firingNames[i] + ">";
						string localisedString = LanguageDatabase.instance.GetStringFromKey(keyString);
						firingOptions.Add(new TMP_Dropdown.OptionData(localisedString));
					}
					firingDropdown.options = firingOptions;
					
					// Bones are hidden after the ranged data loads. Then only a bone named
					// "Projectile", if one exists, is shown on every layer.
					ResetJointRotations();
					LoadRanged();
					hideAllBones();
					int projectileBoneIndex = Array.FindIndex(bones, x => x.name == "Projectile");
					if (projectileBoneIndex > -1) for (int i = 0; i < layerCount; i++) toggleBone(projectileBoneIndex, i, true);

					toggleCanvasGroup(currentPanelTransform.Find("Projectile_Settings").GetComponent<CanvasGroup>(), curItemProject.isRanged);
					currentPanelTransform.Find("Projectile_Settings/HandleStartPos/PosX").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.projectileColliderStartPos.x).ToString();
					currentPanelTransform.Find("Projectile_Settings/HandleStartPos/PosY").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.projectileColliderStartPos.y).ToString();
					currentPanelTransform.Find("Projectile_Settings/HandleStartPos/PosZ").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.projectileColliderStartPos.z).ToString();

					currentPanelTransform.Find("Projectile_Settings/HandleEndPos/PosX").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.projectileColliderEndPos.x).ToString();
					currentPanelTransform.Find("Projectile_Settings/HandleEndPos/PosY").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.projectileColliderEndPos.y).ToString();
					currentPanelTransform.Find("Projectile_Settings/HandleEndPos/PosZ").GetComponent<TMP_InputField>().text = Mathf.RoundToInt(curItemProject.projectileColliderEndPos.z).ToString();

					// Here the handles mark the projectile collider's start and end, and are shown
					// only for ranged weapons.
					transform.Find("HandleA").position = curItemProject.projectileColliderStartPos;
					transform.Find("HandleB").position = curItemProject.projectileColliderEndPos;
					transform.Find("HandleA").gameObject.SetActive(curItemProject.isRanged);
					transform.Find("HandleB").gameObject.SetActive(curItemProject.isRanged);

					Transform firingDirTransform = currentPanelTransform.Find("Projectile_Settings/FiringDirection");
					Vector3 firingDirection = curItemProject.firingDirection;
					// The axis is the first component whose absolute value is about 1, checking x
					// then y, with z as the fallback. E.g. (0, -1, 0) gives axis 1.
					int axis = Mathf.Approximately(Mathf.Abs(firingDirection.x), 1f) ? 0 : Mathf.Approximately(Mathf.Abs(firingDirection.y), 1f) ? 1 : 2;
					// invDir is 1 for a positive direction and 0 otherwise.
					int invDir = firingDirection[axis] > 0f ? 1 : 0;
					// Each axis has two toggles, negative then positive, after a first child that
					// this index skips. E.g. (0, -1, 0) selects child 3 and (0, 0, 1) selects
					// child 6.
					firingDirTransform.GetChild(axis * 2 + invDir + 1).GetComponent<Toggle>().SetIsOnWithoutNotify(true);
                    break;
				case "Stats":
					editing = false;
					ResetJointRotations();
					showAllBones();

					// Weapons have no editable health. The group is disabled and its slider pinned
					// to 1.
					toggleCanvasGroup(currentPanelTransform.Find("BasicStats/Health").GetComponent<CanvasGroup>(), false);
					currentPanelTransform.Find("BasicStats/Health").GetComponent<Slider>().value = 1f;
					currentPanelTransform.Find("BasicStats/Mass").GetComponent<Slider>().value = itemProject.stats.mass;
					currentPanelTransform.Find("BasicStats/MeleeDamage").GetComponent<Slider>().value = itemProject.stats.meleeDamage;

					// Ranged stats are filled in and shown only for ranged weapons.
					if (curItemType == ItemType.Weapon && ((WeaponProject)itemProject).isRanged) {
						currentPanelTransform.Find("RangedStats/RangedDamage").GetComponent<Slider>().value = itemProject.stats.rangedDamage;
						currentPanelTransform.Find("RangedStats/FiringKnockback").GetComponent<Slider>().value = itemProject.stats.firingKnockback;
						currentPanelTransform.Find("RangedStats/ProjectileSpeed").GetComponent<Slider>().value = itemProject.stats.projectileSpeed;
						currentPanelTransform.Find("RangedStats/ReloadTime").GetComponent<Slider>().value = itemProject.stats.reloadTime;
						currentPanelTransform.Find("RangedStats").gameObject.SetActive(true);
					} else {
						currentPanelTransform.Find("RangedStats").gameObject.SetActive(false);
					}

					transform.Find("HandleA").gameObject.SetActive(false);
					transform.Find("HandleB").gameObject.SetActive(false);
					break;
                case "Traits":
                    editing = false;
                    ResetJointRotations();
                    showAllBones();

                    generateSelectedItemTraits();

                    transform.Find("HandleA").gameObject.SetActive(false);
                    transform.Find("HandleB").gameObject.SetActive(false);
                    break;
				default:
					Debug.LogError("ItemCreator panel not found: " + uiObject.name);
					break;
			}
		}
	}

	public void SetArmature(GameObject uiObject) {
		// The clicked object's name becomes the armature that Initialize loads from
		// Resources/Armatures.
		armatureName = uiObject.name;
		SwitchItemMenu(armatureName);
	}

	public void ResetCamera() {
		// The camera sits 150 units back along its pivot's local z axis. The pivot sits 22 units
		// up, tilted 20 degrees and turned -150 degrees.
		curCamZoom = -150f;
        cam.transform.localPosition = Vector3.forward * curCamZoom;
		camPivot.localPosition = Vector3.up * 22f;
		camPivot.localRotation = Quaternion.Euler(20f, -150f, 0f);
		// The resting pivot position and angles are cached in curPivotPos and curPivotRot.
		curPivotPos = camPivot.localPosition;
		curPivotRot = camPivot.localEulerAngles;
	}

	public void SetIsEditingText(bool newValue) {
		isEditingText = newValue;
	}

	public void SetItemType(ItemType newItemType) {
		curItemType = newItemType;
		// Bones are already built by Initialize, so this is called after it. The weapon bone is
		// added on each call with the Weapon type.
		if (curItemType == ItemType.Weapon) addWeaponBone();
	}

	public void SetTool() {
		// The dropdown index is mapped through the filtered tools list rather than cast straight
		// to Tool, because hidden entries shift the indices.
		curTool = (Tool)Enum.Parse(typeof(Tool), tools[toolDropdown.value]);
		toggleCanvasGroup(jointDropdown.GetComponent<CanvasGroup>(), curTool == Tool.Joint);

		switch (curTool) {
			// Move turns drawing off and places a handle at the current bone's mesh center.
			case Tool.Move:
				editing = false;
				Bounds boneBounds;
				// Meshes are stored bone-major with layerCount entries per bone. E.g. with 3
				// layers, bone 2 layer 1 is mesh 7.
				SkinnedMeshRenderer curMesh = meshes[curBoneIndex * layerCount + curLayerIndex].GetComponent<SkinnedMeshRenderer>();
				if (curMesh.sharedMesh != null) boneBounds = curMesh.sharedMesh.bounds;
				else boneBounds = meshes[curBoneIndex * layerCount].GetComponent<SkinnedMeshRenderer>().sharedMesh.bounds;
				Vector3 boneCenter = boneBounds.center;
				// The center is floored to whole units, e.g. (1.7, -0.2, 3) becomes (1, -1, 3).
				boneCenter = new Vector3(Mathf.Floor(boneCenter.x), Mathf.Floor(boneCenter.y), Mathf.Floor(boneCenter.z));
				transform.Find("HandleA").position = boneCenter;
				transform.Find("HandleB").position = boneCenter;
				// Both handles are positioned, but only HandleA is activated here.
				transform.Find("HandleA").gameObject.SetActive(true);
				break;
			default:
				editing = true;
				transform.Find("HandleA").gameObject.SetActive(false);
				transform.Find("HandleB").gameObject.SetActive(false);
				break;
		}
	}

	/// <summary>
	/// Keeps the current alpha unless resetOpacity is set, which forces it to 255. The incoming
	/// color's own alpha is always discarded.
	/// </summary>
	public void SetColor(Color newColor, bool resetOpacity = false) {
		byte opacity = resetOpacity ? (byte)255 : curColor.a;
		curColor = newColor;
		curColor.a = opacity;
	}

	/// <summary>
	/// Reads curColor's alpha from the Draw panel's opacity slider and writes the value onto the
	/// slider handle's label.
	/// </summary>
	public void SetOpacity(bool resetToZero = false) {
		Slider opacitySlider = currentStepTransform.Find("Panels/Draw/Opacity Slider").GetComponent<Slider>();

        // With the flag set, the slider is moved to 255 without notify before it is read.
        if (resetToZero) opacitySlider.SetValueWithoutNotify(byte.MaxValue);
		// The slider value is rounded to a byte, e.g. 127.6 becomes 128.
		curColor.a = (byte)Mathf.RoundToInt(opacitySlider.value);
		opacitySlider.transform.Find("Handle Slide Area/Handle/Text").GetComponent<TextMeshProUGUI>().text = curColor.a.ToString();
	}
}

/*
 * Builds, in code, the BattleSetup scene's objects that BattleSetupControl looks up by name and
 * path, so the tests can run without the scene's saved objects. Build creates two armature rigs
 * and two cameras. It then makes the UI tree with its setup, edit, options and item-chest
 * branches, and adds the control last, after everything it finds already exists. panelTemplate,
 * itemCard and slider are shared builders for the repeated parts. Panel and Find let the tests
 * reach objects again by roster index or by a path relative to the "UI" root.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the BattleSetup scene's objects that BattleSetupControl finds (UI, cameras, the control with its
/// thumbnail camera).
/// </summary>
public static class BattleSetupScene
{
    /// <summary>
    /// Returns the added BattleSetupControl. Callers run frames afterwards so its startup code can
    /// run against the finished tree.
    /// </summary>
    public static BattleSetupControl Build()
    {
        // Rigs named Human and Dragon; the tests later find one item menu per armature under
        // Item_Menus with these names.
        Rig.Build("Human");
        Rig.Build("Dragon");
        // Starts at 7 so a test can see editing change it; EquipmentEditsTheCharacterBeingEdited
        // expects 5 while a character is edited.
        new GameObject("Main Camera").AddComponent<Camera>().orthographicSize = 7;
        new GameObject("Stage Camera").AddComponent<Camera>();

        // The root's name "UI" is what Find and the lookup of the chest canvas below depend on.
        Transform canvas = SceneBuilder.Child(new GameObject("UI").transform, "Canvas");
        Transform setup = SceneBuilder.Child(canvas, "CharacterSetupMenu");
        SceneBuilder.Child(setup, "Mode_Dropdown", typeof(TMP_Dropdown));
        SceneBuilder.Child(setup, "Stage_Dropdown", typeof(TMP_Dropdown));
        SceneBuilder.Child(setup, "Battle_Button", typeof(CanvasGroup));
        SceneBuilder.Child(setup, "Next_Button").gameObject.SetActive(false);
        // The character panel template is built inside the add button. After two characters
        // remain, the panels folder has three children (two panels plus this button), as
        // RosterAddsSetsAndRemovesCharacters asserts.
        Transform add = SceneBuilder.Child(SceneBuilder.Child(setup, "Character_Panels"), "AddCharacter_Button");
        panelTemplate(add);
        SceneBuilder.Child(add, "AddCharacter_Button");

        Transform edit = SceneBuilder.Child(canvas, "CharacterEditMenu");
        SceneBuilder.Child(edit, "Armature_Label");
        SceneBuilder.Child(edit, "CharacterEditPos");
        SceneBuilder.Child(edit, "Item_Menus");
        Transform menu = SceneBuilder.Child(edit, "Item_Menu_Parent_Template");
        // A single menu template. The tests reach copies of it under Item_Menus/Human and
        // Item_Menus/Dragon, with per-slot grids under Item_Menu/Viewport. Only this item card
        // carries ItemInfo, which the tests read uniqueName from.
        itemCard(SceneBuilder.Child(SceneBuilder.Child(SceneBuilder.Child(menu, "Item_Menu", typeof(ScrollRect)), "Viewport"), "Content"), "Item_Template", typeof(CanvasGroup), typeof(ItemInfo));
        SceneBuilder.Child(SceneBuilder.Child(menu, "Item_Tabs"), "ItemType", typeof(UIObjectData));
        SceneBuilder.Child(menu.Find("Item_Tabs/ItemType"), "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        SceneBuilder.Child(menu, "Loadouts_Button");
        Transform loadoutCard = SceneBuilder.Child(SceneBuilder.Child(SceneBuilder.Child(menu, "Loadout_Menu"), "Viewport"), "Content");
        loadoutCard = SceneBuilder.Child(loadoutCard, "Loadout_Template");
        SceneBuilder.Child(loadoutCard, "Name", typeof(TextMeshProUGUI));
        SceneBuilder.Child(loadoutCard, "ItemList", typeof(TextMeshProUGUI));
        SceneBuilder.Child(loadoutCard, "Thumbnail", typeof(RawImage));
        // The equipped-items card uses the same layout but has no CanvasGroup or ItemInfo.
        itemCard(SceneBuilder.Child(SceneBuilder.Child(edit, "EquippedItems_Menu"), "Item_List"), "Item_Template");
        Transform skin = SceneBuilder.Child(edit, "SkinColor_Menu");
        // One slider per colour channel, 0 to 255 to fit a byte. Setting them to 10, 20 and 30
        // yields skin colour Color32(10, 20, 30, 255) in the tests.
        for (int i = 0; i < 3; i++)
        {
            slider(skin, "Slider" + i, 255).gameObject.AddComponent<SliderControl>();
        }
        Transform popup = SceneBuilder.Child(edit, "SaveLoadout_Popup");
        SceneBuilder.Child(popup, "LoadoutName_Input", typeof(TMP_InputField));
        SceneBuilder.Child(popup, "Save_Button", typeof(CanvasGroup));
        // The popup and the edit menu start hidden, so the setup menu is the only menu shown at
        // start.
        popup.gameObject.SetActive(false);
        edit.gameObject.SetActive(false);

        // Three whole-number sliders from 0 to 10 for the multiplayer settings; the menu itself
        // starts hidden.
        Transform options = SceneBuilder.Child(SceneBuilder.Child(canvas, "MultiplayerOptionsMenu"), "Options");
        slider(options, "TimeLimit_Slider", 10);
        slider(options, "SlowmoMeter_Slider", 10);
        slider(options, "WeaponFreezeMeter_Slider", 10);
        options.parent.gameObject.SetActive(false);

        // GameObject.Find only returns active objects, so this works because the "UI" root made
        // above is still active.
        Transform chestCanvas = SceneBuilder.Child(GameObject.Find("UI").transform, "Canvas_ItemChests");
        Transform chests = SceneBuilder.Child(chestCanvas, "ItemChests");
        // One chest per item category. Its revealed item card starts hidden and is shown only when
        // a chest is opened.
        foreach (string name in new[] { "Weapons1H", "Weapons2H", "HeadArmor", "UpperBodyArmor", "LowerBodyArmor" })
        {
            Transform chest = SceneBuilder.Child(chests, name);
            SceneBuilder.Child(SceneBuilder.Child(chest, "Title"), "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
            SceneBuilder.Child(chest, "Chest");
            itemCard(chest, "Item").gameObject.SetActive(false);
            SceneBuilder.Child(chest, "OpenChestEffect", typeof(ParticleSystem));
        }
        Transform keys = SceneBuilder.Child(chestCanvas, "KeyCount");
        SceneBuilder.Child(keys, "Text", typeof(TextMeshProUGUI));
        SceneBuilder.Child(keys, "Fill");

        GameObject control = new GameObject("BattleSetupControl");
        // The thumbnail camera is a child of the control and renders into a small 8×8 texture with
        // a 24-bit depth buffer. It starts inactive.
        Camera thumbnail = SceneBuilder.Child(control.transform, "Thumbnail Camera", typeof(Camera)).GetComponent<Camera>();
        thumbnail.targetTexture = new RenderTexture(8, 8, 24);
        thumbnail.gameObject.SetActive(false);
        // Added last so that any lookup the control does on start-up finds every object created
        // above.
        return control.AddComponent<BattleSetupControl>();
    }

    /// <summary>
    /// The character panel at roster index i (its sibling index), or a named object under its Buttons_Parent.
    /// </summary>
    public static Transform Panel(int i, string path = null)
    {
        // GetChild(i) uses the sibling order, so after a removal the later panels move down one
        // index.
        Transform panel = GameObject.Find("UI/Canvas/CharacterSetupMenu/Character_Panels").transform.GetChild(i);
        return path == null ? panel : panel.Find("Buttons_Parent/" + path);
    }

    public static GameObject Find(string path)
    {
        // Transform.Find returns null for a missing path, so .gameObject then throws. To check
        // that something is absent, call transform.Find directly, as
        // InitializeBuildsMenusAndRosterPerMode does.
        return GameObject.Find("UI").transform.Find(path).gameObject;
    }

    /// <summary>
    /// Builds the hidden character panel template. The Player, Team and Size buttons each have a
    /// label. Each has a pop-up panel with one child per choice, and the tests pick a choice by the
    /// child's index or name.
    /// </summary>
    private static void panelTemplate(Transform parent)
    {
        Transform panel = SceneBuilder.Child(parent, "Character_Panel_Template");
        SceneBuilder.Child(panel, "CharacterPos");
        Transform buttons = SceneBuilder.Child(panel, "Buttons_Parent");
        SceneBuilder.Child(buttons, "RemoveCharacter_Button", typeof(CanvasGroup));
        SceneBuilder.Child(buttons, "Edit_Button");
        foreach (string name in new[] { "Player_Button", "Team_Button", "Size_Button" })
        {
            SceneBuilder.Child(SceneBuilder.Child(buttons, name, typeof(CanvasGroup), typeof(UIObjectData)), "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        }
        Transform players = SceneBuilder.Child(buttons, "Player_Panel");
        // One child per PlayerNames entry, in enum order, with Computer shown as "CPU". Child 2
        // gives playerNum 2 and the label "P2" in the roster test.
        foreach (string name in Enum.GetNames(typeof(BattleControl.PlayerNames)))
        {
            SceneBuilder.Child(players, name == "Computer" ? "CPU" : name);
        }
        Transform teams = SceneBuilder.Child(buttons, "Team_Panel");
        Color[] colors = { Color.red, Color.blue, Color.green, Color.magenta };
        // Team children are named by casting 0 to 3 to TeamNames, and each label is tinted with
        // the matching colour. After picking child 1, the tests expect the team button to read "B"
        // in Color.blue.
        for (int i = 0; i < colors.Length; i++)
        {
            SceneBuilder.Child(SceneBuilder.Child(teams, ((BattleControl.TeamNames)i).ToString()), "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().color = colors[i];
        }
        Transform sizes = SceneBuilder.Child(buttons, "Size_Panel");
        // Size choices are named by their multiplier. Choosing "4" gives sizeMult 4 and the label
        // "4x".
        foreach (string name in new[] { "1", "2", "4" })
        {
            SceneBuilder.Child(sizes, name);
        }
        // The choice panels and the template all start hidden.
        players.gameObject.SetActive(false);
        teams.gameObject.SetActive(false);
        sizes.gameObject.SetActive(false);
        panel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds an item card with name, thumbnail, two icons and six stat labels under Stats. Any
    /// extra component types are passed through to the card itself. It returns the card so the
    /// caller can hide it.
    /// </summary>
    private static Transform itemCard(Transform parent, string name, params Type[] components)
    {
        Transform card = SceneBuilder.Child(parent, name, components);
        SceneBuilder.Child(card, "Name", typeof(TextMeshProUGUI));
        SceneBuilder.Child(card, "Thumbnail", typeof(RawImage));
        SceneBuilder.Child(card, "CustomItem_Icon");
        SceneBuilder.Child(card, "WorkshopItem_Icon");
        Transform stats = SceneBuilder.Child(card, "Stats");
        foreach (string path in new[] { "BaseStats/Health", "BaseStats/Mass", "BaseStats/MeleeDamage", "BaseStats/RangedDamage", "RangedStats/ProjectileSpeed", "RangedStats/ReloadTime" })
        {
            SceneBuilder.Child(stats, path + "/Text", typeof(TextMeshProUGUI));
        }
        return card;
    }

    /// <summary>
    /// Returns the Slider with its maximum set and wholeNumbers on. It also adds a text label under
    /// Handle Slide Area/Handle.
    /// </summary>
    private static Slider slider(Transform parent, string name, float max)
    {
        Slider slider = SceneBuilder.Child(parent, name, typeof(Slider)).GetComponent<Slider>();
        slider.maxValue = max;
        slider.wholeNumbers = true;
        SceneBuilder.Child(SceneBuilder.Child(SceneBuilder.Child(slider.transform, "Handle Slide Area"), "Handle"), "Text", typeof(TextMeshProUGUI));
        return slider;
    }
}

/*
 * xUnit tests for BattleSetupControl and Loadout. They drive the control through its public UI
 * handlers and check the statics, the UI tree and the files it writes. Each scene test goes
 * through open. open boots the game, sets the battle mode, loads the BattleSetup scene, builds the
 * stages and the BattleSetupScene tree, then runs frames for start-up. Results are read back from
 * the statics, through BattleSetupScene.Panel and Find, or after re-loading progress and settings
 * from disk. The last four tests only boot and exercise Loadout's setters and the static enemy
 * randomizer.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Xunit;

public class BattleSetupTests : GameTest
{
    /// <summary>
    /// xUnit creates a new instance for each test, so this resets the static state that an earlier
    /// test may have left behind.
    /// </summary>
    public BattleSetupTests()
    {
        BattleSetupControl.loadouts = null;
        BattleSetupControl.selectedStage = null;
        BattleControl.battleType = BattleControl.BattleType.TeamBattle;
    }

    /// <summary>
    /// Singleplayer starts with one character; Coop and Multiplayer start with two.
    /// </summary>
    [Theory]
    [InlineData(BattleControl.BattleMode.Singleplayer, 1)]
    [InlineData(BattleControl.BattleMode.Coop, 2)]
    [InlineData(BattleControl.BattleMode.Multiplayer, 2)]
    public void InitializeBuildsMenusAndRosterPerMode(BattleControl.BattleMode mode, int characterCount)
    {
        BattleSetupControl control = open(mode);

        Assert.Equal(2, BattleSetupScene.Find("Canvas/CharacterSetupMenu/Mode_Dropdown").GetComponent<TMP_Dropdown>().options.Count);
        Assert.Equal("Stage_Island", BattleSetupControl.selectedStage);
        Assert.Equal("Stage", StageControl.instance.name);
        // The Human menu has a right-weapon tab and the Dragon menu does not. Absence is checked
        // with transform.Find because BattleSetupScene.Find would throw.
        Assert.NotNull(BattleSetupScene.Find("Canvas/CharacterEditMenu/Item_Menus/Human/Item_Tabs/WeaponR"));
        Assert.Null(BattleSetupScene.Find("Canvas/CharacterEditMenu/Item_Menus").transform.Find("Dragon/Item_Tabs/WeaponR"));
        Assert.Equal(characterCount, control.characters.Count);
        Assert.Equal(characterCount, BattleSetupControl.loadouts.Count);
        for (int i = 0; i < characterCount; i++)
        {
            Assert.Same(control.characters[i].transform, GameObject.Find("Characters").transform.GetChild(i));
        }
        Assert.NotNull(control.characters[0].transform.Find("Meshes"));
        // Item chests and the Battle button are hidden only in Multiplayer.
        Assert.Equal(mode != BattleControl.BattleMode.Multiplayer, BattleSetupScene.Find("Canvas_ItemChests").activeSelf);
        Assert.Equal(mode != BattleControl.BattleMode.Multiplayer, BattleSetupScene.Find("Canvas/CharacterSetupMenu/Battle_Button").activeSelf);
    }

    [Fact]
    public void ModeAndStageDropdownsApplyTheChoice()
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Multiplayer);
        TMP_Dropdown mode = BattleSetupScene.Find("Canvas/CharacterSetupMenu/Mode_Dropdown").GetComponent<TMP_Dropdown>();
        TMP_Dropdown stage = BattleSetupScene.Find("Canvas/CharacterSetupMenu/Stage_Dropdown").GetComponent<TMP_Dropdown>();

        // The dropdown index is set straight from the enum value, so this relies on the options
        // following BattleType order.
        mode.value = (int)BattleControl.BattleType.FreeForAll;
        control.SetMode(mode.gameObject);
        stage.value = StageControl.GetStageList().IndexOf("Stage_Forest");
        control.SetStage(stage.gameObject);

        Assert.Equal(BattleControl.BattleType.FreeForAll, BattleControl.battleType);
        Assert.False(BattleSetupScene.Panel(0, "Team_Button").gameObject.activeSelf);
        Assert.False(BattleSetupScene.Panel(1, "Team_Button").gameObject.activeSelf);
        Assert.Equal("Stage_Forest", BattleSetupControl.selectedStage);
        // Checked to three decimal places; choosing a stage is expected to change the scene's fog
        // density.
        Assert.Equal(0.03f, RenderSettings.fogDensity, 3);
    }

    [Fact]
    public void RosterAddsSetsAndRemovesCharacters()
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Multiplayer);

        // The added character becomes roster index 2, after the two that Multiplayer starts with.
        control.AddCharacter();
        control.SetPlayer(BattleSetupScene.Panel(2, "Player_Panel").GetChild(2).gameObject);
        control.SetTeam(BattleSetupScene.Panel(2, "Team_Panel").GetChild(1).gameObject);
        control.SetSize(BattleSetupScene.Panel(2, "Size_Panel/4").gameObject);
        control.RemoveCharacter(BattleSetupScene.Panel(0, "RemoveCharacter_Button").gameObject);
        // A frame is run so that any removal done with Unity's Destroy, which waits until the end
        // of the frame, has taken effect.
        EngineLoop.Frame();

        Assert.Equal(2, control.characters.Count);
        // Removing index 0 moves the added character to index 1, so its loadout shows the choices
        // made above: player 2, team 1, size 4.
        Assert.Equal(new[] { 2, 1, 4 }, new[] { BattleSetupControl.loadouts[1].playerNum, BattleSetupControl.loadouts[1].teamNum, BattleSetupControl.loadouts[1].sizeMult });
        Assert.Equal("P2", text(BattleSetupScene.Panel(1, "Player_Button/Text")));
        Assert.Equal("B", text(BattleSetupScene.Panel(1, "Team_Button/Text")));
        Assert.Equal(Color.blue, BattleSetupScene.Panel(1, "Team_Button/Text").GetComponent<TextMeshProUGUI>().color);
        Assert.Equal("4x", text(BattleSetupScene.Panel(1, "Size_Button/Text")));
        Assert.Same(control.characters[1].loadout, BattleSetupControl.loadouts[1]);
        // Two panels plus the add button.
        Assert.Equal(3, GameObject.Find("UI/Canvas/CharacterSetupMenu/Character_Panels").transform.childCount);
    }

    /// <summary>
    /// Cases are mode, expected playerNum and teamNum of the second character, and the labels shown
    /// for them.
    /// </summary>
    [Theory]
    [InlineData(BattleControl.BattleMode.Multiplayer, 0, 1, "CPU", "B")]
    [InlineData(BattleControl.BattleMode.Coop, 2, 0, "P2", "R")]
    public void SecondCharacterDefaultsPerMode(BattleControl.BattleMode mode, int player, int team, string playerLabel, string teamLabel)
    {
        open(mode);

        Loadout second = BattleSetupControl.loadouts[1];
        Assert.Equal(new[] { player, team }, new[] { second.playerNum, second.teamNum });
        Assert.Equal(new[] { playerLabel, teamLabel }, new[] { text(BattleSetupScene.Panel(1, "Player_Button/Text")), text(BattleSetupScene.Panel(1, "Team_Button/Text")) });
    }

    [Fact]
    public void EquipmentEditsTheCharacterBeingEdited()
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Multiplayer);
        Transform menu = BattleSetupScene.Find("Canvas/CharacterEditMenu/Item_Menus/Human").transform;
        Transform skinMenu = BattleSetupScene.Find("Canvas/CharacterEditMenu/SkinColor_Menu").transform;

        // Edits character 1. Equipping the two-handed Claymore and then the Sword in the left hand
        // leaves the right hand empty, and removing the head item leaves "No Armor".
        control.EditCharacter(BattleSetupScene.Panel(1, "Edit_Button").gameObject);
        equip(control, menu, "WeaponR", "Paladin's Claymore");
        equip(control, menu, "WeaponL", "Paladin's Sword");
        equip(control, menu, "Head", "Paladin's Armor");
        EngineLoop.Frame();
        control.RemoveItem(BattleSetupScene.Find("Canvas/CharacterEditMenu/EquippedItems_Menu/Item_List/Head"));
        for (int i = 0; i < 3; i++)
        {
            skinMenu.GetChild(i).GetComponent<Slider>().value = 10 * (i + 1);
        }
        control.SetSkinColorFromSliders(skinMenu.gameObject);
        control.RotateCharacter(1);
        // RotateCharacter(1) runs for three frames before it is stopped. The check below only
        // needs the angle to have moved away from 150 degrees.
        EngineLoop.RunFrames(3);
        control.RotateCharacter(0);
        EngineLoop.Frame();

        Loadout loadout = BattleSetupControl.loadouts[1];
        Assert.Equal(new[] { "No Armor", null, "Paladin's Sword" }, new[] { loadout.headArmor, loadout.weaponR, loadout.weaponL });
        Assert.Equal(new Color32(10, 20, 30, 255), loadout.skinColor);
        Transform equipped = BattleSetupScene.Find("Canvas/CharacterEditMenu/EquippedItems_Menu/Item_List").transform;
        // Index 0 is skipped as the template. WeaponR has no card because the right hand is empty.
        Assert.Equal(new[] { "Head", "UpperBody", "LowerBody", "WeaponL" }, childNames(equipped, 1));
        Assert.Equal("No Armor", text(equipped.Find("Head/Name")));
        Assert.False(control.characters[0].gameObject.activeSelf);
        Assert.Equal(5, GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize);
        Assert.NotEqual(150f, control.characters[1].transform.eulerAngles.y, 1);

        // Switching to Dragon renames the character and clears the left weapon. It shows Dragon's
        // item menu and hides Human's.
        control.SetArmature(new GameObject("Dragon"));
        Assert.Equal("Dragon", control.characters[1].name);
        Assert.Null(loadout.weaponL);
        Assert.True(BattleSetupScene.Find("Canvas/CharacterEditMenu/Item_Menus/Dragon").activeSelf);
        Assert.False(menu.gameObject.activeSelf);

        control.StopEditingCharacter();
        Assert.True(control.characters[0].gameObject.activeSelf);
        Assert.True(BattleSetupScene.Find("Canvas/CharacterSetupMenu").activeSelf);
        Assert.False(BattleSetupScene.Find("Canvas/CharacterEditMenu").activeSelf);
        // Stopping the edit brings the rotation back to 150 degrees and shows the other character
        // again.
        Assert.Equal(150f, control.characters[1].transform.eulerAngles.y, 1);
    }

    [Fact]
    public void SetArmatureOpensTheFirstTabOfTheChosenArmaturesMenu()
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Multiplayer);
        Transform dragonTabs = BattleSetupScene.Find("Canvas/CharacterEditMenu/Item_Menus/Dragon/Item_Tabs").transform;
        control.EditCharacter(BattleSetupScene.Panel(0, "Edit_Button").gameObject);
        // Tab 1 is opened first so that the width checked on tab 0 shows SetArmature switched to
        // the first tab.
        control.SwitchItemTab(dragonTabs.GetChild(1).gameObject);

        control.SetArmature(new GameObject("Dragon"));

        Assert.Equal(170f, dragonTabs.GetChild(0).GetComponent<RectTransform>().sizeDelta.x);
    }

    [Fact]
    public void StopEditingOutsideMultiplayerSavesTheLoadoutToProgress()
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Singleplayer);
        control.EditCharacter(BattleSetupScene.Panel(0, "Edit_Button").gameObject);
        equip(control, BattleSetupScene.Find("Canvas/CharacterEditMenu/Item_Menus/Human").transform, "Head", "Paladin's Armor");

        control.StopEditingCharacter();
        // Progress is re-read from disk, so the assertion checks what was saved rather than what
        // is held in memory.
        GameProgressControl.LoadProgress();

        Assert.Equal("Paladin's Armor", GameProgressControl.gameProgress.singleplayerLoadout.headArmor);
        Assert.True(BattleSetupScene.Find("Canvas_ItemChests").activeSelf);
    }

    [Fact]
    public void RandomizeCurrentCharacterUsesOnlyUnlockedItems()
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Singleplayer);
        control.EditCharacter(BattleSetupScene.Panel(0, "Edit_Button").gameObject);

        // Thirty draws, because the choice is random. isUnlocked is indexed by armor slot: 0 head,
        // 1 upper body, 2 lower body.
        for (int i = 0; i < 30; i++)
        {
            control.RandomizeCurrentCharacterLoadout();
            Loadout loadout = BattleSetupControl.loadouts[0];
            string[] armor = { loadout.headArmor, loadout.upperBodyArmor, loadout.lowerBodyArmor };
            for (int slot = 0; slot < 3; slot++)
            {
                Assert.True(armor[slot] != "No Armor" && ItemDatabase.instance.armorDictionary["Human"][armor[slot]].isUnlocked[slot]);
            }
            Weapon weaponR = ItemDatabase.instance.weaponDictionary["Human"][loadout.weaponR];
            Assert.True(weaponR.isUnlocked[0]);
            // The left hand is empty exactly when the right weapon is two-handed.
            Assert.Equal(weaponR.isTwoHanded, loadout.weaponL == null);
            Assert.True(loadout.weaponL == null || ItemDatabase.instance.weaponDictionary["Human"][loadout.weaponL].isUnlocked[0]);
        }
    }

    [Fact]
    public void SaveLoadoutWritesFileListsAndLoadsIt()
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Singleplayer);
        Transform menu = BattleSetupScene.Find("Canvas/CharacterEditMenu/Item_Menus/Human").transform;
        TMP_InputField input = BattleSetupScene.Find("Canvas/CharacterEditMenu/SaveLoadout_Popup/LoadoutName_Input").GetComponent<TMP_InputField>();
        control.EditCharacter(BattleSetupScene.Panel(0, "Edit_Button").gameObject);
        equip(control, menu, "WeaponR", "Paladin's Claymore");
        equip(control, menu, "Head", "Paladin's Armor");

        control.ToggleSaveLoadoutPopup();
        input.text = "Knight";
        control.ValidateLoadoutName(input.gameObject);
        control.SaveLoadout(input.gameObject);
        EngineLoop.Frame();

        // After saving, the popup is still open and the Save button is still enabled.
        Assert.True(input.transform.parent.gameObject.activeSelf);
        Assert.True(input.transform.parent.Find("Save_Button").GetComponent<CanvasGroup>().interactable);
        // The file's raw text does not contain the item name, yet ImportLoadout reads it back
        // below. Both the item fields and the *Name fields hold the names.
        Assert.DoesNotContain("Paladin's Claymore", File.ReadAllText(Path.Combine(dataFolder, "Loadouts", "Human", "Knight.fh2l")));
        Loadout saved = ItemCreator.ImportLoadout("Human", "Knight", "fh2l");
        Assert.Equal(new[] { "Paladin's Armor", "Paladin's Claymore", "Paladin's Armor", "Paladin's Claymore" }, new[] { saved.headArmor, saved.weaponR, saved.headArmorName, saved.weaponRName });
        // The saved thumbnail must be image bytes that Texture2D.LoadImage accepts.
        Assert.True(new Texture2D(2, 2).LoadImage(saved.thumbnail));

        // The right weapon is removed first, so loading "Knight" is seen to restore it.
        control.RemoveItem(BattleSetupScene.Find("Canvas/CharacterEditMenu/EquippedItems_Menu/Item_List/WeaponR"));
        control.SwitchToLoadoutMenu(menu.Find("Loadouts_Button").gameObject);
        control.LoadLoadout(loadoutCard(menu, "Knight").gameObject);

        Assert.True(menu.Find("Loadout_Menu").gameObject.activeSelf);
        Assert.False(menu.Find("Item_Menu").gameObject.activeSelf);
        Assert.Equal(new[] { "Paladin's Armor", "Paladin's Claymore" }, new[] { BattleSetupControl.loadouts[0].headArmor, BattleSetupControl.loadouts[0].weaponR });
    }

    [Fact]
    public void LoadoutWithADottedNameIsListedAfterARestart()
    {
        // The file is written before open, so the listing is built from disk at start-up. The name
        // keeps its dots up to the final .fh2l.
        Directory.CreateDirectory(Path.Combine(dataFolder, "Loadouts", "Human"));
        File.WriteAllText(Path.Combine(dataFolder, "Loadouts", "Human", "Knight v1.2.fh2l"), ItemCreator.ed(Newtonsoft.Json.JsonConvert.SerializeObject(new Loadout { headArmor = "Paladin's Armor" })));
        BattleSetupControl control = open(BattleControl.BattleMode.Singleplayer);
        control.EditCharacter(BattleSetupScene.Panel(0, "Edit_Button").gameObject);

        control.LoadLoadout(loadoutCard(BattleSetupScene.Find("Canvas/CharacterEditMenu/Item_Menus/Human").transform, "Knight v1.2").gameObject);

        Assert.Equal("Paladin's Armor", BattleSetupControl.loadouts[0].headArmor);
    }

    /// <summary>
    /// An empty name disables the Save button; "Knight 2" enables it.
    /// </summary>
    [Theory]
    [InlineData("", false)]
    [InlineData("Knight 2", true)]
    public void ValidateLoadoutNameTogglesSaveButton(string name, bool valid)
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Singleplayer);
        TMP_InputField input = BattleSetupScene.Find("Canvas/CharacterEditMenu/SaveLoadout_Popup/LoadoutName_Input").GetComponent<TMP_InputField>();

        input.text = name;
        control.ValidateLoadoutName(input.gameObject);

        Assert.Equal(valid, input.transform.parent.Find("Save_Button").GetComponent<CanvasGroup>().interactable);
    }

    /// <summary>
    /// Cases are the file's head and right weapon and what should be applied. Knight's items are
    /// locked at start and Ghost is unknown, so both end up as "No Armor" and null. The skin colour
    /// is applied in every case.
    /// </summary>
    [Theory]
    [InlineData("Paladin's Armor", "Paladin's Claymore", "Paladin's Armor", "Paladin's Claymore")]
    [InlineData("Knight's Armor", "Knight's Hammer", "No Armor", null)]
    [InlineData("Ghost", "Ghost", "No Armor", null)]
    public void LoadLoadoutAppliesOnlyUnlockedKnownItems(string head, string weaponR, string expectedHead, string expectedWeaponR)
    {
        Directory.CreateDirectory(Path.Combine(dataFolder, "Loadouts", "Human"));
        Loadout file = new Loadout { headArmor = head, weaponR = weaponR, skinColor = new Color32(1, 2, 3, 255) };
        File.WriteAllText(Path.Combine(dataFolder, "Loadouts", "Human", "Odd.fh2l"), ItemCreator.ed(Newtonsoft.Json.JsonConvert.SerializeObject(file)));
        BattleSetupControl control = open(BattleControl.BattleMode.Singleplayer);
        Transform menu = BattleSetupScene.Find("Canvas/CharacterEditMenu/Item_Menus/Human").transform;
        control.EditCharacter(BattleSetupScene.Panel(0, "Edit_Button").gameObject);

        control.LoadLoadout(loadoutCard(menu, "Odd").gameObject);

        Loadout loadout = BattleSetupControl.loadouts[0];
        Assert.Equal(new[] { expectedHead, expectedWeaponR }, new[] { loadout.headArmor, loadout.weaponR });
        Assert.Equal(new Color32(1, 2, 3, 255), loadout.skinColor);
        // The loadout card's item list contains a red colour tag exactly when the head item was
        // not applied.
        Assert.Equal(expectedHead == head, !text(loadoutCard(menu, "Odd").Find("ItemList")).Contains("<color=#FF0000>"));
    }

    [Fact]
    public void MultiplayerOptionsShowAndSetTheSettings()
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Multiplayer);
        Transform options = BattleSetupScene.Find("Canvas/MultiplayerOptionsMenu/Options").transform;

        control.GotoMultiplayerOptionsMenu();
        // The sliders open showing 3, 5 and 5, and the characters are hidden while the options are
        // shown.
        Assert.Equal(new[] { 3f, 5f, 5f }, new[] { options.GetChild(0).GetComponent<Slider>().value, options.GetChild(1).GetComponent<Slider>().value, options.GetChild(2).GetComponent<Slider>().value });
        Assert.False(control.characters[0].gameObject.activeSelf);
        options.Find("TimeLimit_Slider").GetComponent<Slider>().value = 7;
        options.Find("SlowmoMeter_Slider").GetComponent<Slider>().value = 2;
        options.Find("WeaponFreezeMeter_Slider").GetComponent<Slider>().value = 9;
        // Each setter reads the value from the slider object passed in.
        control.SetTimeLimit(options.Find("TimeLimit_Slider").gameObject);
        control.SetSlowmoMeter(options.Find("SlowmoMeter_Slider").gameObject);
        control.SetWeaponFreezeMeter(options.Find("WeaponFreezeMeter_Slider").gameObject);
        control.BackToCharacterSetup();

        GameSettings settings = SettingsControl.gameSettings;
        Assert.Equal(new[] { 7, 2, 9 }, new[] { settings.multiplayerTimeLimit, settings.multiplayerSlowmoMeter, settings.multiplayerFreezeWeaponMeter });
        Assert.False(options.parent.gameObject.activeSelf);
        Assert.True(BattleSetupScene.Find("Canvas/CharacterSetupMenu").activeSelf);
        Assert.True(control.characters[0].gameObject.activeSelf);
    }

    [Fact]
    public void OpenItemChestSpendsAKeyToUnlockALockedItem()
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Singleplayer);
        GameObject chest = BattleSetupScene.Find("Canvas_ItemChests/ItemChests/HeadArmor");

        // Opening the head-armor chest reveals Knight's Armor. Closing it shows the chest again
        // and hides the item card.
        control.OpenItemChest(chest);
        Assert.True(chest.transform.Find("Item").gameObject.activeSelf);
        Assert.Equal("Knight's Armor", text(chest.transform.Find("Item/Name")));
        control.CloseItemChest(chest);
        // Editing and running a frame are expected to rebuild the Human head grid so that it
        // includes the newly unlocked armor.
        control.EditCharacter(BattleSetupScene.Panel(0, "Edit_Button").gameObject);
        EngineLoop.Frame();
        GameProgressControl.LoadProgress();

        Assert.True(ItemDatabase.instance.armorDictionary["Human"]["Knight's Armor"].isUnlocked[0]);
        Assert.Contains("Knight's Armor", GameProgressControl.gameProgress.unlockedHeadArmor);
        // One key spent, leaving 9, both in saved progress and on the key counter label.
        Assert.Equal(9, GameProgressControl.gameProgress.keyCount);
        Assert.Equal("9", text(BattleSetupScene.Find("Canvas_ItemChests/KeyCount/Text").transform));
        Assert.True(chest.transform.Find("Chest").gameObject.activeSelf);
        Assert.False(chest.transform.Find("Item").gameObject.activeSelf);
        // The starter armours and the one just unlocked, by name.
        Transform headGrid = BattleSetupScene.Find("Canvas/CharacterEditMenu/Item_Menus/Human/Item_Menu/Viewport/Head").transform;
        string[] names = new string[headGrid.childCount];
        for (int i = 0; i < names.Length; i++)
        {
            names[i] = text(headGrid.GetChild(i).Find("Name"));
        }
        // The head grid lists the starter armours and the one just unlocked, in alphabetical
        // order.
        Assert.Equal(new[] { "Assassin's Armor", "Knight's Armor", "Mage's Armor", "Paladin's Armor", "Ranger's Armor" }, names);
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(3, true)]
    public void OpenItemChestWithoutKeyOrLockedItemSpendsNothing(int keys, bool nothingLocked)
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Singleplayer);
        GameObject chest = BattleSetupScene.Find("Canvas_ItemChests/ItemChests/Weapons1H");
        GameProgressControl.gameProgress.keyCount = keys;
        ItemDatabase.instance.weaponDictionary["Human"]["Knight's Mace"].isUnlocked[0] = nothingLocked;

        control.OpenItemChest(chest);

        Assert.Equal(keys, GameProgressControl.gameProgress.keyCount);
        Assert.Equal(nothingLocked, ItemDatabase.instance.weaponDictionary["Human"]["Knight's Mace"].isUnlocked[0]);
        Assert.DoesNotContain("Knight's Mace", GameProgressControl.gameProgress.unlockedWeapons1H);
        Assert.False(chest.transform.Find("Item").gameObject.activeSelf);
    }

    [Theory]
    [InlineData("Battle")]
    [InlineData("MainMenu")]
    public void BeginBattleAndReturnToMainMenuLoadTheirScene(string scene)
    {
        BattleSetupControl control = open(BattleControl.BattleMode.Singleplayer);
        // Set before leaving the scene. Re-loading settings from a null state below checks that it
        // was written to disk on the way out.
        SettingsControl.gameSettings.multiplayerTimeLimit = 8;

        if (scene == "Battle")
        {
            control.BeginBattle();
        }
        else
        {
            control.ReturnToMainMenu();
        }

        // Waits at most 1000 iterations of EngineLoop for the target scene to become active.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == scene, 1000));
        // The loadouts are kept for the Battle scene and cleared when returning to the main menu.
        Assert.Equal(scene == "Battle", BattleSetupControl.loadouts != null);
        SettingsControl.gameSettings = null;
        SettingsControl.LoadSettings();
        Assert.Equal(8, SettingsControl.gameSettings.multiplayerTimeLimit);
    }

    /// <summary>
    /// Cases: a one-handed weapon keeps the shield. The two-handed Claymore clears the left hand.
    /// An unknown name is refused, leaving the right hand empty and the shield in place.
    /// </summary>
    [Theory]
    [InlineData("Paladin's Sword", "Paladin's Sword", "Paladin's Shield")]
    [InlineData("Paladin's Claymore", "Paladin's Claymore", null)]
    [InlineData("Unknown", null, "Paladin's Shield")]
    public void SetWeaponRRefusesUnknownAndTwoHandedClearsLeftHand(string weaponR, string expectedR, string expectedL)
    {
        Loadout loadout = bootWithWeapons();
        loadout.SetWeaponL("Paladin's Shield");

        loadout.SetWeaponR(weaponR);

        Assert.Equal(expectedR, loadout.GetWeaponR());
        Assert.Equal(expectedL, loadout.GetWeaponL());
    }

    /// <summary>
    /// Cases: a shield beside a one-handed weapon keeps both. A shield beside the Claymore clears
    /// the right hand. An unknown left weapon is refused and the right hand is kept.
    /// </summary>
    [Theory]
    [InlineData("Paladin's Sword", "Paladin's Shield", "Paladin's Sword", "Paladin's Shield")]
    [InlineData("Paladin's Claymore", "Paladin's Shield", null, "Paladin's Shield")]
    [InlineData("Paladin's Claymore", "Unknown", "Paladin's Claymore", null)]
    public void SetWeaponLRefusesUnknownAndClearsTwoHandedRight(string weaponR, string weaponL, string expectedR, string expectedL)
    {
        Loadout loadout = bootWithWeapons();
        loadout.SetWeaponR(weaponR);

        loadout.SetWeaponL(weaponL);

        Assert.Equal(expectedR, loadout.GetWeaponR());
        Assert.Equal(expectedL, loadout.GetWeaponL());
    }

    [Fact]
    public void ArmorSettersTurnUnknownAndWeaponNamesIntoNoArmor()
    {
        Boot();
        Loadout loadout = new Loadout();

        // A weapon name given to an armor setter is treated like an unknown name.
        loadout.SetHeadArmor("Paladin's Armor");
        loadout.SetUpperBodyArmor("Paladin's Sword");
        loadout.SetLowerBodyArmor("Unknown");

        Assert.Equal("Paladin's Armor", loadout.GetHeadArmor());
        Assert.Equal("No Armor", loadout.GetUpperBodyArmor());
        Assert.Equal("No Armor", loadout.GetLowerBodyArmor());
    }

    /// <summary>
    /// Twenty calls with every allow flag off must leave empty armor slots and hands. With every
    /// flag on, the armor and right weapon must be official items.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void EnemyRandomizeHonoursAllowFlags(bool allow)
    {
        Boot();
        Loadout loadout = new Loadout();

        for (int i = 0; i < 20; i++)
        {
            BattleSetupControl.RandomizeSingleplayerEnemyLoadout(loadout, allow, allow, allow, allow, allow, allow);
        }

        foreach (string armor in new[] { loadout.headArmor, loadout.upperBodyArmor, loadout.lowerBodyArmor })
        {
            Assert.Equal(allow, armor != "No Armor" && ItemDatabase.instance.armorDictionary["Human"][armor].isOfficialItem);
        }
        if (allow)
        {
            Assert.True(ItemDatabase.instance.weaponDictionary["Human"][loadout.weaponR].isOfficialItem);
        }
        else
        {
            Assert.Null(loadout.weaponR);
            Assert.Null(loadout.weaponL);
        }
    }

    /// <summary>
    /// Only boots the game data; no scene is built for the Loadout setter tests.
    /// </summary>
    private Loadout bootWithWeapons()
    {
        Boot();
        return new Loadout();
    }

    /// <summary>
    /// Sets the mode before the scene and control exist, so the control can read it on start-up.
    /// The first frame lets LoadScene take effect, since Unity completes it on the next frame. This
    /// way the objects built afterwards belong to the new scene. Two more frames then let the
    /// control finish start-up.
    /// </summary>
    private BattleSetupControl open(BattleControl.BattleMode mode)
    {
        Boot();
        BattleControl.battleMode = mode;
        SceneManager.LoadScene("BattleSetup");
        EngineLoop.Frame();
        StageScene.BuildAll();
        BattleSetupControl control = BattleSetupScene.Build();
        EngineLoop.RunFrames(2);
        return control;
    }

    private static string text(Transform label)
    {
        return label.GetComponent<TextMeshProUGUI>().text;
    }

    /// <summary>
    /// Opens the slot's tab, then clicks every card in that slot's grid whose uniqueName matches.
    /// Inactive cards are included.
    /// </summary>
    private static void equip(BattleSetupControl control, Transform menu, string slot, string item)
    {
        control.SwitchItemTab(menu.Find("Item_Tabs/" + slot).gameObject);
        foreach (ItemInfo card in menu.Find("Item_Menu/Viewport/" + slot).GetComponentsInChildren<ItemInfo>(true))
        {
            if (card.uniqueName == item)
            {
                control.SetItem(card.gameObject);
            }
        }
    }

    /// <summary>
    /// Returns the names of the children from index first onward; the tests pass 1 to skip the
    /// template.
    /// </summary>
    private static string[] childNames(Transform parent, int first)
    {
        string[] names = new string[parent.childCount - first];
        for (int i = first; i < parent.childCount; i++)
        {
            names[i - first] = parent.GetChild(i).name;
        }
        return names;
    }

    /// <summary>
    /// Starts at index 1 to skip the template. It matches on the card's Name label and returns null
    /// when no card matches.
    /// </summary>
    private static Transform loadoutCard(Transform menu, string name)
    {
        Transform content = menu.Find("Loadout_Menu/Viewport/Content");
        for (int i = 1; i < content.childCount; i++)
        {
            if (text(content.GetChild(i).Find("Name")) == name)
            {
                return content.GetChild(i);
            }
        }
        return null;
    }
}

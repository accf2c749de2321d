/*
 * Drives the item editor scene end to end and checks the results in the voxel dictionaries,
 * private editor fields, UI state and files. Each test builds its item data with the scene helpers
 * Project, Box, Voxel and WriteProject, then calls Boot and Open. After that it either calls
 * editor handlers directly or feeds keys, mouse and drags, advancing EngineLoop one frame at a
 * time so the editor's Update reacts. The Plate and Sword fixtures fix the coordinates that most
 * assertions rest on. The constructor clears leftover handle statics and records each logged
 * exception; several tests require that record to be empty when they finish.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static ItemCreatorScene;

public class ItemCreatorTests : GameTest
{
    /// <summary>
    /// Fixture colour for every Plate and Sword voxel. It is also the expected result when painting
    /// is refused and when the eyedropper picks from the Plate.
    /// </summary>
    static readonly Color32 red = new Color32(200, 0, 0, 255);
    /// <summary>
    /// Suffix after '|' in the keys of items that this session saves or exports, such as "Plate
    /// Mk2|" + steamID. Projects written by WriteProject are listed under a "|7" suffix instead.
    /// </summary>
    const string steamID = "76561197960265729";
    /// <summary>
    /// Inclusive corners of the chest block: x -3..2, y 24..35 and z -2..1 give 6 * 12 * 4 = 288
    /// voxels, the base count that many tests add to. Its +z face lies at z = 2, which is where
    /// most drags land.
    /// </summary>
    static readonly Vector3Int chestMin = new Vector3Int(-3, 24, -2), chestMax = new Vector3Int(2, 35, 1);

    /// <summary>
    /// Filled by the log handler below and turned into the failure message of the end-of-test
    /// assertions.
    /// </summary>
    private readonly List<string> exceptions = new List<string>();

    /// <summary>
    /// xUnit builds a new instance for each test, so this cleanup and the handler registration run
    /// before every test body.
    /// </summary>
    public ItemCreatorTests()
    {
        // Statics an earlier test's editor left behind (EngineLoop.Reset destroys objects without OnDisable).
        foreach (string handleEvent in new string[] { "onHandleMove", "onHandleRelease" })
        {
            // Both fields are private statics, so reflection is the only way to reach them.
            // Setting each to null drops all of its subscribers at once.
            typeof(HandleControl).GetField(handleEvent, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        // Only LogType.Exception entries are kept. Condition and stack are joined so a failing
        // assertion shows where the exception was thrown.
        Application.logMessageReceived += (condition, stack, type) => { if (type == LogType.Exception) exceptions.Add(condition + stack); };
    }

    /// <summary>
    /// Changing the dropdown value alone does not switch the tool; SetTool reads the value
    /// afterwards. The cast relies on each Tool value matching its dropdown index.
    /// </summary>
    private static void setTool(ItemCreator editor, ItemCreator.Tool tool)
    {
        UI("Armor_Editor/Panels/Draw/Tool Dropdown").GetComponent<TMP_Dropdown>().value = (int)tool;
        editor.SetTool();
    }

    /// <summary>
    /// Holds the key down for exactly one frame, so the editor sees the shortcut once. Releasing it
    /// afterwards keeps later frames from repeating it.
    /// </summary>
    private static void key(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineLoop.Frame();
        Input.SetKey(key, false);
    }

    /// <summary>
    /// Control goes down before the key and comes up after it, so the single frame sees the full
    /// chord, as in Ctrl+Z.
    /// </summary>
    private static void ctrl(KeyCode key)
    {
        Input.SetKey(KeyCode.LeftControl, true);
        Input.SetKey(key, true);
        EngineLoop.Frame();
        Input.SetKey(key, false);
        Input.SetKey(KeyCode.LeftControl, false);
    }

    /// <summary>
    /// Boots with a custom Human armour "Plate" (a 6x12x4 red block on the Chest) in Addons and opens the editor on it.
    /// </summary>
    private ItemCreator openPlate(VoxelData.EditPermissions permissions = VoxelData.EditPermissions.Full)
    {
        // The permissions argument only reaches the chest voxels. The limb boxes below always use
        // Voxel(red) with its default permissions.
        ArmorProject plate = Project<ArmorProject>("Plate", "Chest", chestMin, chestMax, Voxel(red, permissions));
        // Upper arms: 6x4x4 blocks reaching out along x from the shoulders at x = 4 and x = -4.
        Box(plate, "UpperArm_R", new Vector3Int(4, 32, -2), new Vector3Int(9, 35, 1), Voxel(red));
        // x -10..-5 is the right arm (x 4..9) mirrored by x -> -1 - x, so 4 maps to -5 and 9 maps
        // to -10. This is the pairing that limb symmetry relies on. Each arm holds 6 * 4 * 4 = 96
        // voxels.
        Box(plate, "UpperArm_L", new Vector3Int(-10, 32, -2), new Vector3Int(-5, 35, 1), Voxel(red));
        // Upper legs: 4x9x4 blocks side by side, meeting at x = 0.
        Box(plate, "UpperLeg_R", new Vector3Int(0, 11, -2), new Vector3Int(3, 19, 1), Voxel(red));
        // The legs mirror each other under the same x -> -1 - x map. Their seam is between the
        // columns x = 0 and x = -1.
        Box(plate, "UpperLeg_L", new Vector3Int(-4, 11, -2), new Vector3Int(-1, 19, 1), Voxel(red));
        // Written before Boot so that the boot load lists it as "Plate|7", the key used to find
        // the icon below.
        WriteProject(plate, "Plate");
        Boot();
        ItemCreator editor = Open();
        editor.EditItem(Icon("Human", "Armor", "Plate|7"));
        // One frame lets the editor finish opening before the test sends any input.
        EngineLoop.Frame();
        return editor;
    }

    /// <summary>
    /// SetArmature takes the menu entry's object, shows that armature's item menu and hides the
    /// Human one. SwitchItemTab shows the Weapon viewport and hides Armor.
    /// </summary>
    [Fact]
    public void StartBuildsTheMenusAndSetArmatureSwitchesThem()
    {
        Boot();
        ItemCreator editor = Open();

        Assert.NotNull(UI("Startup/Armature_Menu/Viewport/Content/Dragon"));
        Assert.Equal(LanguageDatabase.instance.GetStringFromKey("<CharacterType_Human>"), UI("Startup/Armature_Menu/Viewport/Content/Human/Name").GetComponent<TextMeshProUGUI>().text);
        Assert.True(UI("Startup/Item_Menus/Human").gameObject.activeSelf);
        Assert.NotNull(Icon("Human", "Armor", "No Armor"));

        editor.SetArmature(UI("Startup/Armature_Menu/Viewport/Content/Dragon").gameObject);
        Assert.True(UI("Startup/Item_Menus/Dragon").gameObject.activeSelf);
        Assert.False(UI("Startup/Item_Menus/Human").gameObject.activeSelf);

        editor.SetArmature(UI("Startup/Armature_Menu/Viewport/Content/Human").gameObject);
        editor.SwitchItemTab(UI("Startup/Item_Menus/Human/Item_Tabs/Weapon").gameObject);
        Assert.True(UI("Startup/Item_Menus/Human/Item_Menu/Viewport/Weapon").gameObject.activeSelf);
        Assert.False(UI("Startup/Item_Menus/Human/Item_Menu/Viewport/Armor").gameObject.activeSelf);
    }

    /// <summary>
    /// 288 counts only the chest block. The 11 mesh children match the 11 mesh entries that the
    /// export test below expects.
    /// </summary>
    [Fact]
    public void EditItemOpensACustomProjectAndACopyOfAnOfficialOne()
    {
        ItemCreator editor = openPlate();

        Assert.True(UI("Armor_Editor").gameObject.activeSelf);
        Assert.Equal("Plate", UI("Armor_Editor/Filename_Input").GetComponent<TMP_InputField>().text);
        Assert.Equal(288, Voxels(editor, "Chest").Count);
        Assert.Equal(11, GameObject.Find("ItemCreator/Character/Human/Meshes").transform.childCount);
    }

    /// <summary>
    /// The loop resets the editor after each armature so the next EditItem starts from the startup
    /// menus. The chest count is read before the drag, so the assertion only needs the one added
    /// voxel at floor(-2.5) = -3, y 30, z 2.
    /// </summary>
    [Fact]
    public void CopyOfTheShippedNoArmorOpensForEachArmatureAndTheAddToolDrawsOnItsBody()
    {
        Boot();
        ItemCreator editor = Open();
        foreach (string armature in new[] { "Human", "Dragon" })
        {
            editor.SetArmature(UI("Startup/Armature_Menu/Viewport/Content/" + armature).gameObject);
            editor.EditItem(Icon(armature, "Armor", "No Armor"));
            EngineLoop.Frame();
            Assert.Equal("Copy of No Armor", UI("Armor_Editor/Filename_Input").GetComponent<TMP_InputField>().text);
            int count = Voxels(editor, "Chest").Count;

            // The body's chest spans z = -2..1: its front face is at z = 2.
            Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-2.5f, 30.5f, 2f));

            Assert.Equal(count + 1, Voxels(editor, "Chest").Count);
            Assert.True(Voxels(editor, "Chest").ContainsKey(new Vector3Int(-3, 30, 2)));
            editor.ResetItemCreator();
            EngineLoop.Frame();
        }
    }

    /// <summary>
    /// The starter list must all be present. Knight's Mace is checked through its CanvasGroup. The
    /// opened copy of Paladin's Sword is expected to hold 14 Weapon_R voxels.
    /// </summary>
    [Fact]
    public void WeaponTabListsTheUnlockedStarterWeaponsAndOpensACopyOfOne()
    {
        Boot();
        ItemCreator editor = Open();
        editor.SwitchItemTab(UI("Startup/Item_Menus/Human/Item_Tabs/Weapon").gameObject);
        foreach (string weapon in new[] { "Paladin's Sword", "Paladin's Shield", "Hunter's Axe", "Assassin's Dagger", "Paladin's Claymore", "Mage's Staff", "Hunter's Bow", "Assassin's Glaive" })
        {
            Assert.NotNull(Icon("Human", "Weapon", weapon));
        }
        // A locked official weapon is listed but can't be opened.
        Assert.False(Icon("Human", "Weapon", "Knight's Mace").GetComponent<CanvasGroup>().interactable);

        editor.EditItem(Icon("Human", "Weapon", "Paladin's Sword"));
        EngineLoop.Frame();

        Assert.True(UI("Weapon_Editor").gameObject.activeSelf);
        Assert.Equal("Copy of Paladin's Sword", UI("Weapon_Editor/Filename_Input").GetComponent<TMP_InputField>().text);
        Assert.Equal(14, Voxels(editor, "Weapon_R").Count);
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
    }

    /// <summary>
    /// The drag corners floor to (-3,30,2) and (-1,31,2), giving 3 * 2 * 1 = 6 new voxels, one
    /// layer in front of the struck face. They take the current colour, which is white before any
    /// colour is picked.
    /// </summary>
    [Fact]
    public void AddToolDrawsTheDraggedBoxInFrontOfTheStruckFace()
    {
        ItemCreator editor = openPlate();

        // The camera looks from +x, +y, +z: the block's +z face is at z = 2.
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-0.5f, 31.5f, 2f));

        Dictionary<Vector3Int, VoxelData> chest = Voxels(editor, "Chest");
        Assert.Equal(288 + 6, chest.Count);
        Assert.True(chest.ContainsKey(new Vector3Int(-3, 30, 2)) && chest.ContainsKey(new Vector3Int(-1, 31, 2)));
        Assert.Equal(new Color32(255, 255, 255, 255), chest[new Vector3Int(-2, 31, 2)].colorData.color);
    }

    /// <summary>
    /// Paint and Delete act on the struck voxel itself at z = 1, not in front of it as Add does.
    /// With Full, paint gives blue at the slider's alpha of 100 and delete removes the voxel. With
    /// PaintOnly, paint gives blue at alpha 255 and delete keeps the voxel but makes it default
    /// again. With None, the voxel stays red and default and survives the delete.
    /// </summary>
    [Theory]
    [InlineData(VoxelData.EditPermissions.Full, false, false)]
    [InlineData(VoxelData.EditPermissions.PaintOnly, true, true)]
    [InlineData(VoxelData.EditPermissions.None, true, false)]
    public void DeleteAndPaintFollowEditPermissions(VoxelData.EditPermissions permissions, bool kept, bool painted)
    {
        ItemCreator editor = openPlate(permissions);
        Vector3Int target = new Vector3Int(-3, 30, 1);
        // Only Full chest voxels start out as non-default; the other two permissions load as
        // default voxels.
        Assert.Equal(permissions != VoxelData.EditPermissions.Full, Voxels(editor, "Chest")[target].IsDefaultVoxel());

        UI("Armor_Editor/Panels/Draw/ColorGradientBox").GetComponent<ColorPickerControl>().PickColor(Color.blue);
        UI("Armor_Editor/Panels/Draw/Opacity Slider").GetComponent<Slider>().value = 100;
        // SetOpacity reads the slider. The value 100 becomes the alpha of Full voxels, while the
        // PaintOnly case still ends at 255.
        editor.SetOpacity();
        setTool(editor, ItemCreator.Tool.Paint);
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-2.5f, 30.5f, 2f));
        VoxelData voxel = Voxels(editor, "Chest")[target];
        // For example, None gives painted = false and is not Full, so the expected colour stays
        // red. Full gives (0,0,255,100).
        Assert.Equal(painted || permissions == VoxelData.EditPermissions.Full ? new Color32(0, 0, 255, (byte)(painted ? 255 : 100)) : red, voxel.colorData.color);
        Assert.Equal(permissions == VoxelData.EditPermissions.None, voxel.IsDefaultVoxel());

        setTool(editor, ItemCreator.Tool.Delete);
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-2.5f, 30.5f, 2f));
        Assert.Equal(kept, Voxels(editor, "Chest").ContainsKey(target));
        // The conditional form lets a removed voxel pass. A kept voxel must be default, which for
        // PaintOnly means delete undid the paint.
        Assert.True(!kept || Voxels(editor, "Chest")[target].IsDefaultVoxel());
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
    }

    /// <summary>
    /// X symmetry maps x -&gt; -1 - x inside the chest, whose range -3..2 maps onto itself, so -3
    /// pairs with 2. Limb symmetry uses the same map across the paired arms, so 6 on UpperArm_R
    /// pairs with -7 on UpperArm_L.
    /// </summary>
    [Fact]
    public void SymmetryMirrorsWithinTheBoneAndOntoThePairedLimb()
    {
        ItemCreator editor = openPlate();

        Transform symmetryX = UI("Armor_Editor/Panels/Draw/VoxelSymmetry_Toggles/X");
        symmetryX.GetComponent<Toggle>().isOn = true;
        // The handler reads the toggle, so isOn is set first. The same order applies when the
        // toggle is turned off below.
        editor.ToggleVoxelSymmetry(symmetryX.gameObject);
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-2.5f, 30.5f, 2f));
        Assert.True(Voxels(editor, "Chest").ContainsKey(new Vector3Int(-3, 30, 2)));
        Assert.True(Voxels(editor, "Chest").ContainsKey(new Vector3Int(2, 30, 2)));

        symmetryX.GetComponent<Toggle>().isOn = false;
        editor.ToggleVoxelSymmetry(symmetryX.gameObject);
        // Index 7 is the bone that the assertions below treat as UpperArm_R.
        UI("Armor_Editor/Panels/Draw/Bone Dropdown").GetComponent<TMP_Dropdown>().value = 7;
        editor.SetBone();
        Transform limb = UI("Armor_Editor/Panels/Draw/LimbSymmetry_Toggle");
        // The limb toggle is asserted interactable once a bone with a mirrored partner is
        // selected.
        Assert.True(limb.GetComponent<CanvasGroup>().interactable);
        limb.GetComponent<Toggle>().isOn = true;
        editor.ToggleLimbSymmetry(limb.gameObject);
        Drag(new Vector3(6.5f, 33.5f, 2f), new Vector3(6.5f, 33.5f, 2f));

        Assert.True(Voxels(editor, "UpperArm_R").ContainsKey(new Vector3Int(6, 33, 2)));
        Assert.True(Voxels(editor, "UpperArm_L").ContainsKey(new Vector3Int(-7, 33, 2)));
        // 97 = the 96 voxels of the left arm box plus the one mirrored voxel.
        Assert.Equal(97, Voxels(editor, "UpperArm_L").Count);
    }

    /// <summary>
    /// a and b are added by the two clicks, and c by the click after the redo. The third undo finds
    /// nothing left and keeps 288. The new edit c clears redo, so the last Ctrl+Y cannot bring b
    /// back: 288 + a + c = 290.
    /// </summary>
    [Fact]
    public void CtrlZAndCtrlYStepThroughHistoryAndANewEditDropsRedo()
    {
        ItemCreator editor = openPlate();
        Vector3Int a = new Vector3Int(-3, 30, 2), b = new Vector3Int(-1, 30, 2), c = new Vector3Int(0, 28, 2);
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-2.5f, 30.5f, 2f));
        Drag(new Vector3(-0.5f, 30.5f, 2f), new Vector3(-0.5f, 30.5f, 2f));

        ctrl(KeyCode.Z);
        Assert.True(Voxels(editor, "Chest").ContainsKey(a) && !Voxels(editor, "Chest").ContainsKey(b));
        ctrl(KeyCode.Z);
        Assert.False(Voxels(editor, "Chest").ContainsKey(a));
        ctrl(KeyCode.Z);
        Assert.Equal(288, Voxels(editor, "Chest").Count);
        ctrl(KeyCode.Y);
        Assert.True(Voxels(editor, "Chest").ContainsKey(a) && !Voxels(editor, "Chest").ContainsKey(b));

        Drag(new Vector3(0.5f, 28.5f, 2f), new Vector3(0.5f, 28.5f, 2f));
        ctrl(KeyCode.Y);
        Assert.True(Voxels(editor, "Chest").ContainsKey(c) && !Voxels(editor, "Chest").ContainsKey(b));
        Assert.Equal(290, Voxels(editor, "Chest").Count);
    }

    /// <summary>
    /// E picks the colour of the struck chest voxel (red), replacing the blue chosen earlier. A
    /// switches back to Add, so the second click places a red voxel in front of the face.
    /// </summary>
    [Fact]
    public void EyedropKeyPicksTheStruckColourForTheNextVoxel()
    {
        ItemCreator editor = openPlate();
        UI("Armor_Editor/Panels/Draw/ColorGradientBox").GetComponent<ColorPickerControl>().PickColor(Color.blue);

        key(KeyCode.E);
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-2.5f, 30.5f, 2f));
        key(KeyCode.A);
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-2.5f, 30.5f, 2f));

        Assert.Equal(red, Voxels(editor, "Chest")[new Vector3Int(-3, 30, 2)].colorData.color);
        // The picked alpha also reaches the opacity slider: red's 255.
        Assert.Equal(255, UI("Armor_Editor/Panels/Draw/Opacity Slider").GetComponent<Slider>().value);
    }

    /// <summary>
    /// The handle starts at (0,30,0), so the voxel shift is the rounded handle offset from that
    /// point. The count staying at 288 shows the voxels were moved, not copied. A single history
    /// entry covers the whole drag.
    /// </summary>
    [Fact]
    public void MoveToolShiftsTheBoneVoxelsWithTheDraggedHandle()
    {
        ItemCreator editor = openPlate();
        key(KeyCode.M);
        Transform handle = GameObject.Find("ItemCreator/HandleA").transform;
        Assert.Equal(new Vector3(0f, 30f, 0f), handle.position);
        Camera cam = GameObject.Find("ItemCreator/CamPivot/Main Camera").GetComponent<Camera>();
        // Read before the drag so the assertion at the end can isolate the drag's own history
        // entries.
        int steps = Field<List<HistoryData>>(editor, "history").Count;

        Input.mousePosition = cam.WorldToScreenPoint(handle.position);
        // Pressing while the cursor is over the handle's screen point in this first frame grabs
        // the handle before it moves.
        Input.SetMouseButton(0, true);
        EngineLoop.Frame();
        // A slow drag: each frame moves the handle less than half a voxel.
        Vector3 start = handle.position;
        for (int i = 1; i <= 10; i++)
        {
            // The full offset is 3 units along the camera's right and 2 along its up, reached in
            // tenths: 0.3 and 0.2 per frame, about 0.36 in all.
            Input.mousePosition = cam.WorldToScreenPoint(start + (cam.transform.right * 3f + cam.transform.up * 2f) * i / 10f);
            EngineLoop.Frame();
        }
        Vector3 moved = handle.position;
        Input.SetMouseButton(0, false);
        EngineLoop.Frame();

        // The y offset is taken from the handle's start at 30; x and z start at 0.
        Vector3Int shift = new Vector3Int(Mathf.RoundToInt(moved.x), Mathf.RoundToInt(moved.y - 30f), Mathf.RoundToInt(moved.z));
        Assert.NotEqual(Vector3Int.zero, shift);
        Assert.Equal(288, Voxels(editor, "Chest").Count);
        Assert.True(Voxels(editor, "Chest").ContainsKey(chestMin + shift) && Voxels(editor, "Chest").ContainsKey(chestMax + shift));
        Assert.Equal(steps + 1, Field<List<HistoryData>>(editor, "history").Count);
    }

    /// <summary>
    /// J selects the joint tool. The drag over x 4.5..5.5 on the face at z = 2 hits the voxels at z
    /// = 1. x = 4 is the arm's innermost column, nearest the Chest, and gets joint index 0; x = 5
    /// keeps -1.
    /// </summary>
    [Fact]
    public void JointToolLinksOnlyTheBoundaryVoxelsToTheParentBone()
    {
        ItemCreator editor = openPlate();
        UI("Armor_Editor/Panels/Draw/Bone Dropdown").GetComponent<TMP_Dropdown>().value = 7;
        editor.SetBone();

        key(KeyCode.J);
        Assert.True(UI("Armor_Editor/Panels/Draw/Joint Dropdown").GetComponent<CanvasGroup>().interactable);
        Drag(new Vector3(4.5f, 33.5f, 2f), new Vector3(5.5f, 33.5f, 2f));

        Assert.Equal(0, Voxels(editor, "UpperArm_R")[new Vector3Int(4, 33, 1)].jointIndex);
        Assert.Equal(-1, Voxels(editor, "UpperArm_R")[new Vector3Int(5, 33, 1)].jointIndex);
    }

    /// <summary>
    /// Index 2 is the bone the assertions treat as UpperLeg_R. The drag covers x 0 and 1, but only
    /// x = 0, the column at the seam with the left leg, is marked as robe.
    /// </summary>
    [Fact]
    public void RobeToolMarksTheSeamVoxelsOfALegPair()
    {
        ItemCreator editor = openPlate();
        UI("Armor_Editor/Panels/Draw/Bone Dropdown").GetComponent<TMP_Dropdown>().value = 2;
        editor.SetBone();

        key(KeyCode.R);
        Drag(new Vector3(0.5f, 15.5f, 2f), new Vector3(1.5f, 15.5f, 2f));

        Assert.True(Voxels(editor, "UpperLeg_R")[new Vector3Int(0, 15, 1)].isRobe);
        Assert.False(Voxels(editor, "UpperLeg_R")[new Vector3Int(1, 15, 1)].isRobe);
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
    }

    /// <summary>
    /// Debug mode is turned on before EditItem here. Two identical clicks on the same voxel flip
    /// Full to PaintOnly and then back to Full.
    /// </summary>
    [Fact]
    public void EditPermissionToolTogglesFullAndPaintOnlyInDebugMode()
    {
        WriteProject(Project<ArmorProject>("Plate", "Chest", chestMin, chestMax, Voxel(red)), "Plate");
        Boot();
        ItemCreator editor = Open();
        UI("DebugMode_Toggle").GetComponent<Toggle>().isOn = true;
        editor.ToggleDebugMode(UI("DebugMode_Toggle").gameObject);
        editor.EditItem(Icon("Human", "Armor", "Plate|7"));
        EngineLoop.Frame();

        setTool(editor, ItemCreator.Tool.EditPermission);
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-2.5f, 30.5f, 2f));
        Assert.Equal(VoxelData.EditPermissions.PaintOnly, Voxels(editor, "Chest")[new Vector3Int(-3, 30, 1)].editPermissions);
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-2.5f, 30.5f, 2f));
        Assert.Equal(VoxelData.EditPermissions.Full, Voxels(editor, "Chest")[new Vector3Int(-3, 30, 1)].editPermissions);
    }

    /// <summary>
    /// Here debug mode is turned on after the item is open. curTool shows that the tool was still
    /// accepted.
    /// </summary>
    [Fact]
    public void EditPermissionToolCanBePickedWhenDebugModeIsTurnedOnWithAnItemOpen()
    {
        ItemCreator editor = openPlate();
        UI("DebugMode_Toggle").GetComponent<Toggle>().isOn = true;
        editor.ToggleDebugMode(UI("DebugMode_Toggle").gameObject);

        setTool(editor, ItemCreator.Tool.EditPermission);

        Assert.Equal(ItemCreator.Tool.EditPermission, Field<ItemCreator.Tool>(editor, "curTool"));
    }

    /// <summary>
    /// A 40 px right drag with the right button orbits the pivot to a yaw of 220. A 50 px upward
    /// drag with the middle button pans it 10 units from (0,22,0). One scroll step zooms in from
    /// -150. A 100-step scroll stops at -30. ResetCamera restores both positions.
    /// </summary>
    [Fact]
    public void MouseOrbitsPansAndZoomsAndResetCameraAndSwitchPanelRestore()
    {
        ItemCreator editor = openPlate();
        Transform pivot = GameObject.Find("ItemCreator/CamPivot").transform;
        Transform cam = pivot.Find("Main Camera");
        Input.mousePosition = new Vector3(500, 500, 0);
        EngineLoop.Frame();

        Input.SetMouseButton(1, true);
        Input.mousePosition = new Vector3(540, 500, 0);
        EngineLoop.Frame();
        Input.SetMouseButton(1, false);
        Assert.Equal(220f, pivot.eulerAngles.y, 3);

        Input.SetMouseButton(2, true);
        Input.mousePosition = new Vector3(540, 550, 0);
        EngineLoop.Frame();
        Input.SetMouseButton(2, false);
        Assert.Equal(10f, Vector3.Distance(new Vector3(0f, 22f, 0f), pivot.localPosition), 3);

        Input.mouseScrollDelta = new Vector2(0f, 1f);
        EngineLoop.Frame();
        Assert.InRange(cam.localPosition.z, -149f, -31f);
        Input.mouseScrollDelta = new Vector2(0f, 100f);
        EngineLoop.Frame();
        Input.mouseScrollDelta = Vector2.zero;
        Assert.Equal(-30f, cam.localPosition.z);

        editor.ResetCamera();
        Assert.Equal(new Vector3(0f, 0f, -150f), cam.localPosition);
        Assert.Equal(new Vector3(0f, 22f, 0f), pivot.localPosition);

        editor.SwitchPanel(UI("Armor_Editor/Panel_Buttons/Stats").gameObject);
        Assert.True(UI("Armor_Editor/Panels/Stats").gameObject.activeSelf && !UI("Armor_Editor/Panels/Draw").gameObject.activeSelf);
        // The selected panel button is expected to grow to 240 by 50, and the Stats panel's health
        // slider to show 50.
        Assert.Equal(new Vector2(240, 50), UI("Armor_Editor/Panel_Buttons/Stats").GetComponent<RectTransform>().sizeDelta);
        Assert.Equal(50, UI("Armor_Editor/Panels/Stats/BasicStats/Health").GetComponent<Slider>().value);
    }

    /// <summary>
    /// Health and mass are set through the handlers that read their sliders. Slot ItemTrait1 is the
    /// second entry, so index 0 stays NoTrait. The chosen trait's button becomes non-interactable
    /// and the slot shows its selection bars.
    /// </summary>
    [Fact]
    public void StatSlidersAndTraitSlotsEditTheProject()
    {
        ItemCreator editor = openPlate();
        editor.SwitchPanel("Stats");
        Slider health = UI("Armor_Editor/Panels/Stats/BasicStats/Health").GetComponent<Slider>();
        health.value = 120;
        editor.SetHealth(health.gameObject);
        Slider mass = UI("Armor_Editor/Panels/Stats/BasicStats/Mass").GetComponent<Slider>();
        mass.value = 35;
        editor.SetMass(mass.gameObject);
        ItemProject project = Field<ItemProject>(editor, "itemProject");
        Assert.Equal(120, project.stats.maxHealth);
        Assert.Equal(35, project.stats.mass);

        editor.SwitchPanel("Traits");
        EngineLoop.Frame();
        Transform slots = UI("Armor_Editor/Panels/Traits/SelectedItemTraits_Menu/ItemTraits_List");
        editor.SwitchItemTraitSlot(slots.Find("ItemTrait1").gameObject);
        Transform steel = UI("Armor_Editor/Panels/Traits/ItemTrait_Menus/ItemTraitMenu/ItemTrait_Menu/Viewport/Traits/Steel");
        editor.SetItemTrait(steel.gameObject);
        EngineLoop.Frame();

        Assert.Equal(new List<string> { "NoTrait", "Steel" }, Field<ItemProject>(editor, "itemProject").itemTraits);
        Assert.False(steel.GetComponent<CanvasGroup>().interactable);
        Assert.True(slots.Find("ItemTrait1/SelectionBars").gameObject.activeSelf);

        // A single undo restores the trait slot and leaves maxHealth at 120.
        ctrl(KeyCode.Z);
        Assert.Equal("NoTrait", Field<ItemProject>(editor, "itemProject").itemTraits[1]);
        Assert.Equal(120, Field<ItemProject>(editor, "itemProject").stats.maxHealth);
    }

    /// <summary>
    /// Boots with a custom Human weapon "Sword" (a 2x12x2 block on Weapon_R, at x = 16) and opens it from the menu.
    /// </summary>
    private ItemCreator openSword()
    {
        // x 16..17, y 33..44 and z -1..0 give 2 * 12 * 2 = 48 Weapon_R voxels. The Weapon tab is
        // shown before the icon is looked up and opened.
        WriteProject(Project<WeaponProject>("Sword", "Weapon_R", new Vector3Int(16, 33, -1), new Vector3Int(17, 44, 0), Voxel(red)), "Sword");
        Boot();
        ItemCreator editor = Open();
        editor.SwitchItemTab(UI("Startup/Item_Menus/Human/Item_Tabs/Weapon").gameObject);
        editor.EditItem(Icon("Human", "Weapon", "Sword|7"));
        EngineLoop.Frame();
        return editor;
    }

    [Fact]
    public void WeaponPanelsSetTypeTrailAnglesAndRangedSettings()
    {
        ItemCreator editor = openSword();
        Assert.Equal(48, Voxels(editor, "Weapon_R").Count);
        Assert.True(UI("Weapon_Editor").gameObject.activeSelf);

        editor.SwitchPanel("Weapon");
        TMP_Dropdown type = UI("Weapon_Editor/Panels/Weapon/WeaponType_Dropdown").GetComponent<TMP_Dropdown>();
        // Dropdown index 1 is expected to map to WeaponType.Blunt.
        type.value = 1;
        editor.SetWeaponType(type.gameObject);
        Toggle trail = UI("Weapon_Editor/Panels/Weapon/WeaponTrail_Toggle").GetComponent<Toggle>();
        trail.isOn = true;
        editor.ToggleShowWeaponTrail(trail.gameObject);
        UI("Weapon_Editor/Panels/Weapon/WeaponTrail_Settings/HandleEndPos/PosY").GetComponent<TMP_InputField>().text = "45";
        GameObject handleB = GameObject.Find("ItemCreator/HandleB");
        // SetHandlePos reads the PosY field for HandleB and writes (0,45,0) into trailEndPos.
        editor.SetHandlePos(handleB);
        WeaponProject sword = (WeaponProject)Field<ItemProject>(editor, "itemProject");
        Assert.Equal(ItemCreator.WeaponType.Blunt, sword.weaponType);
        Assert.True(sword.showWeaponTrail && handleB.activeSelf);
        Assert.Equal(new Vector3(0f, 45f, 0f), sword.trailEndPos);

        editor.SwitchPanel("JointLimits");
        Toggle twoHanded = UI("Weapon_Editor/Panels/JointLimits/TwoHanded_Toggle").GetComponent<Toggle>();
        twoHanded.isOn = true;
        editor.ToggleIsTwoHanded(twoHanded.gameObject);
        Slider upperArm = UI("Weapon_Editor/Panels/JointLimits/Arm_R/UpperArmRDefaultAngle_Slider").GetComponent<Slider>();
        upperArm.value = 30;
        editor.UpdateRotArm(upperArm.gameObject);
        editor.SetRotArm(upperArm.gameObject);
        // The default angle is kept between the minimum and maximum: both start at 0.
        Slider maxAngle = UI("Weapon_Editor/Panels/JointLimits/Weapon/MaximumAngle_Slider").GetComponent<Slider>();
        // Raising the maximum before the default keeps the default of 20 from being held at the
        // old maximum of 0.
        maxAngle.value = 60;
        editor.UpdateRotWeapon(maxAngle.gameObject);
        Slider defaultAngle = UI("Weapon_Editor/Panels/JointLimits/Weapon/DefaultAngle_Slider").GetComponent<Slider>();
        defaultAngle.value = 20;
        editor.UpdateRotWeapon(defaultAngle.gameObject);
        editor.SetRotWeapon(defaultAngle.gameObject);
        // The arm's 30 and the weapon's 20 show up as local y angles of 330 and 340, that is -30
        // and -20 wrapped into 0..360.
        Assert.Equal(330f, GameObject.Find("ItemCreator/Character/Human/Armature/Chest/UpperArm_R").transform.localEulerAngles.y, 3);
        Assert.Equal(340f, GameObject.Find("ItemCreator/Character/Human/Armature/Chest/UpperArm_R/LowerArm_R/Weapon_R").transform.localEulerAngles.y, 3);
        sword = (WeaponProject)Field<ItemProject>(editor, "itemProject");
        Assert.True(sword.isTwoHanded && UI("Weapon_Editor/Panels/JointLimits/Arm_L").GetComponent<CanvasGroup>().interactable);
        Assert.Equal(30f, sword.upperArmRDefaultRot);
        Assert.Equal(20f, sword.weaponDefaultRot);
        Assert.Equal(60f, sword.weaponMaxRot);

        editor.SwitchPanel("Projectile");
        Toggle ranged = UI("Weapon_Editor/Panels/Projectile/Ranged_Toggle").GetComponent<Toggle>();
        ranged.isOn = true;
        editor.ToggleIsRangedWeapon(ranged.gameObject);
        TMP_Dropdown projectile = UI("Weapon_Editor/Panels/Projectile/Projectile_Settings/ProjectileType_Dropdown").GetComponent<TMP_Dropdown>();
        // Index 3 is expected to give ProjectileType.Slash, and firing index 2 FiringStyle.Wand.
        projectile.value = 3;
        editor.SetProjectileType(projectile.gameObject);
        TMP_Dropdown firing = UI("Weapon_Editor/Panels/Projectile/Projectile_Settings/FiringStyle_Dropdown").GetComponent<TMP_Dropdown>();
        firing.value = 2;
        editor.SetFiringStyle(firing.gameObject);
        editor.SetFiringDirection(UI("Weapon_Editor/Panels/Projectile/Projectile_Settings/FiringDirection/Y+").gameObject);

        sword = (WeaponProject)Field<ItemProject>(editor, "itemProject");
        Assert.True(sword.isRanged);
        // Turning ranged on is expected to add a Projectile bone holding exactly one voxel and a
        // one-unit collider box.
        Assert.Single(Voxels(editor, "Projectile"));
        Assert.Equal(ItemCreator.ProjectileType.Slash, sword.projectileType);
        Assert.Equal(ItemCreator.FiringStyle.Wand, sword.firingStyle);
        Assert.Equal(Vector3.up, sword.firingDirection);
        Assert.Equal(Vector3.one, sword.projectileColliderEndPos - sword.projectileColliderStartPos);
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
    }

    [Fact]
    public void NameSaveExportDeleteResetAndReturnToMainMenu()
    {
        ItemCreator editor = openPlate();
        TMP_InputField input = UI("Armor_Editor/Filename_Input").GetComponent<TMP_InputField>();
        input.text = "Plate Mk2";
        // ValidateItemName enables Save for the new name, and SetFilename stores it on the
        // project.
        editor.ValidateItemName(input.gameObject);
        editor.SetFilename();
        Assert.True(UI("Armor_Editor/Save_Button").GetComponent<CanvasGroup>().interactable);
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-2.5f, 30.5f, 2f));

        string folder = Application.dataPath + "/../Addons/Human/Armor/";
        editor.SaveItemProject();
        // Saving finishes over later frames, so the test polls for the file with a limit instead
        // of checking at once.
        Assert.True(EngineLoop.RunUntil(() => File.Exists(folder + "Plate Mk2.fh2ap"), 10));
        Assert.Equal("Plate Mk2", ItemDatabase.instance.armorProjectDictionary["Human"]["Plate Mk2|" + steamID].itemName);
        Assert.NotNull(Icon("Human", "Armor", "Plate Mk2|" + steamID));

        editor.ToggleExportItemPopup();
        editor.ExportItem();
        // Export is done when its popup closes. The item is then expected to have 3 thumbnails and
        // 11 meshes, the first one non-empty.
        Assert.True(EngineLoop.RunUntil(() => !UI("ExportItem_Popup").gameObject.activeSelf, 20));
        Armor exported = ItemDatabase.instance.armorDictionary["Human"]["Plate Mk2|" + steamID];
        Assert.True(File.Exists(folder + "Plate Mk2.fh2a"));
        Assert.Equal(3, exported.thumbnails.Count);
        Assert.Equal(11, exported.meshData.Length);
        Assert.NotEmpty(exported.meshData[0].vertices);

        // The delete button is a child of the item's icon. The file, the dictionary entry and the
        // icon must all be gone afterwards.
        editor.DeleteItemProject(Icon("Human", "Armor", "Plate Mk2|" + steamID).transform.Find("Delete_Button").gameObject);
        EngineLoop.Frame();
        Assert.False(File.Exists(folder + "Plate Mk2.fh2ap"));
        Assert.False(ItemDatabase.instance.armorProjectDictionary["Human"].ContainsKey("Plate Mk2|" + steamID));
        Assert.Null(Icon("Human", "Armor", "Plate Mk2|" + steamID));

        editor.ToggleResetItemCreatorPopup();
        Assert.True(UI("ResetItemCreator_Popup").gameObject.activeSelf);
        editor.ResetItemCreator();
        // The second toggle closes the popup, so the check below finds the startup menus, no
        // editor, no popup and no character.
        editor.ToggleResetItemCreatorPopup();
        EngineLoop.Frame();
        Assert.True(UI("Startup").gameObject.activeSelf && !UI("Armor_Editor").gameObject.activeSelf && !UI("ResetItemCreator_Popup").gameObject.activeSelf);
        Assert.Null(GameObject.Find("ItemCreator/Character/Human"));

        editor.ReturnToMainMenu();
        // Loading the main menu scene takes many frames, so this wait has a much larger limit.
        Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu", 600));
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
    }

    /// <summary>
    /// PaintOnly makes the chest default voxels. The green drag adds x -3..0 by y 30..33, 4 * 4 =
    /// 16 voxels. P then paints four struck voxels at x 1, so the saved file must keep several
    /// distinct colours and permissions apart.
    /// </summary>
    [Fact]
    public void SavedProjectKeepsEveryVoxelInFewerClusters()
    {
        ItemCreator editor = openPlate(VoxelData.EditPermissions.PaintOnly);
        UI("Armor_Editor/Panels/Draw/ColorGradientBox").GetComponent<ColorPickerControl>().PickColor(Color.green);
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(0.5f, 33.5f, 2f));
        key(KeyCode.P);
        Drag(new Vector3(1.5f, 25.5f, 2f), new Vector3(1.5f, 28.5f, 2f));
        string file = Application.dataPath + "/../Addons/Human/Armor/Plate.fh2ap";
        // The file is deleted first so the wait below only passes once a new save has been
        // written.
        File.Delete(file);
        editor.SaveItemProject();
        Assert.True(EngineLoop.RunUntil(() => File.Exists(file), 10));

        ItemProject loaded = ItemCreator.ImportItemProject("Human", "Plate", ItemCreator.ItemType.Armor);
        foreach (string bone in new string[] { "Chest", "UpperArm_R", "UpperLeg_L" })
        {
            Dictionary<Vector3Int, VoxelData> voxels = Voxels(editor, bone);
            int count = 0;
            // Each cluster is an inclusive box of identical voxels in layer 0. Expanding every box
            // must find a matching live voxel at each cell.
            foreach (VoxelCluster cluster in loaded.voxelClusters[bone][0])
            {
                for (int x = cluster.startPos.x; x <= cluster.endPos.x; x++)
                    for (int y = cluster.startPos.y; y <= cluster.endPos.y; y++)
                        for (int z = cluster.startPos.z; z <= cluster.endPos.z; z++)
                        {
                            VoxelData voxel = voxels[new Vector3Int(x, y, z)];
                            Assert.True(voxel.colorData == cluster.voxel.colorData && voxel.defaultColorData == cluster.voxel.defaultColorData && voxel.editPermissions == cluster.voxel.editPermissions);
                            count++;
                        }
            }
            Assert.Equal(voxels.Count, count);
            // Counts must match exactly, and the number of clusters may be at most a quarter of
            // the voxels. For the chest that is 304 / 4 = 76.
            Assert.InRange(loaded.voxelClusters[bone][0].Count, 1, voxels.Count / 4);
        }
        Assert.Equal(288 + 16, Voxels(editor, "Chest").Count);
    }

    /// <summary>
    /// A uniform 6x12x4 block becomes 6 quads: 6 * 4 = 24 vertices and 6 * 2 * 3 = 36 triangle
    /// indices, with one box collider the size of the block.
    /// </summary>
    [Fact]
    public void EqualVoxelsMergeIntoOneQuadPerSideAndOneCollider()
    {
        ItemCreator editor = openPlate();
        MeshData chest = Field<MeshData[]>(editor, "meshDatas")[0];
        Assert.Equal(24, chest.vertices.Count);
        Assert.Equal(36, chest.triangles.Count);
        BoxCollider[] colliders = GameObject.Find("ItemCreator/Character/Human/Meshes/Chest").GetComponents<BoxCollider>();
        Assert.Single(colliders);
        Assert.Equal(new Vector3(6f, 12f, 4f), colliders[0].size);

        key(KeyCode.P);
        Drag(new Vector3(-0.5f, 30.5f, 2f), new Vector3(-0.5f, 30.5f, 2f));
        EngineLoop.Frame();
        chest = Field<MeshData[]>(editor, "meshDatas")[0];
        // The white cell splits the +z side: the cell itself and at most four quads around it.
        Assert.InRange(chest.vertices.Count, 24 + 4 * 2, 24 + 4 * 4);
        Assert.Single(GameObject.Find("ItemCreator/Character/Human/Meshes/Chest").GetComponents<BoxCollider>());
    }

    /// <summary>
    /// PaintOnly makes every chest voxel a default skin voxel. The plain armour mesh is then empty,
    /// while the skin variant keeps the 24-vertex box and lists all 24 vertices as skin.
    /// </summary>
    [Fact]
    public void ExportLeavesDefaultSkinVoxelsOutOfTheArmourMesh()
    {
        ItemCreator editor = openPlate(VoxelData.EditPermissions.PaintOnly);
        editor.ExportItem();
        EngineLoop.RunFrames(10);

        Armor armor = ItemDatabase.instance.armorDictionary["Human"]["Plate|" + steamID];
        Assert.Empty(armor.meshData[0].vertices);
        Assert.Equal(24, armor.meshDataArmorWithSkin[0].vertices.Count);
        Assert.Equal(24, armor.meshDataArmorWithSkin[0].skinVertexIndices.Count);
    }

    /// <summary>
    /// Covers the static file helpers: project and item listers that return names without
    /// extensions, project and item import, import from a download folder, and loadout import.
    /// </summary>
    [Fact]
    public void FileServicesListImportAndDecodeTheGameFiles()
    {
        Boot();
        string addons = Application.dataPath + "/../Addons/";
        Assert.True(Directory.Exists(addons + "Dragon/Weapon"));
        ArmorProject written = Project<ArmorProject>("Plate", "Chest", chestMin, chestMax, Voxel(red));
        written.stats.SetMaxHealth(80);
        WriteProject(written, "Plate");
        // A shipped JSON item is copied in as an .fh2a file, so the item lister and Import treat
        // it as an exported item named Bare.
        File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Resources/Items/Human/Armor/No Armor.json"), addons + "Human/Armor/Bare.fh2a");

        Assert.Equal(new string[] { "Plate" }, ItemCreator.GetItemProjectFileNames(ItemCreator.Armature.Human, ItemCreator.ItemType.Armor));
        Assert.Equal(new string[] { "Bare" }, ItemCreator.GetItemFileNames(ItemCreator.Armature.Human, ItemCreator.ItemType.Armor, false));
        ItemProject plate = ItemCreator.ImportItemProject("Human", "Plate", ItemCreator.ItemType.Armor);
        Assert.True(plate.isUnlocked && !plate.isOfficialItemProject);
        Assert.Single(plate.voxelClusters["Chest"][0]);
        Assert.Equal(80, plate.stats.GetCurHealth());
        Item bare = ItemCreator.Import("Human", "Bare", ItemCreator.ItemType.Armor);
        Assert.Equal(11, bare.meshData.Length);
        Assert.Equal(new List<bool> { true, true, true }, bare.isUnlocked);
        // A name with no file returns null instead of throwing.
        Assert.Null(ItemCreator.Import("Human", "Missing", ItemCreator.ItemType.Armor));

        Directory.CreateDirectory(dataFolder + "/Download");
        File.Copy(addons + "Human/Armor/Bare.fh2a", dataFolder + "/Download/Bare.fh2a");
        // The folder is scanned for the item, and the id passed in becomes its uniqueName.
        Item workshop = ItemCreator.ImportFromWorkshop(dataFolder + "/Download", "42");
        Assert.True(workshop is Armor && workshop.isWorkshopItem);
        Assert.Equal("42", workshop.uniqueName);

        Loadout knight = new Loadout();
        knight.headArmor = "Plate";
        // The file text is the serialized loadout passed through ed. ImportLoadout must get
        // headArmor back from it.
        File.WriteAllText(ItemDatabase.loadoutDirectory + "Human/Knight.fh2l", ItemCreator.ed(JsonConvert.SerializeObject(knight)));
        Assert.Equal("Plate", ItemCreator.ImportLoadout("Human", "Knight", "fh2l").headArmor);
    }

    /// <summary>
    /// A name holding a dot must come back whole from both listers, and the project must load at
    /// boot under "Scales v1.5|7".
    /// </summary>
    [Fact]
    public void ListersKeepDottedNamesWholeSoTheProjectLoadsAtBoot()
    {
        WriteProject(Project<ArmorProject>("Scales v1.5", "Chest", chestMin, chestMax, Voxel(red)), "Scales v1.5");
        Boot();
        // Written after Boot and left empty; only the item lister has to see it.
        File.WriteAllText(Application.dataPath + "/../Addons/Human/Armor/Scales v1.5.fh2a", "");

        Assert.Equal(new string[] { "Scales v1.5" }, ItemCreator.GetItemProjectFileNames(ItemCreator.Armature.Human, ItemCreator.ItemType.Armor));
        Assert.Equal(new string[] { "Scales v1.5" }, ItemCreator.GetItemFileNames(ItemCreator.Armature.Human, ItemCreator.ItemType.Armor, false));
        Assert.True(ItemDatabase.instance.armorProjectDictionary["Human"].ContainsKey("Scales v1.5|7"));
    }

    /// <summary>
    /// Valid names are non-empty, have no leading or trailing space and contain no slash.
    /// </summary>
    [Theory]
    [InlineData("Sword", true)]
    [InlineData("", false)]
    [InlineData(" Sword", false)]
    [InlineData("Sword ", false)]
    [InlineData("Sw/ord", false)]
    public void IsFileNameValidRejectsEmptyPaddedAndInvalidNames(string name, bool valid)
    {
        Assert.Equal(valid, ItemCreator.IsFileNameValid(name));
    }

    /// <summary>
    /// "No Armor" is an official name, blocked unless the official toggle is on. A trailing space
    /// is rejected even with the toggle on. All three buttons follow the same result.
    /// </summary>
    [Theory]
    [InlineData("Plate", false, true)]
    [InlineData("No Armor", false, false)]
    [InlineData("No Armor", true, true)]
    [InlineData("Plate ", true, false)]
    public void ValidateItemNameReservesOfficialNamesUnlessTheOfficialToggleIsOn(string name, bool official, bool valid)
    {
        ItemCreator editor = openPlate();
        UI("DebugMode_Toggle/OfficialItem_Toggle").GetComponent<Toggle>().isOn = official;
        TMP_InputField input = UI("Armor_Editor/Filename_Input").GetComponent<TMP_InputField>();
        input.text = name;
        editor.ValidateItemName(input.gameObject);

        foreach (string button in new string[] { "Save_Button", "Export_Button", "UploadToWorkshop_Button" })
        {
            Assert.Equal(valid, UI("Armor_Editor/" + button).GetComponent<CanvasGroup>().interactable);
        }
    }

    /// <summary>
    /// Without the official toggle the item is keyed "Plate|" + steamID and written to Addons. With
    /// it, the item is keyed "Plate" and written as JSON under Resources.
    /// </summary>
    [Theory]
    [InlineData(false, "Plate|" + steamID)]
    [InlineData(true, "Plate")]
    public void ExportStoresTheItemUnderTheKeyImportGivesIt(bool official, string key)
    {
        ItemCreator editor = openPlate();
        UI("DebugMode_Toggle/OfficialItem_Toggle").GetComponent<Toggle>().isOn = official;
        // The official export writes into this folder, so it is created first.
        Directory.CreateDirectory(Application.dataPath + "/Resources/Items/Human/Armor");
        editor.ExportItem();
        EngineLoop.RunFrames(10);

        Armor armor = ItemDatabase.instance.armorDictionary["Human"][key];
        Assert.Equal(key, armor.uniqueName);
        Assert.Equal(official, armor.isOfficialItem);
        string file = official ? Application.dataPath + "/Resources/Items/Human/Armor/Plate.json" : Application.dataPath + "/../Addons/Human/Armor/Plate.fh2a";
        // For the official case the file text is passed in. For the other case null is passed and
        // Import reads from Addons itself.
        Assert.Equal(key, ItemCreator.Import("Human", "Plate", ItemCreator.ItemType.Armor, official ? File.ReadAllText(file) : null).uniqueName);
        Assert.Equal(official ? "Plate" : "Plate|7", ItemCreator.ImportItemProject("Human", "Plate", ItemCreator.ItemType.Armor, official ? File.ReadAllText(Application.dataPath + "/../Addons/Human/Armor/Plate.fh2ap") : null).uniqueName);
    }

    /// <summary>
    /// A legal_agreement file in the workshop folder makes the upload fail. Success is expected to
    /// give workshop ID 1, the content and the Armor tag under folder 1, a saved ID and an overlay
    /// page. Both cases then open the terms page.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void UploadToWorkshopPublishesTheItemAndSavesItsWorkshopID(bool agreementMissing)
    {
        ItemCreator editor = openPlate();
        Directory.CreateDirectory(dataFolder + "/Workshop");
        if (agreementMissing)
        {
            File.WriteAllText(dataFolder + "/Workshop/legal_agreement", "");
        }
        editor.UploadItemToWorkshop();
        WorkshopUploadState done = agreementMissing ? WorkshopUploadState.UploadFailed : WorkshopUploadState.UploadSuccessful;
        // The wait also needs export_temp to be gone so the cleanup has finished. A few more
        // frames let the popup title update.
        Assert.True(EngineLoop.RunUntil(() => Field<WorkshopUploadState>(editor, "workshopUploadState") == done && !Directory.Exists(Application.dataPath + "/../export_temp/"), 30));
        EngineLoop.RunFrames(5);

        ItemProject project = Field<ItemProject>(editor, "itemProject");
        TextMeshProUGUI title = UI("UploadProgress_Popup/Title/Text").GetComponent<TextMeshProUGUI>();
        if (agreementMissing)
        {
            Assert.Equal(0UL, project.workshopID);
            Assert.Equal(LanguageDatabase.instance.GetStringFromKey("<ItemCreator_UploadProgressPopup_Title_UploadFailed>"), title.text);
            Assert.False(File.Exists(dataFolder + "/Workshop/1/content/Plate.fh2a"));
        }
        else
        {
            Assert.Equal(1UL, project.workshopID);
            Assert.Equal(LanguageDatabase.instance.GetStringFromKey("<ItemCreator_UploadProgressPopup_Title_UploadSuccessful>"), title.text);
            Assert.True(File.Exists(dataFolder + "/Workshop/1/content/Plate.fh2a"));
            Assert.Contains("tags=Armor", File.ReadAllText(dataFolder + "/Workshop/1/item.txt"));
            Assert.Equal(1UL, ItemCreator.ImportItemProject("Human", "Plate", ItemCreator.ItemType.Armor).workshopID);
            Assert.Equal("steam://url/CommunityFilePage/1", SteamFriends.lastOverlayPage);
        }

        editor.OpenWorkshopTermsOfService();
        Assert.Equal("https://steamcommunity.com/sharedfiles/workshoplegalagreement", SteamFriends.lastOverlayPage);
    }

    /// <summary>
    /// The first upload gets item 1. Removing that folder makes the second upload fail with
    /// k_EResultFileNotFound. The stored workshop ID is then cleared to 0 and no item 2 is created.
    /// </summary>
    [Fact]
    public void ReuploadToARemovedItemFailsAndForgetsItsId()
    {
        ItemCreator editor = openPlate();
        string exportFolder = Application.dataPath + "/../export_temp/";
        TextMeshProUGUI title = UI("UploadProgress_Popup/Title/Text").GetComponent<TextMeshProUGUI>();
        editor.UploadItemToWorkshop();
        // This upload is finished once the project is listed under the session key and export_temp
        // is gone.
        Assert.True(EngineLoop.RunUntil(() => ItemDatabase.instance.armorProjectDictionary["Human"].ContainsKey("Plate|" + steamID) && !Directory.Exists(exportFolder), 1000));
        Directory.Delete(dataFolder + "/Workshop/1", true);

        editor.UploadItemToWorkshop();
        Assert.True(EngineLoop.RunUntil(() => title.text == "Upload failed" && !Directory.Exists(exportFolder), 1000));

        Assert.Equal("The upload failed. Error: k_EResultFileNotFound", UI("UploadProgress_Popup/Title/Message/Text").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(0UL, Field<ItemProject>(editor, "itemProject").workshopID);
        Assert.False(Directory.Exists(dataFolder + "/Workshop/2"));
    }

    /// <summary>
    /// Ranged adds HandleA for the projectile box. Dragging it 4 units down the camera's up moves
    /// projectileColliderStartPos, and the PosY field shows the rounded y.
    /// </summary>
    [Fact]
    public void WeaponHandlesDragTheProjectileBoxAndUndoRemovesTheProjectileBone()
    {
        ItemCreator editor = openSword();
        editor.SwitchPanel("Projectile");
        Toggle ranged = UI("Weapon_Editor/Panels/Projectile/Ranged_Toggle").GetComponent<Toggle>();
        ranged.isOn = true;
        editor.ToggleIsRangedWeapon(ranged.gameObject);
        Transform handle = GameObject.Find("ItemCreator/HandleA").transform;
        Camera cam = GameObject.Find("ItemCreator/CamPivot/Main Camera").GetComponent<Camera>();
        Input.mousePosition = cam.WorldToScreenPoint(handle.position);
        Input.SetMouseButton(0, true);
        EngineLoop.Frame();
        Input.mousePosition = cam.WorldToScreenPoint(handle.position - cam.transform.up * 4f);
        EngineLoop.Frame();
        Input.SetMouseButton(0, false);
        EngineLoop.Frame();

        WeaponProject sword = (WeaponProject)Field<ItemProject>(editor, "itemProject");
        Assert.Equal(handle.position, sword.projectileColliderStartPos);
        Assert.Equal(Mathf.RoundToInt(handle.position.y).ToString(), UI("Weapon_Editor/Panels/Projectile/Projectile_Settings/HandleStartPos/PosY").GetComponent<TMP_InputField>().text);

        Toggle show = UI("Weapon_Editor/Panels/Projectile/Projectile_Settings/ShowProjectile_Toggle").GetComponent<Toggle>();
        show.isOn = true;
        editor.ToggleShowProjectile(show.gameObject);
        Assert.True(((WeaponProject)Field<ItemProject>(editor, "itemProject")).showProjectile);

        // Three undos reach back past the ranged toggle: isRanged is false and only one bone is
        // left, so the Projectile bone is gone.
        ctrl(KeyCode.Z);
        ctrl(KeyCode.Z);
        ctrl(KeyCode.Z);
        Assert.False(((WeaponProject)Field<ItemProject>(editor, "itemProject")).isRanged);
        Assert.Single(Field<Transform[]>(editor, "bones"));

        editor.SwitchPanel("Weapon");
        // HideWeaponTrail is expected to reset the trail end's PosY field to "0".
        editor.HideWeaponTrail();
        Assert.Equal("0", UI("Weapon_Editor/Panels/Weapon/WeaponTrail_Settings/HandleEndPos/PosY").GetComponent<TMP_InputField>().text);
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
    }

    /// <summary>
    /// SetSmoothAndGlow reads both sliders, and toggle "2" selects layer index 1, where the new
    /// voxel must appear with smoothness 40 and glow 70. When ShowAllLayers is off, the base chest
    /// mesh is expected on the Background layer and the layer mesh on Default.
    /// </summary>
    [Fact]
    public void LayerSmoothnessAndGlowGoIntoNewVoxels()
    {
        ItemCreator editor = openPlate();
        Transform draw = UI("Armor_Editor/Panels/Draw");
        draw.Find("Smooth Slider").GetComponent<Slider>().value = 40;
        draw.Find("Glow Slider").GetComponent<Slider>().value = 70;
        editor.SetSmoothAndGlow();
        Toggle layer2 = draw.Find("Layer_ToggleGroup/2").GetComponent<Toggle>();
        layer2.isOn = true;
        editor.SetLayer(layer2.gameObject);
        Drag(new Vector3(-2.5f, 30.5f, 2f), new Vector3(-2.5f, 30.5f, 2f));

        VoxelData voxel = Voxels(editor, "Chest", 1)[new Vector3Int(-3, 30, 2)];
        Assert.Equal(40, voxel.colorData.smoothness);
        Assert.Equal(70, voxel.colorData.glow);
        Assert.Equal("70", draw.Find("Glow Slider/Handle Slide Area/Handle/Text").GetComponent<TextMeshProUGUI>().text);

        Toggle allLayers = draw.Find("ShowAllLayers_Toggle").GetComponent<Toggle>();
        allLayers.isOn = false;
        editor.ToggleShowAllLayers(allLayers.gameObject);
        Assert.Equal(LayerMask.NameToLayer("Background"), GameObject.Find("ItemCreator/Character/Human/Meshes/Chest").layer);
        Assert.Equal(LayerMask.NameToLayer("Default"), GameObject.Find("ItemCreator/Character/Human/Meshes/Chest/Chest_Layer1").layer);
    }
}

/*
 * Builds in code the object tree the item editor looks up by name, and gives tests helpers to
 * write custom project files, make voxel box projects, find UI objects, drag the mouse in world
 * space and read private editor fields. Open builds both rigs and loads the scene. After one frame
 * it builds the UI and ItemCreator objects, then runs one more frame. Build adds the ItemCreator
 * component last, after every object it looks up exists, and then hands it to each colour picker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The ItemCreator scene's objects the editor finds: the UI canvas (Startup menus, Armor and Weapon editors with
/// their panels, popups), an EventSystem and the ItemCreator with its camera pivot, thumbnail camera, handles and
/// Character holder. Open() boots the game, builds the rigs, loads the ItemCreator scene and runs the editor's Start.
/// </summary>
public static class ItemCreatorScene
{
    /// <summary>
    /// The bone order of the rig's armature (Rig.Build), as the editor indexes bones.
    /// </summary>
    public static readonly string[] bones = { "Chest", "Hips", "UpperLeg_R", "LowerLeg_R", "UpperLeg_L", "LowerLeg_L", "Head", "UpperArm_R", "LowerArm_R", "UpperArm_L", "LowerArm_L" };

    public static ItemCreator Open()
    {
        // Both armatures are built before the scene loads, since the editor indexes bones in the
        // rig's order.
        Rig.Build("Human");
        Rig.Build("Dragon");
        SceneManager.LoadScene("ItemCreator");
        // A scene load takes effect on the next frame; objects made before it would belong to the
        // scene being replaced.
        EngineLoop.Frame();
        ItemCreator editor = Build();
        // The frame after the ItemCreator component is added.
        EngineLoop.Frame();
        return editor;
    }

    public static ItemCreator Build()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Transform canvas = SceneBuilder.Child(new GameObject("UI").transform, "Canvas");
        // OfficialItem_Toggle sits under DebugMode_Toggle, so hiding the parent hides both.
        SceneBuilder.Child(SceneBuilder.Child(canvas, "DebugMode_Toggle", typeof(Toggle)), "OfficialItem_Toggle", typeof(Toggle));
        canvas.Find("DebugMode_Toggle").gameObject.SetActive(false);

        Transform startup = SceneBuilder.Child(canvas, "Startup");
        SceneBuilder.Child(startup, "CreateNewArmor_Button").gameObject.SetActive(false);
        SceneBuilder.Child(startup, "Armature Dropdown", typeof(TMP_Dropdown));
        // The armature icon template: a name text with UIObjectData and a thumbnail.
        Transform armatureIcon = SceneBuilder.Child(startup, "Armature_Menu/Viewport/Content/Item_Template");
        SceneBuilder.Child(armatureIcon, "Name", typeof(TextMeshProUGUI), typeof(UIObjectData));
        SceneBuilder.Child(armatureIcon, "Thumbnail", typeof(RawImage));
        SceneBuilder.Child(startup, "Item_Menus");
        // Item_Menus starts empty. Icon later searches
        // Item_Menus/<armature>/Item_Menu/Viewport/<type>, so these names must stay as they are.
        Transform menu = SceneBuilder.Child(startup, "Item_Menu_Parent_Template");
        SceneBuilder.Child(menu, "Item_Menu", typeof(ScrollRect));
        itemIcon(SceneBuilder.Child(menu, "Item_Menu/Viewport/Content/Item_Template", typeof(ItemInfo), typeof(CanvasGroup)));
        SceneBuilder.Child(SceneBuilder.Child(menu, "Item_Tabs/ItemType", typeof(UIObjectData)), "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));

        // Both editors get Draw, Stats and Traits, which editorUI fills. The weapon editor's extra
        // panels are filled by weaponPanels.
        editorUI(canvas, "Armor_Editor", "Draw", "Stats", "Traits");
        SceneBuilder.Child(canvas, "Armor_Editor/SetDefaultEditPermissions_Button").gameObject.SetActive(false);
        Transform weaponEditor = editorUI(canvas, "Weapon_Editor", "Draw", "Weapon", "JointLimits", "Projectile", "Stats", "Traits");
        weaponPanels(weaponEditor.Find("Panels"));

        SceneBuilder.Child(canvas, "ResetItemCreator_Popup").gameObject.SetActive(false);
        SceneBuilder.Child(canvas, "ExportItem_Popup").gameObject.SetActive(false);
        // The upload popup's children are built before it is hidden. The other two popups are
        // hidden empty.
        Transform upload = SceneBuilder.Child(canvas, "UploadProgress_Popup");
        SceneBuilder.Child(upload, "Title/Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        SceneBuilder.Child(upload, "Title/Message/Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        SceneBuilder.Child(upload, "Title/Message/Close_Button", typeof(CanvasGroup));
        upload.gameObject.SetActive(false);

        GameObject root = new GameObject("ItemCreator");
        root.AddComponent<AudioSource>();
        SceneBuilder.Child(root.transform, "CamPivot/Main Camera", typeof(Camera));
        // The thumbnail camera renders into a 64 by 64 texture with a 24-bit depth buffer.
        SceneBuilder.Child(root.transform, "Thumbnail Camera", typeof(Camera)).GetComponent<Camera>().targetTexture = new RenderTexture(64, 64, 24);
        root.transform.Find("Thumbnail Camera").gameObject.SetActive(false);
        SceneBuilder.Child(root.transform, "VoxelCursor");
        SceneBuilder.Child(root.transform, "Character");
        foreach (string handle in new string[] { "HandleA", "HandleB" })
        {
            Transform h = SceneBuilder.Child(root.transform, handle, typeof(HandleControl), typeof(BoxCollider));
            // The handles are put on the WorldUI layer and start hidden.
            h.gameObject.layer = LayerMask.NameToLayer("WorldUI");
            h.gameObject.SetActive(false);
        }
        ItemCreator editor = root.AddComponent<ItemCreator>();
        // Inactive objects are included, so pickers inside hidden editors also get the editor.
        foreach (ColorPickerControl picker in canvas.GetComponentsInChildren<ColorPickerControl>(true))
        {
            picker.itemCreator = editor;
        }
        return editor;
    }

    private static void itemIcon(Transform icon)
    {
        SceneBuilder.Child(icon, "Name", typeof(TextMeshProUGUI));
        SceneBuilder.Child(icon, "Thumbnail", typeof(RawImage));
        SceneBuilder.Child(icon, "WorkshopItem_Icon");
        SceneBuilder.Child(icon, "CustomItem_Icon");
        SceneBuilder.Child(icon, "Delete_Button");
    }

    /// <summary>
    /// Every panel name gets both a button under Panel_Buttons and a panel under Panels. The list
    /// must include Draw, Stats and Traits, which are looked up by name below.
    /// </summary>
    private static Transform editorUI(Transform canvas, string name, params string[] panels)
    {
        Transform editor = SceneBuilder.Child(canvas, name);
        SceneBuilder.Child(editor, "Filename_Input", typeof(TMP_InputField));
        SceneBuilder.Child(editor, "Save_Button", typeof(CanvasGroup));
        SceneBuilder.Child(editor, "Export_Button", typeof(CanvasGroup));
        SceneBuilder.Child(editor, "UploadToWorkshop_Button", typeof(CanvasGroup));
        foreach (string panel in panels)
        {
            SceneBuilder.Child(editor, "Panel_Buttons/" + panel);
            SceneBuilder.Child(editor, "Panels/" + panel);
        }

        Transform draw = editor.Find("Panels/Draw");
        SceneBuilder.Child(draw, "ColorGradientBox", typeof(ColorPickerControl));
        SceneBuilder.Child(draw, "Bone Dropdown", typeof(TMP_Dropdown));
        SceneBuilder.Child(draw, "Joint Dropdown", typeof(TMP_Dropdown), typeof(CanvasGroup));
        SceneBuilder.Child(draw, "Tool Dropdown", typeof(TMP_Dropdown));
        // Opacity runs 0 to 255; smoothing and glow run 0 to 100.
        slider(draw, "Opacity Slider", 0, 255);
        slider(draw, "Smooth Slider", 0, 100);
        slider(draw, "Glow Slider", 0, 100);
        SceneBuilder.Child(draw, "ShowAllLayers_Toggle", typeof(Toggle));
        SceneBuilder.Child(draw, "ShowDefaultVoxels_Toggle", typeof(Toggle));
        SceneBuilder.Child(draw, "LimbSymmetry_Toggle", typeof(Toggle), typeof(CanvasGroup));
        foreach (string axis in new string[] { "X", "Y", "Z" })
        {
            SceneBuilder.Child(draw, "VoxelSymmetry_Toggles/" + axis, typeof(Toggle));
        }
        ToggleGroup layers = SceneBuilder.Child(draw, "Layer_ToggleGroup", typeof(ToggleGroup)).GetComponent<ToggleGroup>();
        for (int i = 1; i <= 3; i++)
        {
            // All three layer toggles join one ToggleGroup, which keeps at most one of them on.
            SceneBuilder.Child(draw, "Layer_ToggleGroup/" + i, typeof(Toggle)).GetComponent<Toggle>().group = layers;
        }

        Transform stats = editor.Find("Panels/Stats");
        // Health alone also gets a CanvasGroup.
        slider(stats, "BasicStats/Health", 1, 200).gameObject.AddComponent<CanvasGroup>();
        slider(stats, "BasicStats/Mass", 1, 200);
        slider(stats, "BasicStats/MeleeDamage", 0, 200);
        slider(stats, "RangedStats/RangedDamage", 0, 200);
        slider(stats, "RangedStats/FiringKnockback", 0, 200);
        slider(stats, "RangedStats/ProjectileSpeed", 0, 200);
        slider(stats, "RangedStats/ReloadTime", 0, 10);

        Transform traits = editor.Find("Panels/Traits");
        SceneBuilder.Child(traits, "ItemTrait_Menus");
        Transform traitMenu = SceneBuilder.Child(traits, "ItemTrait_Menu_Parent_Template");
        SceneBuilder.Child(traitMenu, "ItemTrait_Menu", typeof(ScrollRect));
        traitRow(SceneBuilder.Child(traitMenu, "ItemTrait_Menu/Viewport/Content/ItemTrait_Template", typeof(CanvasGroup)));
        SceneBuilder.Child(traitMenu, "ItemTrait_Tabs/ItemTraitType/Text", typeof(TextMeshProUGUI));
        // A second trait template, for the list of traits chosen for the item.
        traitRow(SceneBuilder.Child(traits, "SelectedItemTraits_Menu/ItemTraits_List/ItemTrait_Template"));
        return editor;
    }

    /// <summary>
    /// Each trait row has a name, a text for each of six stats, and hidden selection bars.
    /// </summary>
    private static void traitRow(Transform row)
    {
        SceneBuilder.Child(row, "Name", typeof(TextMeshProUGUI));
        foreach (string stat in new string[] { "Health", "Mass", "MeleeDamage", "RangedDamage", "ProjectileSpeed", "ReloadTime" })
        {
            SceneBuilder.Child(row, "Stats/Stats_List/" + stat + "/Text", typeof(TextMeshProUGUI));
        }
        SceneBuilder.Child(row, "SelectionBars").gameObject.SetActive(false);
    }

    /// <summary>
    /// Expects Panels to already hold Weapon, JointLimits and Projectile, as editorUI made them for
    /// the weapon editor.
    /// </summary>
    private static void weaponPanels(Transform panels)
    {
        Transform weapon = panels.Find("Weapon");
        SceneBuilder.Child(weapon, "WeaponType_Dropdown", typeof(TMP_Dropdown));
        SceneBuilder.Child(weapon, "WeaponTrail_Toggle", typeof(Toggle));
        SceneBuilder.Child(weapon, "WeaponTrail_Settings", typeof(CanvasGroup));
        positionFields(weapon, "WeaponTrail_Settings/HandleStartPos");
        positionFields(weapon, "WeaponTrail_Settings/HandleEndPos");

        Transform limits = panels.Find("JointLimits");
        SceneBuilder.Child(limits, "TwoHanded_Toggle", typeof(Toggle));
        SceneBuilder.Child(limits, "Arm_L", typeof(CanvasGroup));
        foreach (string arm in new string[] { "Arm_R/UpperArmR", "Arm_R/LowerArmR", "Arm_L/UpperArmL", "Arm_L/LowerArmL" })
        {
            // Each arm path is joined with the suffix, so "Arm_R/UpperArmR" becomes
            // "Arm_R/UpperArmRDefaultAngle_Slider". Each slider ranges from -180 to 180.
            slider(limits, arm + "DefaultAngle_Slider", -180, 180).gameObject.AddComponent<SliderControl>();
        }
        foreach (string angle in new string[] { "Minimum", "Maximum", "Default" })
        {
            // Gives Weapon/MinimumAngle_Slider, Weapon/MaximumAngle_Slider and
            // Weapon/DefaultAngle_Slider, each with a matching Angle_Line object.
            slider(limits, "Weapon/" + angle + "Angle_Slider", -180, 180).gameObject.AddComponent<SliderControl>();
            SceneBuilder.Child(limits, "Weapon/" + angle + "Angle_Line");
        }

        Transform projectile = panels.Find("Projectile");
        SceneBuilder.Child(projectile, "Ranged_Toggle", typeof(Toggle));
        Transform settings = SceneBuilder.Child(projectile, "Projectile_Settings", typeof(CanvasGroup));
        SceneBuilder.Child(settings, "ProjectileType_Dropdown", typeof(TMP_Dropdown));
        SceneBuilder.Child(settings, "FiringStyle_Dropdown", typeof(TMP_Dropdown));
        SceneBuilder.Child(settings, "ShowProjectile_Toggle", typeof(Toggle));
        positionFields(settings, "HandleStartPos");
        positionFields(settings, "HandleEndPos");
        SceneBuilder.Child(settings, "FiringDirection/Label");
        foreach (string direction in new string[] { "X-", "X+", "Y-", "Y+", "Z-", "Z+" })
        {
            // One toggle per axis direction, six in all.
            SceneBuilder.Child(settings, "FiringDirection/" + direction, typeof(Toggle));
        }
    }

    private static void positionFields(Transform parent, string path)
    {
        foreach (string axis in new string[] { "PosX", "PosY", "PosZ" })
        {
            // Each axis field starts with the text "0".
            SceneBuilder.Child(parent, path + "/" + axis, typeof(TMP_InputField)).GetComponent<TMP_InputField>().text = "0";
        }
    }

    private static Transform slider(Transform parent, string path, float min, float max)
    {
        // Sliders take whole numbers only, and the value text sits on the handle.
        Transform t = SceneBuilder.Child(parent, path, typeof(Slider));
        Slider s = t.GetComponent<Slider>();
        s.minValue = min;
        s.maxValue = max;
        s.wholeNumbers = true;
        SceneBuilder.Child(t, "Handle Slide Area/Handle/Text", typeof(TextMeshProUGUI));
        return t;
    }

    /// <summary>
    /// Writes a custom project file where the game keeps them (Addons/&lt;armature&gt;/&lt;type&gt;/), in the game's format,
    /// before Boot so ItemDatabase loads it.
    /// </summary>
    public static void WriteProject(ItemProject project, string fileName)
    {
        // Project files end in .fh2ap or .fh2wp, unlike exported items (.fh2a or .fh2w). They go
        // in Addons beside the Application.dataPath folder.
        string type = project is WeaponProject ? "Weapon" : "Armor";
        string folder = Application.dataPath + "/../Addons/" + project.armatureName + "/" + type + "/";
        Directory.CreateDirectory(folder);
        // Projects are serialized with the Vector3, Vector3Int and Color32 converters, not the
        // list converters used for exported items.
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.Converters.Add(new Vector3JsonConverter());
        settings.Converters.Add(new Vector3IntJsonConverter());
        settings.Converters.Add(new Color32JsonConverter());
        File.WriteAllText(folder + fileName + (type == "Armor" ? ".fh2ap" : ".fh2wp"), ItemCreator.ed(JsonConvert.SerializeObject(project, settings)));
    }

    /// <summary>
    /// A project whose given bone holds one box of identical voxels on layer 0.
    /// </summary>
    public static T Project<T>(string name, string bone, Vector3Int start, Vector3Int end, VoxelData voxel) where T : ItemProject, new()
    {
        T project = new T();
        project.itemName = name;
        project.creatorID = "7";
        project.armatureName = "Human";
        // The trait names are written as "NoTrait", without a space.
        project.itemTraits = new List<string> { "NoTrait", "NoTrait" };
        return Box(project, bone, start, end, voxel);
    }

    /// <summary>
    /// Adds a box of identical voxels (inclusive corners) to layer 0 of a bone.
    /// </summary>
    public static T Box<T>(T project, string bone, Vector3Int start, Vector3Int end, VoxelData voxel) where T : ItemProject
    {
        // The first time a bone is used it gets three empty layer lists. Box only ever adds to
        // layer 0, so calling it again on the same bone adds another cluster there.
        if (!project.voxelClusters.ContainsKey(bone))
        {
            project.voxelClusters[bone] = new List<List<VoxelCluster>> { new List<VoxelCluster>(), new List<VoxelCluster>(), new List<VoxelCluster>() };
        }
        // A weapon project's bones are Weapon_R (0) and Projectile (1).
        voxel.boneIndex = project is WeaponProject ? (bone == "Projectile" ? 1 : 0) : Array.IndexOf(bones, bone);
        VoxelCluster cluster = new VoxelCluster();
        cluster.voxel = voxel;
        cluster.startPos = start;
        cluster.endPos = end;
        project.voxelClusters[bone][0].Add(cluster);
        return project;
    }

    public static VoxelData Voxel(Color32 color, VoxelData.EditPermissions permissions = VoxelData.EditPermissions.Full)
    {
        VoxelData voxel = new VoxelData();
        // The colour is stored with both extra ColorData values at 0.
        voxel.colorData = new ColorData(color, 0, 0);
        voxel.editPermissions = permissions;
        if (permissions != VoxelData.EditPermissions.Full)
        {
            // A default colour is set only when editing is limited, and it matches the starting
            // colour.
            voxel.defaultColorData = new ColorData(color, 0, 0);
        }
        return voxel;
    }

    /// <summary>
    /// The item icon of a project in the Startup item menu of its armature.
    /// </summary>
    public static GameObject Icon(string armature, string type, string uniqueName)
    {
        // GameObject.Find returns null when the menu path is missing, and .transform then throws.
        Transform content = GameObject.Find("UI/Canvas/Startup/Item_Menus/" + armature + "/Item_Menu/Viewport/" + type).transform;
        // Inactive icons are searched too. Null is returned when no icon has the unique name.
        foreach (ItemInfo info in content.GetComponentsInChildren<ItemInfo>(true))
        {
            if (info.uniqueName == uniqueName)
            {
                return info.gameObject;
            }
        }
        return null;
    }

    public static Transform UI(string path)
    {
        // GameObject.Find only sees the active UI root, while Transform.Find also reaches inactive
        // children such as the hidden popups.
        return GameObject.Find("UI").transform.Find("Canvas/" + path);
    }

    /// <summary>
    /// Presses the left button over world point a, moves to b and releases, a frame each.
    /// </summary>
    public static void Drag(Vector3 a, Vector3 b)
    {
        // Three frames: hover at a, press, then move to b and release within the same frame.
        Input.mousePosition = aim(a);
        EngineLoop.Frame();
        Input.SetMouseButton(0, true);
        EngineLoop.Frame();
        Input.mousePosition = aim(b);
        Input.SetMouseButton(0, false);
        EngineLoop.Frame();
    }

    private static Vector3 aim(Vector3 target)
    {
        // Converts through the editor's main camera; the z of the result is the depth from the
        // camera.
        return GameObject.Find("ItemCreator/CamPivot/Main Camera").GetComponent<Camera>().WorldToScreenPoint(target);
    }

    public static T Field<T>(object target, string name)
    {
        // Finds an instance or static field, public or not, on the target's runtime type. A
        // missing name gives null from GetField, and the call then throws.
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public).GetValue(target);
    }

    /// <summary>
    /// Layer 0 of a bone in the editor's open project.
    /// </summary>
    public static Dictionary<Vector3Int, VoxelData> Voxels(ItemCreator editor, string bone, int layer = 0)
    {
        // The editor's private itemProject holds one voxel dictionary per bone and layer; layer
        // defaults to 0.
        return Field<ItemProject>(editor, "itemProject").voxelDictionaries[bone][layer];
    }
}

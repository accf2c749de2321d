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
        Rig.Build("Human");
        Rig.Build("Dragon");
        SceneManager.LoadScene("ItemCreator");
        EngineLoop.Frame();
        ItemCreator editor = Build();
        EngineLoop.Frame();
        return editor;
    }

    public static ItemCreator Build()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Transform canvas = node(new GameObject("UI").transform, "Canvas");
        node(node(canvas, "DebugMode_Toggle", typeof(Toggle)), "OfficialItem_Toggle", typeof(Toggle));
        canvas.Find("DebugMode_Toggle").gameObject.SetActive(false);

        Transform startup = node(canvas, "Startup");
        node(startup, "CreateNewArmor_Button").gameObject.SetActive(false);
        node(startup, "Armature Dropdown", typeof(TMP_Dropdown));
        Transform armatureIcon = node(startup, "Armature_Menu/Viewport/Content/Item_Template");
        node(armatureIcon, "Name", typeof(TextMeshProUGUI), typeof(UIObjectData));
        node(armatureIcon, "Thumbnail", typeof(RawImage));
        node(startup, "Item_Menus");
        Transform menu = node(startup, "Item_Menu_Parent_Template");
        node(menu, "Item_Menu", typeof(ScrollRect));
        itemIcon(node(menu, "Item_Menu/Viewport/Content/Item_Template", typeof(ItemInfo), typeof(CanvasGroup)));
        node(node(menu, "Item_Tabs/ItemType", typeof(UIObjectData)), "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));

        editorUI(canvas, "Armor_Editor", "Draw", "Stats", "Traits");
        node(canvas, "Armor_Editor/SetDefaultEditPermissions_Button").gameObject.SetActive(false);
        Transform weaponEditor = editorUI(canvas, "Weapon_Editor", "Draw", "Weapon", "JointLimits", "Projectile", "Stats", "Traits");
        weaponPanels(weaponEditor.Find("Panels"));

        node(canvas, "ResetItemCreator_Popup").gameObject.SetActive(false);
        node(canvas, "ExportItem_Popup").gameObject.SetActive(false);
        Transform upload = node(canvas, "UploadProgress_Popup");
        node(upload, "Title/Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        node(upload, "Title/Message/Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        node(upload, "Title/Message/Close_Button", typeof(CanvasGroup));
        upload.gameObject.SetActive(false);

        GameObject root = new GameObject("ItemCreator");
        root.AddComponent<AudioSource>();
        node(root.transform, "CamPivot/Main Camera", typeof(Camera));
        node(root.transform, "Thumbnail Camera", typeof(Camera)).GetComponent<Camera>().targetTexture = new RenderTexture(64, 64, 24);
        root.transform.Find("Thumbnail Camera").gameObject.SetActive(false);
        node(root.transform, "VoxelCursor");
        node(root.transform, "Character");
        foreach (string handle in new string[] { "HandleA", "HandleB" })
        {
            Transform h = node(root.transform, handle, typeof(HandleControl), typeof(BoxCollider));
            h.gameObject.layer = LayerMask.NameToLayer("WorldUI");
            h.gameObject.SetActive(false);
        }
        ItemCreator editor = root.AddComponent<ItemCreator>();
        foreach (ColorPickerControl picker in canvas.GetComponentsInChildren<ColorPickerControl>(true))
        {
            picker.itemCreator = editor;
        }
        return editor;
    }

    /// <summary>
    /// Finds or creates each part of the path under parent; the last part gets the components.
    /// </summary>
    public static Transform node(Transform parent, string path, params Type[] components)
    {
        foreach (string name in path.Split('/'))
        {
            Transform child = parent.Find(name);
            if (child == null)
            {
                child = new GameObject(name, typeof(RectTransform)).transform;
                child.SetParent(parent, false);
            }
            parent = child;
        }
        foreach (Type component in components)
        {
            parent.gameObject.AddComponent(component);
        }
        return parent;
    }

    private static void itemIcon(Transform icon)
    {
        node(icon, "Name", typeof(TextMeshProUGUI));
        node(icon, "Thumbnail", typeof(RawImage));
        node(icon, "WorkshopItem_Icon");
        node(icon, "CustomItem_Icon");
        node(icon, "Delete_Button");
    }

    private static Transform editorUI(Transform canvas, string name, params string[] panels)
    {
        Transform editor = node(canvas, name);
        node(editor, "Filename_Input", typeof(TMP_InputField));
        node(editor, "Save_Button", typeof(CanvasGroup));
        node(editor, "Export_Button", typeof(CanvasGroup));
        node(editor, "UploadToWorkshop_Button", typeof(CanvasGroup));
        foreach (string panel in panels)
        {
            node(editor, "Panel_Buttons/" + panel);
            node(editor, "Panels/" + panel);
        }

        Transform draw = editor.Find("Panels/Draw");
        node(draw, "ColorGradientBox", typeof(ColorPickerControl));
        node(draw, "Bone Dropdown", typeof(TMP_Dropdown));
        node(draw, "Joint Dropdown", typeof(TMP_Dropdown), typeof(CanvasGroup));
        node(draw, "Tool Dropdown", typeof(TMP_Dropdown));
        slider(draw, "Opacity Slider", 0, 255);
        slider(draw, "Smooth Slider", 0, 100);
        slider(draw, "Glow Slider", 0, 100);
        node(draw, "ShowAllLayers_Toggle", typeof(Toggle));
        node(draw, "ShowDefaultVoxels_Toggle", typeof(Toggle));
        node(draw, "LimbSymmetry_Toggle", typeof(Toggle), typeof(CanvasGroup));
        foreach (string axis in new string[] { "X", "Y", "Z" })
        {
            node(draw, "VoxelSymmetry_Toggles/" + axis, typeof(Toggle));
        }
        ToggleGroup layers = node(draw, "Layer_ToggleGroup", typeof(ToggleGroup)).GetComponent<ToggleGroup>();
        for (int i = 1; i <= 3; i++)
        {
            node(draw, "Layer_ToggleGroup/" + i, typeof(Toggle)).GetComponent<Toggle>().group = layers;
        }

        Transform stats = editor.Find("Panels/Stats");
        slider(stats, "BasicStats/Health", 1, 200).gameObject.AddComponent<CanvasGroup>();
        slider(stats, "BasicStats/Mass", 1, 200);
        slider(stats, "BasicStats/MeleeDamage", 0, 200);
        slider(stats, "RangedStats/RangedDamage", 0, 200);
        slider(stats, "RangedStats/FiringKnockback", 0, 200);
        slider(stats, "RangedStats/ProjectileSpeed", 0, 200);
        slider(stats, "RangedStats/ReloadTime", 0, 10);

        Transform traits = editor.Find("Panels/Traits");
        node(traits, "ItemTrait_Menus");
        Transform traitMenu = node(traits, "ItemTrait_Menu_Parent_Template");
        node(traitMenu, "ItemTrait_Menu", typeof(ScrollRect));
        traitRow(node(traitMenu, "ItemTrait_Menu/Viewport/Content/ItemTrait_Template", typeof(CanvasGroup)));
        node(traitMenu, "ItemTrait_Tabs/ItemTraitType/Text", typeof(TextMeshProUGUI));
        traitRow(node(traits, "SelectedItemTraits_Menu/ItemTraits_List/ItemTrait_Template"));
        return editor;
    }

    private static void traitRow(Transform row)
    {
        node(row, "Name", typeof(TextMeshProUGUI));
        foreach (string stat in new string[] { "Health", "Mass", "MeleeDamage", "RangedDamage", "ProjectileSpeed", "ReloadTime" })
        {
            node(row, "Stats/Stats_List/" + stat + "/Text", typeof(TextMeshProUGUI));
        }
        node(row, "SelectionBars").gameObject.SetActive(false);
    }

    private static void weaponPanels(Transform panels)
    {
        Transform weapon = panels.Find("Weapon");
        node(weapon, "WeaponType_Dropdown", typeof(TMP_Dropdown));
        node(weapon, "WeaponTrail_Toggle", typeof(Toggle));
        node(weapon, "WeaponTrail_Settings", typeof(CanvasGroup));
        positionFields(weapon, "WeaponTrail_Settings/HandleStartPos");
        positionFields(weapon, "WeaponTrail_Settings/HandleEndPos");

        Transform limits = panels.Find("JointLimits");
        node(limits, "TwoHanded_Toggle", typeof(Toggle));
        node(limits, "Arm_L", typeof(CanvasGroup));
        foreach (string arm in new string[] { "Arm_R/UpperArmR", "Arm_R/LowerArmR", "Arm_L/UpperArmL", "Arm_L/LowerArmL" })
        {
            slider(limits, arm + "DefaultAngle_Slider", -180, 180).gameObject.AddComponent<SliderControl>();
        }
        foreach (string angle in new string[] { "Minimum", "Maximum", "Default" })
        {
            slider(limits, "Weapon/" + angle + "Angle_Slider", -180, 180).gameObject.AddComponent<SliderControl>();
            node(limits, "Weapon/" + angle + "Angle_Line");
        }

        Transform projectile = panels.Find("Projectile");
        node(projectile, "Ranged_Toggle", typeof(Toggle));
        Transform settings = node(projectile, "Projectile_Settings", typeof(CanvasGroup));
        node(settings, "ProjectileType_Dropdown", typeof(TMP_Dropdown));
        node(settings, "FiringStyle_Dropdown", typeof(TMP_Dropdown));
        node(settings, "ShowProjectile_Toggle", typeof(Toggle));
        positionFields(settings, "HandleStartPos");
        positionFields(settings, "HandleEndPos");
        node(settings, "FiringDirection/Label");
        foreach (string direction in new string[] { "X-", "X+", "Y-", "Y+", "Z-", "Z+" })
        {
            node(settings, "FiringDirection/" + direction, typeof(Toggle));
        }
    }

    private static void positionFields(Transform parent, string path)
    {
        foreach (string axis in new string[] { "PosX", "PosY", "PosZ" })
        {
            node(parent, path + "/" + axis, typeof(TMP_InputField)).GetComponent<TMP_InputField>().text = "0";
        }
    }

    private static Transform slider(Transform parent, string path, float min, float max)
    {
        Transform t = node(parent, path, typeof(Slider));
        Slider s = t.GetComponent<Slider>();
        s.minValue = min;
        s.maxValue = max;
        s.wholeNumbers = true;
        node(t, "Handle Slide Area/Handle/Text", typeof(TextMeshProUGUI));
        return t;
    }

    /// <summary>
    /// Writes a custom project file where the game keeps them (Addons/&lt;armature&gt;/&lt;type&gt;/), in the game's format,
    /// before Boot so ItemDatabase loads it.
    /// </summary>
    public static void WriteProject(ItemProject project, string fileName)
    {
        string type = project is WeaponProject ? "Weapon" : "Armor";
        string folder = Application.dataPath + "/../Addons/" + project.armatureName + "/" + type + "/";
        Directory.CreateDirectory(folder);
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
        project.itemTraits = new List<string> { "NoTrait", "NoTrait" };
        return Box(project, bone, start, end, voxel);
    }

    /// <summary>
    /// Adds a box of identical voxels (inclusive corners) to layer 0 of a bone.
    /// </summary>
    public static T Box<T>(T project, string bone, Vector3Int start, Vector3Int end, VoxelData voxel) where T : ItemProject
    {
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
        voxel.colorData = new ColorData(color, 0, 0);
        voxel.editPermissions = permissions;
        if (permissions != VoxelData.EditPermissions.Full)
        {
            voxel.defaultColorData = new ColorData(color, 0, 0);
        }
        return voxel;
    }

    /// <summary>
    /// The item icon of a project in the Startup item menu of its armature.
    /// </summary>
    public static GameObject Icon(string armature, string type, string uniqueName)
    {
        Transform content = GameObject.Find("UI/Canvas/Startup/Item_Menus/" + armature + "/Item_Menu/Viewport/" + type).transform;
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
        return GameObject.Find("UI").transform.Find("Canvas/" + path);
    }

    /// <summary>
    /// Presses the left button over world point a, moves to b and releases, a frame each.
    /// </summary>
    public static void Drag(Vector3 a, Vector3 b)
    {
        Input.mousePosition = aim(a);
        EngineLoop.Frame();
        Input.SetMouseButton(0, true);
        EngineLoop.Frame();
        Input.mousePosition = aim(b);
        Input.SetMouseButton(0, false);
        EngineLoop.Frame();
    }

    /// <summary>
    /// The screen point over a world point on a voxel face, nudged by a fraction of a pixel where the ray's hit
    /// would land a hair on the inner side of the face (the editor floors the hit point).
    /// </summary>
    private static Vector3 aim(Vector3 target)
    {
        Camera cam = GameObject.Find("ItemCreator/CamPivot/Main Camera").GetComponent<Camera>();
        Vector3 screen = cam.WorldToScreenPoint(target);
        foreach (float offset in new float[] { 0f, 0.25f, -0.25f, 0.5f, -0.5f })
        {
            Vector3 nudged = screen + new Vector3(offset, offset, 0f);
            RaycastHit hit;
            if (Physics.Raycast(cam.ScreenPointToRay(nudged), out hit, 1000f, 1 << LayerMask.NameToLayer("Default")))
            {
                int axis = Mathf.Abs(hit.normal.x) > 0.5f ? 0 : Mathf.Abs(hit.normal.y) > 0.5f ? 1 : 2;
                if (hit.point[axis] >= Mathf.Round(hit.point[axis]))
                {
                    return nudged;
                }
            }
        }
        return screen;
    }

    public static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public).GetValue(target);
    }

    /// <summary>
    /// Layer 0 of a bone in the editor's open project.
    /// </summary>
    public static Dictionary<Vector3Int, VoxelData> Voxels(ItemCreator editor, string bone, int layer = 0)
    {
        return Field<ItemProject>(editor, "itemProject").voxelDictionaries[bone][layer];
    }
}

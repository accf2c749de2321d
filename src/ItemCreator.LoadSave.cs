using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public partial class ItemCreator : MonoBehaviour
{
    #region Types
    // Dropdown indices are cast to these enums and they are saved as ints, so the member order is
    // part of the file format.
    public enum ItemType { Armor, Weapon }
    public enum Armature { Human, Dragon }
    public enum Tool { Add, Delete, Paint, Eyedrop, Move, Joint, Robe, EditPermission }
    public enum WeaponType { Sharp, Blunt, Magic }
    public enum ProjectileType { Sharp, Blunt, Magic, Slash }
    public enum FiringStyle { Bow, Cannon, Wand }
    #endregion

    #region Variables
    // Key of ed, the encoding of the item and project files.
    private static string k = "VoxelRagdollItemFile";
    public static string directoryCustom;
    /// <summary>
    /// The colour of the base body's skin voxels. CharacterControl.SetSkinColor replaces it.
    /// </summary>
    public static Color32 defaultSkinColor = new Color32(255, 204, 153, 255);
    private string workshopUploadDirectory;
    private string armatureName = "Human";
    private string filename;
    private string uniqueFilename;
    // Voxel layers per bone. meshes holds layerCount entries per bone.
    private const int layerCount = 3;
    private Vector3Int dragStartPos, dragEndPos;
    private bool showDefaultVoxels = true;
    private float curCamZoom;
    private float rotSpeed = 0.25f;
    private float panSpeed = 0.2f;
    private float scrollSpeed = 1000f;
    // The camera sits on negative local z, so maxZoom (farthest) is below minZoom (nearest).
    private float minZoom = -30f;
    private float maxZoom = -300f;
    private List<Vector3> cornersDebug = new List<Vector3>();
    #endregion

    #region History
    /// <summary>
    /// Drops any redo steps after the current one and appends a snapshot of the project.
    /// </summary>
    private void saveToHistory()
    {
        history.RemoveRange(curHistoryIndex + 1, history.Count - curHistoryIndex - 1);
        history.Add(new HistoryData(itemProject));
        curHistoryIndex = history.Count - 1;
    }

    public void Undo()
    {
        if (curHistoryIndex > 0)
        {
            curHistoryIndex--;
            restoreHistory();
        }
    }

    public void Redo()
    {
        if (curHistoryIndex < history.Count - 1)
        {
            curHistoryIndex++;
            restoreHistory();
        }
    }

    /// <summary>
    /// Copies the snapshot at curHistoryIndex into itemProject, brings the projectile bone in step
    /// with isRanged, then rebuilds every mesh and the current panel.
    /// </summary>
    private void restoreHistory()
    {
        history[curHistoryIndex].Restore(itemProject);

        if (curItemType == ItemType.Weapon)
        {
            bool hasProjectileBone = Array.FindIndex(bones, x => x.name == "Projectile") > -1;
            if (((WeaponProject)itemProject).isRanged && !hasProjectileBone)
            {
                addProjectileBone();
            }
            else if (!((WeaponProject)itemProject).isRanged && hasProjectileBone)
            {
                removeProjectileBone();
            }
        }
        if (curBoneIndex >= bones.Length)
        {
            curBoneIndex = 0;
            boneDropdown.SetValueWithoutNotify(0);
        }

        for (int i = 0; i < bones.Length; i++)
        {
            generateMesh(i, !showDefaultVoxels, meshDatas, true);
        }
        reloadCurrentPanel();
    }
    #endregion

    #region Load and Save
    /// <summary>
    /// Puts a copy of the project into itemProject: the one stored in the item database under
    /// uniqueFilename, or the "No Armor" base body for a new item. Every caller passes fromFile
    /// false. The voxels are rebuilt from its clusters, every mesh is generated and the history
    /// starts over with this state.
    /// </summary>
    public void Load(bool fromFile, bool newItem = false)
    {
        string projectName = newItem ? "No Armor" : uniqueFilename;
        ItemProject sourceProject;
        if (curItemType == ItemType.Armor)
        {
            sourceProject = ItemDatabase.instance.armorProjectDictionary[armatureName][projectName];
        }
        else
        {
            sourceProject = ItemDatabase.instance.weaponProjectDictionary[armatureName][projectName];
        }

        // A round trip through the saved form gives a deep copy, so edits never reach the database.
        JsonSerializerSettings settings = itemProjectSerializerSettings();
        itemProject = (ItemProject)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(sourceProject, settings), sourceProject.GetType(), settings);

        if (curItemType == ItemType.Weapon && ((WeaponProject)itemProject).isRanged)
        {
            addProjectileBone();
        }

        itemProject.voxelDictionaries = new Dictionary<string, List<Dictionary<Vector3Int, VoxelData>>>();
        for (int boneIndex = 0; boneIndex < bones.Length; boneIndex++)
        {
            List<Dictionary<Vector3Int, VoxelData>> layerDictionaries = new List<Dictionary<Vector3Int, VoxelData>>();
            List<List<VoxelCluster>> layerClusters;
            itemProject.voxelClusters.TryGetValue(bones[boneIndex].name, out layerClusters);

            for (int layerIndex = 0; layerIndex < layerCount; layerIndex++)
            {
                Dictionary<Vector3Int, VoxelData> voxelDictionary = new Dictionary<Vector3Int, VoxelData>();
                if (layerClusters != null)
                {
                    // Every cell of a cluster's inclusive box gets its own copy of the voxel.
                    foreach (VoxelCluster voxelCluster in layerClusters[layerIndex])
                    {
                        for (int x = voxelCluster.startPos.x; x <= voxelCluster.endPos.x; x++)
                        {
                            for (int y = voxelCluster.startPos.y; y <= voxelCluster.endPos.y; y++)
                            {
                                for (int z = voxelCluster.startPos.z; z <= voxelCluster.endPos.z; z++)
                                {
                                    Vector3Int pos = new Vector3Int(x, y, z);
                                    voxelDictionary.Add(pos, HistoryData.CopyVoxel(voxelCluster.voxel, pos));
                                }
                            }
                        }
                    }
                }
                layerDictionaries.Add(voxelDictionary);
            }
            itemProject.voxelDictionaries.Add(bones[boneIndex].name, layerDictionaries);
        }

        for (int boneIndex = 0; boneIndex < bones.Length; boneIndex++)
        {
            generateMesh(boneIndex, !showDefaultVoxels, meshDatas, true);
        }

        history = new List<HistoryData>();
        curHistoryIndex = -1;
        saveToHistory();
    }

    /// <summary>
    /// Writes the project to <directoryCustom><armature>/<ItemType>/<filename>.fh2ap|.fh2wp in the
    /// form ImportItemProject reads, stores it in the item database and rebuilds the item menu.
    /// thumbnailReady is set by export, whose preview capture has already left the project
    /// thumbnail in curThumbnail; otherwise the thumbnail is captured here.
    /// </summary>
    private IEnumerator save(bool thumbnailReady)
    {
        if (!thumbnailReady)
        {
            // The same captures export uses for its preview: the whole body for armour, the
            // weapon for weapons.
            if (curItemType == ItemType.Armor)
            {
                yield return StartCoroutine(generateThumbnail(BoneControl.BoneType.Other, true));
            }
            else
            {
                yield return StartCoroutine(generateThumbnail(BoneControl.BoneType.Weapon, false));
            }
        }

        itemProject.itemName = filename;
        itemProject.creatorID = (SteamManager.Initialized) ? SteamUser.GetSteamID().ToString() : "";
        itemProject.armatureName = armatureName;
        itemProject.thumbnail = curThumbnail;

        // Voxels are saved as clusters, one list per bone and layer.
        itemProject.voxelClusters = new Dictionary<string, List<List<VoxelCluster>>>();
        for (int boneIndex = 0; boneIndex < bones.Length; boneIndex++)
        {
            List<List<VoxelCluster>> layerClusters = new List<List<VoxelCluster>>();
            for (int layerIndex = 0; layerIndex < layerCount; layerIndex++)
            {
                layerClusters.Add(generateVoxelClusters(voxelDictionaryToCube(itemProject.voxelDictionaries[bones[boneIndex].name][layerIndex])));
            }
            itemProject.voxelClusters.Add(bones[boneIndex].name, layerClusters);
        }

        JsonSerializerSettings settings = itemProjectSerializerSettings();
        string output = JsonConvert.SerializeObject(itemProject, settings);
        string extension = (curItemType == ItemType.Armor) ? "fh2ap" : "fh2wp";
        File.WriteAllText(directoryCustom + armatureName + "/" + curItemType.ToString() + "/" + filename + "." + extension, ed(output));

        // The database keeps its own copy, read back as ItemDatabase reads a custom project.
        ItemProject savedProject = ImportItemProject(armatureName, filename, curItemType);
        if (curItemType == ItemType.Armor)
        {
            ItemDatabase.instance.armorProjectDictionary[armatureName][savedProject.uniqueName] = (ArmorProject)savedProject;
        }
        else
        {
            ItemDatabase.instance.weaponProjectDictionary[armatureName][savedProject.uniqueName] = (WeaponProject)savedProject;
        }
        uniqueFilename = savedProject.uniqueName;

        generateItemMenu(armatureName);
        SwitchItemMenu(armatureName);
    }

    /// <summary>
    /// The converters project files are written and read with: save, Load's copy and ImportItemProject.
    /// </summary>
    private static JsonSerializerSettings itemProjectSerializerSettings()
    {
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.Converters.Add(new Vector2JsonConverter());
        settings.Converters.Add(new Vector3JsonConverter());
        settings.Converters.Add(new Vector3IntJsonConverter());
        settings.Converters.Add(new Color32JsonConverter());
        settings.Converters.Add(new Vector2ListJsonConverter());
        settings.Converters.Add(new Vector3ListJsonConverter());
        settings.Converters.Add(new Color32ListJsonConverter());
        settings.Converters.Add(new BoneWeightListJsonConverter());
        settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
        return settings;
    }
    #endregion

    #region Meshes
    /// <summary>
    /// Builds the InnerOutline and OuterOutline children of the bone's first layer mesh from the
    /// bone's combined mesh data, as CharacterControl does for fighters: copies of the mesh pushed
    /// out along each vertex's outline direction. size scales the thickness with the view.
    /// </summary>
    private void generateOutlines(int boneIndex, float size)
    {
        MeshData meshData = meshDatas[boneIndex];
        Transform meshTransform = meshes[boneIndex * layerCount];
        string[] outlineNames = { "InnerOutline", "OuterOutline" };
        float[] outlineThicknesses = { CharacterControl.innerOutlineThickness, CharacterControl.outerOutlineThickness };

        List<int> combinedTriangles = new List<int>();
        combinedTriangles.AddRange(meshData.triangles);
        combinedTriangles.AddRange(meshData.transparentTriangles);

        Matrix4x4[] bindPoses = new Matrix4x4[bones.Length];
        for (int i = 0; i < bindPoses.Length; i++)
        {
            bindPoses[i] = bones[i].worldToLocalMatrix;
        }

        for (int outlineIndex = 0; outlineIndex < outlineNames.Length; outlineIndex++)
        {
            Transform outlineTransform = meshTransform.Find(outlineNames[outlineIndex]);
            if (outlineTransform == null)
            {
                outlineTransform = new GameObject(outlineNames[outlineIndex]).transform;
                outlineTransform.parent = meshTransform;
                outlineTransform.localPosition = Vector3.zero;
                outlineTransform.localRotation = Quaternion.identity;
                outlineTransform.localScale = Vector3.one;
                outlineTransform.gameObject.layer = LayerMask.NameToLayer("Outline");

                SkinnedMeshRenderer outlineRenderer = outlineTransform.gameObject.AddComponent<SkinnedMeshRenderer>();
                outlineRenderer.sharedMaterial = (Material)Resources.Load("Materials/" + outlineNames[outlineIndex] + "_Mat");
                outlineRenderer.updateWhenOffscreen = true;
                outlineRenderer.skinnedMotionVectors = false;
            }

            List<Vector3> outlineVertices = new List<Vector3>();
            for (int i = 0; i < meshData.vertices.Count; i++)
            {
                Vector3 outlineDir = meshData.outlineVertices[i] - meshData.vertices[i];
                outlineVertices.Add(meshData.vertices[i] + outlineDir * outlineThicknesses[outlineIndex] * size);
            }

            Mesh mesh = new Mesh();
            mesh.SetVertices(outlineVertices);
            mesh.SetTriangles(combinedTriangles, 0);
            mesh.SetNormals(meshData.normals);
            mesh.boneWeights = meshData.boneWeights.ToArray();
            mesh.bindposes = bindPoses;
            mesh.RecalculateBounds();

            SkinnedMeshRenderer curOutlineRenderer = outlineTransform.GetComponent<SkinnedMeshRenderer>();
            curOutlineRenderer.bones = bones;
            curOutlineRenderer.sharedMesh = mesh;
        }
    }

    /// <summary>
    /// Run after voxels were moved: a joint or robe flag stays only on a voxel that still sits
    /// where setVoxelJointIndex or toggleVoxelIsRobe would allow it.
    /// </summary>
    public void ValidateVoxels(int boneIndex, int layerIndex)
    {
        foreach (VoxelData voxelData in itemProject.voxelDictionaries[bones[boneIndex].name][layerIndex].Values)
        {
            if (voxelData.jointIndex > -1)
            {
                int jointIndex = voxelData.jointIndex;
                voxelData.jointIndex = -1;
                setVoxelJointIndex(voxelData, boneIndex, layerIndex, jointIndex, true);
            }
            if (voxelData.isRobe)
            {
                voxelData.isRobe = false;
                toggleVoxelIsRobe(voxelData, true, boneIndex, layerIndex, true);
            }
        }
    }

    public void ToggleDefaultVoxelVisibility(GameObject uiObject)
    {
        showDefaultVoxels = uiObject.GetComponent<Toggle>().isOn;
        for (int i = 0; i < bones.Length; i++)
        {
            generateMesh(i, !showDefaultVoxels, meshDatas, true);
        }
    }
    #endregion

    #region Buttons
    public void ToggleExportItemPopup()
    {
        GameObject popup = GameObject.Find("UI/Canvas/ExportItem_Popup");
        popup.SetActive(!popup.activeSelf);
        popupActive = popup.activeSelf;
    }

    public void SaveItemProject()
    {
        StartCoroutine(save(false));
    }

    public void ExportItem()
    {
        StartCoroutine(export());
    }

    public void UploadItemToWorkshop()
    {
        StartCoroutine(export(true));
    }

    /// <summary>
    /// Called by an item icon's Delete_Button: deletes that project's file and database entry and
    /// rebuilds the item menu.
    /// </summary>
    public void DeleteItemProject(GameObject uiObject)
    {
        itemProjectToDelete = uiObject.transform.parent.GetComponent<ItemInfo>();
        // The icon sits in the content holder named after its item type.
        ItemType itemType = (ItemType)Enum.Parse(typeof(ItemType), itemProjectToDelete.transform.parent.name);
        string extension = (itemType == ItemType.Armor) ? "fh2ap" : "fh2wp";

        File.Delete(directoryCustom + armatureName + "/" + itemType.ToString() + "/" + itemProjectToDelete.itemName + "." + extension);
        if (itemType == ItemType.Armor)
        {
            ItemDatabase.instance.armorProjectDictionary[armatureName].Remove(itemProjectToDelete.uniqueName);
        }
        else
        {
            ItemDatabase.instance.weaponProjectDictionary[armatureName].Remove(itemProjectToDelete.uniqueName);
        }
        itemProjectToDelete = null;

        generateItemMenu(armatureName);
        SwitchItemMenu(armatureName);
    }
    #endregion
}

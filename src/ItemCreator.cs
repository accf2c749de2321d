/*
 * Lifecycle part of a voxel item editor split across partial class files. The fields hold the
 * editor's state: current tool, color, bone, joint and layer selection, symmetry flags, undo
 * history, and the materials and meshes loaded from Resources. OnEnable creates the Steam Workshop
 * call results, but only when Steam is initialized, and subscribes to handle drag events;
 * OnDisable removes those subscriptions. Start loads assets, finds the camera and cursor, fills
 * the armature dropdown with localized names, builds the menus, and finally resets the editor.
 * OnDrawGizmos draws scene-view debug shapes for joints and the thumbnail framing bounds.
 */
using Newtonsoft.Json;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class ItemCreator : MonoBehaviour
{
    #region Variables
    [SerializeField] private bool editing;
    [SerializeField] private Transform voxelCursor;
    [SerializeField] private bool dragging;
    [SerializeField] private TMP_Dropdown armatureDropdown;
    [SerializeField] private TextMeshProUGUI redText, greenText, blueText, smoothText, glowText;
    [SerializeField] private TMP_Dropdown boneDropdown;
    [SerializeField] private TMP_Dropdown jointDropdown;
    [SerializeField] private TMP_Dropdown toolDropdown;

    private ItemType curItemType;
    private ItemCreator.Tool curTool;
    private Color32 curColor;
    /// <summary>
    /// Smoothness and glow are stored as bytes, so each spans 0 to 255.
    /// </summary>
    private byte curSmooth, curGlow;
    private int curBoneIndex;
    private int curJointIndex;
    private int curLayerIndex;
    private int curItemTraitIndex;
    private bool limbSymmetry;
    private bool voxelSymmetryX, voxelSymmetryY, voxelSymmetryZ;
    private Vector3Int voxelSymmetryOrigin;
    private Vector3Int oddWidthOffset;
    private bool showAllLayers;
    private bool popupActive;
    private ItemType curItemMenuTab;
    private GameObject curItemMenu;
    private byte[] curThumbnail;
    private Transform camPivot;
    private Camera cam, thumbnailCam;
    private RenderTexture thumbnailTex;
    private Vector3 lastCursorPos;
    private Vector3 curPivotPos;
    private Vector3 curPivotRot;
    private Vector3 rotOffset;
    private const int baseHealth = 50;
    private const int baseMass = 20;
    private const int baseMeleeDamage = 30;
    private const int baseRangedDamage = 30;
    private const int baseProjectileSpeed = 40;
    private const float baseReloadTime = 2;
    private bool windowFocus;
    private Transform character, armature;
    private Transform[] bones;
    /// <summary>
    /// Flat array holding layerCount entries per bone; the mesh for bone i and layer j sits at
    /// index i * layerCount + j.
    /// </summary>
    private Transform[] meshes;
    private MeshData[] meshDatas;
    private List<string> joints;
    private List<string> tools;
    private ItemProject itemProject;
    private List<HistoryData> history;
    private int curHistoryIndex;
    private Transform currentStepTransform, currentPanelTransform;
    private Material voxelMat, voxelDimMat, voxelTransparentMat, voxelDimTransparentMat, voxelCursorMat;
    private Material jointCubeMat;
    private Mesh voxelCursorMesh, jointCubeMesh;
    /// <summary>
    /// Parallel to bones: entry i is the joint direction drawn from bones[i] in OnDrawGizmos.
    /// </summary>
    private Vector3[] jointNormals;
    private Vector3[] robeNormals;
    private Transform[] robePairBones;
    private List<TMP_Dropdown.OptionData> boneOptions, weaponBoneOptions;
    private Quaternion[] tempRotList;
    private bool debugMode;
    private bool isEditingText;
    private Vector3 centerDebug;
    private float widthDebug, heightDebug;
    private ItemInfo itemProjectToDelete;
    private float curScrollPos;
    /// <summary>
    /// Kept as fields so the Steam call results stay referenced while their requests are pending.
    /// </summary>
    private CallResult<CreateItemResult_t> m_CreateItemResult;
    private CallResult<SubmitItemUpdateResult_t> m_SubmitItemUpdateResult;
    private WorkshopUploadState workshopUploadState;
    #endregion

    #region Unity
    private void OnEnable()
    {
        if (SteamManager.Initialized)
        {
            // The folder sits one level above Application.dataPath, which is the data folder in a
            // build and the Assets folder in the editor.
            workshopUploadDirectory = Application.dataPath + "/../export_temp/";
            // Without Steam these call results stay null and no Workshop callbacks are registered.
            m_CreateItemResult = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
            m_SubmitItemUpdateResult = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemUpdateResult);
        }
        // The handle events are static, so they would keep calling into this object unless
        // OnDisable removes the same handlers.
        HandleControl.onHandleMove += handleMoved;
        HandleControl.onHandleRelease += handleReleased;
    }

    private void OnDisable()
    {
        HandleControl.onHandleMove -= handleMoved;
        HandleControl.onHandleRelease -= handleReleased;
    }

    private void Start()
    {
        // Resets the global time scale in case an earlier scene left the game paused or slowed.
        Time.timeScale = 1;

        //Enable Debug Mode and armor creation if editing in the Unity Editor
        if (Application.isEditor)
        {
            GameObject.Find("UI/Canvas/DebugMode_Toggle").SetActive(true);
            GameObject.Find("UI/Canvas/Startup/CreateNewArmor_Button").SetActive(true);
            GameObject.Find("UI/Canvas/Armor_Editor/SetDefaultEditPermissions_Button").SetActive(true);
        }

        // The directory is set up only once; it is skipped if directoryCustom already has a value.
        if (directoryCustom == null)
            InitializeDirectory();

        voxelMat = Resources.Load("Materials/Voxel_Mat") as Material;
        voxelDimMat = Resources.Load("Materials/VoxelDim_Mat") as Material;
        voxelTransparentMat = Resources.Load("Materials/VoxelTransparent_Mat") as Material;
        voxelDimTransparentMat = Resources.Load("Materials/VoxelDimTransparent_Mat") as Material;
        voxelCursorMat = Resources.Load("Materials/VoxelCursor_Mat") as Material;
        // These prefabs are loaded only to borrow their shared meshes; a missing prefab makes the
        // cast yield null and this line throws.
        voxelCursorMesh = (Resources.Load("VoxelCursorCube") as GameObject).GetComponent<MeshFilter>().sharedMesh;
        jointCubeMesh = (Resources.Load("JointCube") as GameObject).GetComponent<MeshFilter>().sharedMesh;
        jointCubeMat = Resources.Load("Materials/JointCube_Mat") as Material;

        camPivot = transform.Find("CamPivot");
        cam = camPivot.transform.Find("Main Camera").GetComponent<Camera>();
        lastCursorPos = Input.mousePosition;
        voxelCursor = transform.Find("VoxelCursor");

        currentStepTransform = GameObject.Find("UI/Canvas/Startup").transform;

        //Create Armature Menu
        armatureDropdown = GameObject.Find("UI/Canvas/Startup/Armature Dropdown").GetComponent<TMP_Dropdown>();
        // Enum names are turned into language keys, so a member named N is looked up as
        // "<CharacterType_N>".
        string[] armatureValuesLangKey = Enum.GetNames(typeof(Armature));
        string[] armatureValues = new string[armatureValuesLangKey.Length];
        List<TMP_Dropdown.OptionData> armatureMenuItemDatas = new List<TMP_Dropdown.OptionData>(armatureValuesLangKey.Length);
        for (int i = 0; i < armatureValuesLangKey.Length; i++)
        {
            armatureValuesLangKey[i] = "<CharacterType_" + armatureValuesLangKey[i] + ">";
            armatureValues[i] = LanguageDatabase.instance.GetStringFromKey(armatureValuesLangKey[i]);
            armatureMenuItemDatas.Add(new TMP_Dropdown.OptionData(armatureValues[i]));
        }
        // Options follow enum declaration order, so dropdown index i refers to the i-th Armature
        // member.
        armatureDropdown.options = armatureMenuItemDatas;

        generateArmatureMenu();
        for (int i = 0; i < armatureValues.Length; i++)
            generateItemMenu(((Armature)i).ToString());
        SwitchItemMenu(armatureName);

        // Runs last because it relies on the materials, camera, cursor and menus set up above.
        ResetItemCreator();
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        if (bones != null)
        {
            for (int i = 0; i < bones.Length; i++)
            {
                // Assumes jointNormals has at least as many entries as bones.
                Gizmos.DrawRay(bones[i].position, jointNormals[i]);
            }
        }
        if (thumbnailCam != null)
        {
            // A default Bounds sits at the origin, so the first real mesh bounds replaces it
            // instead of being encapsulated. This keeps the origin out of the box.
            Bounds totalBounds = new Bounds();
            bool startAssignment = false;
            if (bones != null && meshes != null)
            {
                for (int i = 0; i < bones.Length; i++)
                {
                    for (int j = 0; j < layerCount; j++)
                    {
                        // Layers with no mesh yet contribute nothing to the framing bounds.
                        if (meshes[i * layerCount + j].GetComponent<SkinnedMeshRenderer>().sharedMesh == null)
                            continue;
                        // Only projectile and weapon bones are framed here.
                        if (bones[i].name == "Projectile" || bones[i].GetComponent<BoneControl>().boneType == BoneControl.BoneType.Weapon)
                        {
                            if (startAssignment)
                                totalBounds.Encapsulate(meshes[i * layerCount + j].GetComponent<SkinnedMeshRenderer>().sharedMesh.bounds);
                            else
                            {
                                totalBounds = meshes[i * layerCount + j].GetComponent<SkinnedMeshRenderer>().sharedMesh.bounds;
                                startAssignment = true;
                            }
                        }
                    }
                }
            }

            // This is the distance at which a sphere of radius extents.magnitude fills half the
            // field of view. For example, with a 60° FOV tan(30°) ≈ 0.577, so extents of length 1
            // give about 1.73 units.
            float newCameraDistance = totalBounds.extents.magnitude / Mathf.Tan(thumbnailCam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            Gizmos.DrawSphere(totalBounds.center, 0.5f);
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(totalBounds.center, totalBounds.size);
            Gizmos.color = Color.blue;
            for (int i = 0; i < cornersDebug.Count; i++)
            {
                Gizmos.DrawSphere(cornersDebug[i], 0.5f);
            }
            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(centerDebug, 0.5f);
            // The four lines form a rectangle of widthDebug by heightDebug around centerDebug,
            // lying in the plane z = centerDebug.z.
            Vector3 v3TopLeft = new Vector3(centerDebug.x - widthDebug / 2, centerDebug.y - heightDebug / 2, centerDebug.z);
            Vector3 v3BottomRight = new Vector3(centerDebug.x + widthDebug / 2, centerDebug.y + heightDebug / 2, centerDebug.z);
            Gizmos.DrawLine(new Vector3(v3TopLeft.x, v3TopLeft.y, v3TopLeft.z), new Vector3(v3TopLeft.x, v3BottomRight.y, v3TopLeft.z));
            Gizmos.DrawLine(new Vector3(v3TopLeft.x, v3BottomRight.y, v3TopLeft.z), new Vector3(v3BottomRight.x, v3BottomRight.y, v3TopLeft.z));
            Gizmos.DrawLine(new Vector3(v3BottomRight.x, v3BottomRight.y, v3TopLeft.z), new Vector3(v3BottomRight.x, v3TopLeft.y, v3TopLeft.z));
            Gizmos.DrawLine(new Vector3(v3BottomRight.x, v3TopLeft.y, v3TopLeft.z), new Vector3(v3TopLeft.x, v3TopLeft.y, v3TopLeft.z));
        }
    }

    private void OnDestroy()
    {
        // Frees Resources-loaded assets such as the voxel materials and meshes once nothing
        // references them.
        Resources.UnloadUnusedAssets();
    }
    #endregion
}

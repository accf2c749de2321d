/*
 * Builds and edits the voxel data behind a character or weapon item, and renders transparent PNG
 * thumbnails of it. Voxels live in itemProject.voxelDictionaries, keyed first by bone name and
 * then by layer. Each layer is a dictionary from integer grid position to VoxelData. The flat
 * meshes array holds one transform per bone and layer at index boneIndex * layerCount +
 * layerIndex; createBoneMeshes builds it for the existing bones and addWeaponBone for a single
 * weapon bone. calculateJointNormals fills per-bone arrays that addVoxel, setVoxelJointIndex and
 * toggleVoxelIsRobe read by bone index. generateThumbnail is a coroutine that temporarily poses
 * and shows bones, frames a camera, renders twice and then restores pose and visibility.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

public partial class ItemCreator : MonoBehaviour
{

    #region Thumbnail Generation

    /// <summary>
    /// Must be run as a coroutine. curThumbnail is set to null before the first yield, then holds
    /// the PNG bytes once rendering finishes. It stays null when no shown bone has a mesh. Bones of
    /// boneType are shown, or all bones when showAllBones is true.
    /// </summary>
    IEnumerator generateThumbnail(

        BoneControl.BoneType boneType,
        bool showAllBones = false)
    {
        // Get all bones of the armature
        Transform[] allBones = armature.GetChild(0).GetComponentsInChildren<Transform>();

        // Reset all bones to initial start pose, storing their rotations
        Quaternion[] origRotList = new Quaternion[allBones.Length];
        // Every armature transform gets identity local rotation, so bounds and framing are
        // measured in the rest pose. origRotList keeps the rotations at matching indices for the
        // restore at the end.
        for (int i = 0; i < allBones.Length; i++)
        {
            origRotList[i] = allBones[i].localRotation;
            allBones[i].localRotation = Quaternion.identity;
        }

        // Get camera & texture
        if (thumbnailCam == null)
        {
            // The camera and its target texture are cached in fields after the first lookup. The
            // texture read back later is that camera's target texture.
            thumbnailCam = transform.Find("Thumbnail Camera").GetComponent<Camera>();
            thumbnailTex = thumbnailCam.targetTexture;
        }

        // allBounds starts as an empty box at the origin, and hasBounds marks whether real bounds
        // have replaced it. Encapsulating into the default would pull the origin into the box.
        Bounds allBounds = new Bounds();
        bool hasBounds = false;

        List<Vector3> posList = new List<Vector3>();

        // Store original vals
        bool[,] origShowBoneList = new bool[bones.Length, layerCount];
        for (int i = 0; i < bones.Length; i++)
        {
            for (int j = 0; j < layerCount; j++)
            {
                // A mesh counts as shown when its GameObject sits on the Default layer. This
                // snapshot is what the restore loop passes back to toggleBone.
                origShowBoneList[i, j] = meshes[i * layerCount + j].gameObject.layer == LayerMask.NameToLayer("Default");
            }
        }
        // Everything is hidden first, so only the bones picked below appear in the render.
        hideAllBones();
        curThumbnail = null;


        for (int i = 0; i < bones.Length; i++)
        {
            for (int j = 0; j < layerCount; j++)
            {
                Mesh renderMesh = meshes[i * layerCount + j].GetComponent<SkinnedMeshRenderer>().sharedMesh;
                if (renderMesh != null)
                {
                    // A Projectile bone is picked whatever the requested bone type. The next check
                    // then drops it unless the weapon project has showProjectile set.
                    if (showAllBones || bones[i].name == "Projectile" || bones[i].GetComponent<BoneControl>().boneType == boneType)
                    {
                        if (bones[i].name != "Projectile" || (itemProject as WeaponProject).showProjectile)
                        {
                            toggleBone(i, j, true);
                            if (j == 0)
                            {
                                // The inner and outer outline objects hang under each bone's
                                // layer-0 mesh and are returned to the Outline layer afterwards.
                                // Moving them to Default puts the outlines into the thumbnail.
                                meshes[i * layerCount].Find("InnerOutline").gameObject.layer = LayerMask.NameToLayer("Default");
                                meshes[i * layerCount].Find("OuterOutline").gameObject.layer = LayerMask.NameToLayer("Default");
                            }

                            // Raw vertices of every shown mesh are collected for the tighter
                            // framing pass below. Meshes skipped by the volume check still add
                            // their vertices here.
                            posList.AddRange(renderMesh.vertices);

                            Bounds otherBounds = meshes[i * layerCount + j].GetComponent<SkinnedMeshRenderer>().sharedMesh.bounds;
                            float volume = otherBounds.size.x * otherBounds.size.y * otherBounds.size.z;

                            // Meshes whose bounds have zero volume are left out of the combined
                            // bounds but still contribute vertices.
                            if (!Mathf.Approximately(volume, 0f))
                            {
                                if (hasBounds)
                                {
                                    allBounds.Encapsulate(otherBounds);
                                }
                                else
                                {
                                    allBounds = otherBounds;
                                    hasBounds = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        float sizeWidth = allBounds.extents.magnitude;
        // This is the distance at which a half-size of sizeWidth fills half the field of view.
        // With extents magnitude 2 and a 60 degree field of view, tan(30°) ≈ 0.577, giving a
        // distance of about 3.46.
        float distance = sizeWidth / Mathf.Tan(thumbnailCam.fieldOfView * 0.5f * Mathf.Deg2Rad);

        // Framing and rendering happen only when some shown mesh had vertices. Otherwise the
        // coroutine goes straight to restoring pose and visibility.
        if (posList.Count > 0)
        {
            // Get "thumbnail points" child object of character gameobject based on bone type to reframe the camera to 
            Transform thumbnailPoints = character.Find("ThumbnailPoints/" + boneType.ToString());


            #region Frame angle to camera

            // The camera is set to a fixed viewing angle. It is then placed back along its forward
            // axis from the bounds centre, so the viewport projection below is taken from that
            // direction.
            thumbnailCam.transform.eulerAngles = new Vector3(20, 220, 0);
            thumbnailCam.transform.position = allBounds.center - thumbnailCam.transform.forward * distance;

            float viewMinX = 9999;
            float viewMaxX = -9999;
            float viewMinY = 9999;
            float viewMaxY = -9999;
            float viewMinZ = 9999;
            float viewMaxZ = -9999;

            // The plane passes through the bounds centre and faces the camera. Projecting vertices
            // onto it flattens them along the view direction before their extent is measured.
            Plane plane = new Plane((thumbnailCam.transform.position - allBounds.center).normalized, allBounds.center);

            Quaternion lookquat = Quaternion.FromToRotation(plane.normal, Vector3.forward); // To find vector orthogonal to normal

            // Rotate
            thumbnailCam.orthographicSize = 1f;

            List<Vector3> cornerVectors = new List<Vector3>();

            // Each vertex is projected onto the plane and converted to viewport coordinates, where
            // the x and y ranges give the on-screen extent at orthographic size 1. The vertex is
            // then converted back to world space.
            for (int i = 0; i < posList.Count; i++)
            {
                posList[i] = plane.ClosestPointOnPlane(posList[i]);
                posList[i] = thumbnailCam.WorldToViewportPoint(posList[i]);
                cornerVectors.Add(posList[i]);

                if (posList[i].x < viewMinX)
                {
                    viewMinX = posList[i].x;
                }
                if (posList[i].x > viewMaxX)
                {
                    viewMaxX = posList[i].x;
                }
                if (posList[i].y < viewMinY)
                {
                    viewMinY = posList[i].y;
                }
                if (posList[i].y > viewMaxY)
                {
                    viewMaxY = posList[i].y;
                }
                if (posList[i].z < viewMinZ)
                {
                    viewMinZ = posList[i].z;
                }
                if (posList[i].z > viewMaxZ)
                {
                    viewMaxZ = posList[i].z;
                }

                posList[i] = thumbnailCam.ViewportToWorldPoint(posList[i]);
            }
            // The midpoint of the viewport extents, converted back to world space, becomes the new
            // aim point. This centres an off-centre shape in the thumbnail.
            Vector3 viewCenter = new Vector3((viewMinX + viewMaxX) / 2f, (viewMinY + viewMaxY) / 2f, (viewMinZ + viewMaxZ) / 2f);
            viewCenter = thumbnailCam.ViewportToWorldPoint(viewCenter); // Worldspace coordinates of midpoint

            float viewWidth = viewMaxX - viewMinX;
            float viewHeight = viewMaxY - viewMinY;

            cornersDebug = cornerVectors;

            centerDebug = viewCenter;
            widthDebug = viewWidth;
            heightDebug = viewHeight;
            // The camera backs off by half its far clip distance along its forward axis, so the
            // content sits midway through the clip range.
            thumbnailCam.transform.position = viewCenter - thumbnailCam.transform.forward * thumbnailCam.farClipPlane * 0.5f;
            // The spans were measured at orthographic size 1, so they scale straight into the new
            // size with a 10% margin. For example, spans of 0.4 wide and 0.6 high give 0.6 × 1.1 ×
            // 1 = 0.66.
            thumbnailCam.orthographicSize = Mathf.Max(viewWidth, viewHeight) * 1.1f * thumbnailCam.orthographicSize;
            #endregion

            // Generate outlines only for thumbnails, before render.
            for (int i = 0; i < bones.Length; i++)
            {
                // Outlines are generated for every bone, shown or not, from the final orthographic
                // size. That is why this step comes after framing.
                generateOutlines(i, thumbnailCam.orthographicSize);
            }

            // Yields one frame between generating the outlines and rendering.
            yield return null;

            int width = thumbnailTex.width;
            int height = thumbnailTex.height;
            RenderTexture lastTex = RenderTexture.active;
            // ReadPixels reads from the active render texture, so the thumbnail texture is made
            // active here. The previous active texture is put back once both reads are done.
            RenderTexture.active = thumbnailTex;

            Texture2D lightTex = new Texture2D(width, height);
            Texture2D darkTex = new Texture2D(width, height);
            Texture2D transparentTex = new Texture2D(width, height);

            thumbnailCam.gameObject.SetActive(true);

            // First render with white background
            thumbnailCam.backgroundColor = Color.white;
            // The camera is rendered manually while active. It is deactivated again after the
            // second read so it does not render on its own.
            thumbnailCam.Render();

            lightTex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            lightTex.Apply();

            // Second render with black background
            thumbnailCam.backgroundColor = Color.black;
            thumbnailCam.Render();

            darkTex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            darkTex.Apply();

            RenderTexture.active = lastTex;

            thumbnailCam.gameObject.SetActive(false);

            // Color Algorithm
            Color[] bgWhiteColors = lightTex.GetPixels();
            Color[] bgBlackColors = darkTex.GetPixels();
            Color[] transparentColors = new Color[bgWhiteColors.Length];

            for (int i = 0; i < transparentColors.Length; i++)
            {
                // Recovers true alpha from the two renders. A pixel of colour c and alpha a shows
                // c·a + (1 − a) over white and c·a over black, so white minus black equals 1 − a;
                // only the red channel is used. For example, c.r = 0.4 and a = 0.5 give 0.7 and
                // 0.2, a difference of 0.5 and alpha 0.5.
                float alphaDifference = bgWhiteColors[i].r - bgBlackColors[i].r;
                alphaDifference = 1f - alphaDifference; // 0 difference is transparent

                Color newColor;
                // Fully see-through pixels become clear instead of being divided by zero.
                if (Mathf.Approximately(alphaDifference, 0f))
                {
                    newColor = Color.clear;
                }
                else
                {
                    // Dividing the black-background colour by alpha undoes the premultiplication:
                    // 0.2 / 0.5 = 0.4 recovers the red in the example above. The division also
                    // scales alpha, which the next line overwrites.
                    newColor = bgBlackColors[i] / alphaDifference; // Adjust rgb by seethru ratio
                }

                newColor.a = alphaDifference; // alpha is value of dif
                transparentColors[i] = newColor;
            }

            transparentTex.SetPixels(transparentColors);

            // Convert transparent tex to png
            curThumbnail = transparentTex.EncodeToPNG();
            // The three temporary textures are destroyed once the PNG bytes have been taken.
            Destroy(lightTex);
            Destroy(darkTex);
            Destroy(transparentTex);
        }

        // RESTORE POSE
        for (int i = 0; i < allBones.Length; i++)
        {
            // Restoration runs whether or not a thumbnail was rendered.
            allBones[i].localRotation = origRotList[i];
        }

        // Restore vals
        for (int i = 0; i < bones.Length; i++)
        {
            for (int j = 0; j < layerCount; j++)
            {
                // Each mesh goes back to the visibility recorded before the bones were hidden.
                toggleBone(i, j, origShowBoneList[i, j]);
            }

            // Both outlines of every bone return to the Outline layer, including bones that were
            // never shown for this thumbnail.
            meshes[i * layerCount].Find("InnerOutline").gameObject.layer = LayerMask.NameToLayer("Outline");
            meshes[i * layerCount].Find("OuterOutline").gameObject.layer = LayerMask.NameToLayer("Outline");
        }

        yield return null;
    }
    #endregion

    #region Mesh Generating

    // Add a weapon bone, move weapon bone to weapon hand, attach item voxel
    private void addWeaponBone()
    {
        // Move weapon to weapon hand
        Transform weaponTransform = character.Find("Secondary Bones").Find("Weapon_R");
        // The weapon bone is reparented under the body its CharacterJoint connects to, so it
        // follows that body. This needs the joint's connectedBody to be set.
        CharacterJoint joint = weaponTransform.GetComponent<CharacterJoint>();
        weaponTransform.parent = joint.connectedBody.transform;

        // Create meshes
        Transform meshesTransform = character.Find("Meshes");
        hideAllBones();
        // The meshes array is replaced by only layerCount entries for the weapon. Index i *
        // layerCount + j then resolves to the weapon's layer j for bone index 0.
        meshes = new Transform[layerCount];

        for (int i = 0; i < layerCount; i++)
        {
            // Layer 0 is named after the bone and parented under Meshes. Later layers get a _Layer
            // suffix and are parented under the layer-0 object found by name, so layer 0 must
            // exist before layer 1 is created.
            GameObject meshObj = new GameObject(weaponTransform.name + (i == 0 ? "" : "_Layer" + i));
            Transform meshTransform = meshObj.transform;
            meshTransform.parent = i == 0 ? meshesTransform : meshesTransform.Find(weaponTransform.name);
            meshTransform.localPosition = Vector3.zero;
            meshTransform.localRotation = Quaternion.identity;
            meshTransform.localScale = Vector3.one;

            SkinnedMeshRenderer meshRenderer = meshObj.AddComponent<SkinnedMeshRenderer>();
            meshRenderer.sharedMaterials = new Material[] { voxelMat, voxelTransparentMat };
            meshRenderer.updateWhenOffscreen = true;
            meshRenderer.skinnedMotionVectors = false;

            meshes[i] = meshTransform;
        }

        // Add weapon bone
        bones = new Transform[] { weaponTransform };
        // bones, meshDatas and the voxel dictionaries are all reset to a single weapon entry at
        // index 0.
        meshDatas = new MeshData[1]; // Only weapon, character is precreated

        List<Dictionary<Vector3Int, VoxelData>> layerDictionary = new List<Dictionary<Vector3Int, VoxelData>>();
        for (int j = 0; j < layerCount; j++)
        {
            layerDictionary.Add(new Dictionary<Vector3Int, VoxelData>());
        }

        // A new dictionary replaces any existing voxels, holding one empty dictionary per layer
        // under the weapon bone's name.
        itemProject.voxelDictionaries = new Dictionary<string, List<Dictionary<Vector3Int, VoxelData>>>();
        itemProject.voxelDictionaries.Add(bones[0].name, layerDictionary);

        // Setup Bone Dropdown
        boneOptions.Clear();

        // The localisation key combines the armature and bone names; armature name A gives
        // <BodyPart_A_Weapon_R>.
        string stringKey = string.Format("<BodyPart_{0}_{1}>", armatureName, weaponTransform.name);
        string stringValue = LanguageDatabase.instance.GetStringFromKey(stringKey);
        TMP_Dropdown.OptionData newOptionData = new TMP_Dropdown.OptionData(stringValue);
        boneOptions.Add(newOptionData);

        boneDropdown.options = boneOptions;
        boneDropdown.value = 0;

        // SetBone and SetLayer run only after the dropdown holds the single weapon option at index
        // 0.
        SetBone();
        SetLayer(null);

        // Attach item voxel
        Vector3 pos = weaponTransform.transform.position;
        // The seed voxel sits at the weapon bone's world position rounded to the grid, so voxel
        // coordinates are in world units. It is white, with the current smoothness and glow.
        Vector3Int posInt = new Vector3Int(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z));
        ColorData colorData = new ColorData(new Color32(255, 255, 255, 255), curSmooth, curGlow);

        // The seed goes into layer 0 of the last bone, which here is the only one. The mesh is
        // generated straight away.
        addVoxel(posInt, colorData, bones.Length - 1, 0);
        generateMesh(bones.Length - 1, false, meshDatas, true);
    }

    // Create character, each bone has meshes and outlines mesh
    private void createBoneMeshes()
    {
        // Create Meshes Transform Container
        Transform meshesTransform = new GameObject("Meshes").transform;
        meshesTransform.parent = character;

        // Bone-major layout: with layerCount 3, bone 2 layer 1 sits at index 2 * 3 + 1 = 7.
        meshes = new Transform[bones.Length * layerCount];
        meshDatas = new MeshData[bones.Length];
        for (int i = 0; i < bones.Length; i++)
        {
            for (int j = 0; j < layerCount; j++)
            {
                GameObject meshObj = new GameObject(bones[i].name + (j == 0 ? "" : "_Layer" + j));
                Transform meshTransform = meshObj.transform;
                // Layer 0 of each bone is created before its other layers, because they look up
                // their parent by the bone's name under Meshes.
                meshTransform.parent = j == 0 ? meshesTransform : meshesTransform.Find(bones[i].name);
                meshTransform.localPosition = Vector3.zero;
                meshTransform.localRotation = Quaternion.identity;
                meshTransform.localScale = Vector3.one;

                SkinnedMeshRenderer meshRenderer = meshObj.AddComponent<SkinnedMeshRenderer>();
                // Each renderer gets an opaque and a transparent voxel material.
                // updateWhenOffscreen keeps its bounds current out of view;
                // recalculateVoxelSymmetryOrigin reads those renderer bounds.
                meshRenderer.sharedMaterials = new Material[] { voxelMat, voxelTransparentMat };
                meshRenderer.updateWhenOffscreen = true;
                meshRenderer.skinnedMotionVectors = false;

                meshes[i * layerCount + j] = meshTransform;
            }
        }
    }

    // Get joint normals, robe normals and robe pair bones of each bone
    private void calculateJointNormals()
    {
        // The three arrays are filled from each bone's BoneControl at matching indices, so they
        // line up with bones. They must be rebuilt whenever bones changes.
        jointNormals = new Vector3[bones.Length];
        robeNormals = new Vector3[bones.Length];
        robePairBones = new Transform[bones.Length];

        for (int i = 0; i < jointNormals.Length; i++)
        {
            jointNormals[i] = bones[i].GetComponent<BoneControl>().jointNormal;
            robeNormals[i] = bones[i].GetComponent<BoneControl>().robeNormal;
            robePairBones[i] = bones[i].GetComponent<BoneControl>().robePairBone;
        }
    }

    /// <summary>
    /// Registers a new voxel in the dictionary of the given bone and layer. Dictionary.Add throws
    /// if a voxel already sits at that position. A non-negative jointIndex marks the voxel as a
    /// joint voxel, and any neighbour whose joint or robe marker it now covers is cleared.
    /// </summary>
    private void addVoxel(Vector3Int pos, ColorData colorData, int boneIndex, int layerIndex, int jointIndex = -1,
        VoxelData.EditPermissions editPermissions = VoxelData.EditPermissions.Full, bool forceEdit = false)
    {
        if (debugMode)
        {
            forceEdit = true;
        }

        VoxelData newVoxel = new VoxelData();
        newVoxel.pos = pos;
        newVoxel.colorData = colorData;
        newVoxel.boneIndex = boneIndex;
        newVoxel.jointIndex = jointIndex;
        newVoxel.editPermissions = editPermissions;

        // Voxels that are paint-only or stricter remember their starting colour. deleteVoxel
        // restores that colour instead of removing them.
        if (editPermissions >= VoxelData.EditPermissions.PaintOnly)
        {
            newVoxel.defaultColorData = colorData;
        }

        itemProject.voxelDictionaries[bones[boneIndex].name][layerIndex].Add(newVoxel.pos, newVoxel);

        if (jointIndex > -1)
        {
            // Called with forceEdit, so the voxel's permissions are not checked.
            // setVoxelJointIndex still sets the marker only when the voxel lies on the joint face
            // with no neighbour beyond it.
            setVoxelJointIndex(newVoxel, boneIndex, layerIndex, jointIndex, true);
        }

        // Check all joint indices in joints array, clear joint and robe flags of the neighbouring voxel
        for (int i = 0; i < joints.Count; i++)
        {
            // jointIndex is reused here for each joint bone in turn; the argument's value was
            // already applied above.
            jointIndex = System.Array.FindIndex(bones, x => x.name == joints[i]);
            // The offset uses the same direction rule as setVoxelJointIndex: the higher-index
            // bone's joint normal, negated when the joint bone is the higher one. With boneIndex
            // 2, joint bone 5 and jointNormals[5] = (0,1,0), the offset is (0,-1,0) and the cell
            // checked is pos + (0,1,0). That cell's outward neighbour is now the new voxel, so it
            // no longer qualifies.
            Vector3 rawPos = jointNormals[Mathf.Max(boneIndex, jointIndex)] * (jointIndex > boneIndex ? -1 : 1); // Account for head
            Vector3Int otherPos = new Vector3Int(Mathf.RoundToInt(rawPos.x), Mathf.RoundToInt(rawPos.y), Mathf.RoundToInt(rawPos.z));

            Vector3Int newPosCheck = pos - otherPos;

            itemProject.voxelDictionaries[bones[boneIndex].name][layerIndex].TryGetValue(newPosCheck, out VoxelData otherVoxelData);
            if (otherVoxelData != null)
            {
                if (otherVoxelData.jointIndex == jointIndex)
                {
                    otherVoxelData.jointIndex = -1;
                }
                // The robe flag is cleared on that same neighbouring voxel, whichever joint is
                // being checked.
                if (otherVoxelData.isRobe)
                {
                    otherVoxelData.isRobe = false;
                }
            }
        }
    }

    private void deleteVoxel(VoxelData voxelData, int boneIndex, int layerIndex, bool forceEdit = false)
    {
        if (debugMode)
        {
            forceEdit = true;
        }

        // Full permission, forceEdit or debugMode removes the voxel unless it is the last in its
        // layer dictionary. Paint-only voxels get their default colour back instead, and other
        // permissions leave the voxel unchanged. The dictionary is found through the voxel's own
        // boneIndex.
        if (voxelData.editPermissions == VoxelData.EditPermissions.Full || forceEdit)
        {
            if (itemProject.voxelDictionaries[bones[voxelData.boneIndex].name][layerIndex].Count > 1)
            {
                itemProject.voxelDictionaries[bones[voxelData.boneIndex].name][layerIndex].Remove(voxelData.pos);
            }
            else
            {
                Debug.LogWarning("Cannot delete voxel; there must always be at least one voxel per bone.");
            }
        }
        else if (voxelData.editPermissions == VoxelData.EditPermissions.PaintOnly)
        {
            voxelData.colorData = voxelData.defaultColorData;
        }
    }

    private void paintVoxel(VoxelData voxelData, ColorData colorData, int boneIndex, bool forceEdit = false)
    {
        if (debugMode)
        {
            forceEdit = true;
        }

        // Voxels whose permission is at or below PaintOnly in the enum order can be painted.
        // Anything stricter needs forceEdit or debugMode.
        if (voxelData.editPermissions <= VoxelData.EditPermissions.PaintOnly || forceEdit)
        {
            voxelData.colorData = colorData;

            if (voxelData.editPermissions == VoxelData.EditPermissions.PaintOnly)
            {
                // Paint-only voxels stay fully opaque, whatever alpha the brush carried.
                voxelData.colorData.color.a = 255; // Force opacity
            }

            if (forceEdit)
            {
                // Sets default color to current color since we're in debug mode
                voxelData.defaultColorData = colorData;
            }
        }
    }

    /// <summary>
    /// Toggles a voxel's joint marker: it is set to jointIndex, or cleared if already that joint.
    /// This happens only when the voxel lies on the bone's face toward the joint and has no
    /// neighbour beyond it in the same layer.
    /// </summary>
    private void setVoxelJointIndex(VoxelData voxelData, int boneIndex, int layerIndex, int jointIndex, bool forceEdit = false)
    {
        if (debugMode)
        {
            forceEdit = true;
        }

        if (voxelData.editPermissions == VoxelData.EditPermissions.Full || forceEdit)
        {
            // Use head bone if available
            Transform toBone = bones[Mathf.Max(jointIndex, boneIndex)];
            // The bone's own joint normal is used when the bone has the higher index; otherwise
            // the joint bone's normal is reversed.
            Vector3 rawPos = boneIndex > jointIndex ? jointNormals[boneIndex] : jointNormals[jointIndex] * -1f;
            Vector3Int otherPos = new Vector3Int(Mathf.RoundToInt(rawPos.x), Mathf.RoundToInt(rawPos.y), Mathf.RoundToInt(rawPos.z));

            Vector3Int currentPos = voxelData.pos;
            Vector3 otherBonePos = toBone.position;

            // Offset normalized axis with axis with the greater bone position
            int normalizedAxis = Mathf.Approximately(Mathf.Abs(rawPos.x), 1f) ? 0 :
                                Mathf.Approximately(Mathf.Abs(rawPos.y), 1f) ? 1 : 2;

            // The face coordinate comes from the higher-index bone's position. It is lowered by
            // one when this bone lies below the joint bone on that axis, or is level with it and
            // has the higher index.
            if (bones[boneIndex].position[normalizedAxis] < bones[jointIndex].position[normalizedAxis]
                || (boneIndex > jointIndex && Mathf.Approximately(bones[boneIndex].position[normalizedAxis],
                bones[jointIndex].position[normalizedAxis])))
            {
                otherBonePos[normalizedAxis] -= 1;
            }

            Vector3Int otherPosCheck = currentPos + otherPos;

            itemProject.voxelDictionaries[bones[boneIndex].name][layerIndex].TryGetValue(otherPosCheck, out VoxelData otherVoxelData);
            // The voxel qualifies only when the cell at currentPos + otherPos is empty and its
            // axis coordinate equals the face coordinate. Calling again with the same jointIndex
            // clears the marker.
            if (otherVoxelData == null && Mathf.Approximately(currentPos[normalizedAxis], otherBonePos[normalizedAxis]))
            {
                voxelData.jointIndex = jointIndex == voxelData.jointIndex ? -1 : jointIndex;
            }
        }
    }

    private void toggleVoxelIsRobe(VoxelData voxelData, bool newValue, int boneIndex, int layerIndex, bool forceEdit = false)
    {
        if (debugMode)
        {
            forceEdit = true;
        }

        // Nothing happens when the bone has no robe pair bone. robeIndex comes from matching the
        // pair bone's name in bones.
        if (robePairBones[boneIndex] != null && (voxelData.editPermissions == VoxelData.EditPermissions.Full || forceEdit))
        {
            int robeIndex = System.Array.FindIndex(bones, x => x.name == robePairBones[boneIndex].name);

            Transform toBone = bones[boneIndex];
            Transform robePairBone = bones[robeIndex];

            Vector3 rawRobePos = robeNormals[boneIndex];
            Vector3Int robePos = new Vector3Int(Mathf.RoundToInt(rawRobePos.x), Mathf.RoundToInt(rawRobePos.y), Mathf.RoundToInt(rawRobePos.z));
            // The midpoint between the bone and its pair gives the face coordinate; when the bone
            // is its own pair, it is just the bone's position.
            Vector3 origBonePos = (toBone.position + robePairBone.position) / 2; // Orig pos is between bone and robe bone
            Vector3 origVoxelPos = voxelData.pos;

            int normalizedAxis = Mathf.Approximately(Mathf.Abs(rawRobePos.x), 1f) ? 0 :
                                Mathf.Approximately(Mathf.Abs(rawRobePos.y), 1f) ? 1 : 2;

            // For head in armature, make robe. Otherwise, it clips
            if (boneIndex == robeIndex) // If head to shoulder
            {
                // When the bone pairs with itself, its first child bone supplies a second axis,
                // taken from that child's joint normal.
                Transform childBone = toBone.GetChild(0);
                int childIndex = System.Array.FindIndex(bones, x => x.name == childBone.name);

                Vector3 childRawPos = jointNormals[childIndex];
                int childNormalizedAxis = Mathf.Approximately(Mathf.Abs(childRawPos.x), 1f) ? 0 :
                                Mathf.Approximately(Mathf.Abs(childRawPos.y), 1f) ? 1 : 2;

                // The voxel must sit at the face coordinate or one below it on the robe axis, and
                // level with the child bone on the child's axis. The cell at pos minus the child's
                // rounded normal must also be empty.
                if (Mathf.Approximately(origVoxelPos[normalizedAxis], origBonePos[normalizedAxis])
                    || Mathf.Approximately(origVoxelPos[normalizedAxis], origBonePos[normalizedAxis] - 1f))
                {
                    if (Mathf.Approximately(origVoxelPos[childNormalizedAxis], childBone.position[childNormalizedAxis]))
                    {
                        Vector3Int childPos = new Vector3Int(Mathf.RoundToInt(childRawPos.x), Mathf.RoundToInt(childRawPos.y), Mathf.RoundToInt(childRawPos.z));
                        Vector3Int paintVoxelPos = new Vector3Int(Mathf.RoundToInt(origVoxelPos.x), Mathf.RoundToInt(origVoxelPos.y), Mathf.RoundToInt(origVoxelPos.z));
                        paintVoxelPos -= childPos; // Bottom of shoulder

                        itemProject.voxelDictionaries[bones[boneIndex].name][layerIndex].TryGetValue(paintVoxelPos, out VoxelData newVoxelData);
                        if (newVoxelData == null)
                        {
                            voxelData.isRobe = newValue;
                        }
                    }
                }
            }
            else
            {
                // Bones whose names end in _L use a face one lower than the midpoint on the robe
                // axis; a midpoint of 2 makes 1 the qualifying coordinate.
                if (toBone.name.EndsWith("_L"))
                {
                    origBonePos[normalizedAxis] -= 1f;
                }

                if (Mathf.Approximately(origVoxelPos[normalizedAxis], origBonePos[normalizedAxis]))
                {
                    Vector3Int paintVoxelPos = new Vector3Int(Mathf.RoundToInt(origVoxelPos.x), Mathf.RoundToInt(origVoxelPos.y), Mathf.RoundToInt(origVoxelPos.z));
                    // The outward cell is pos plus the rounded robe normal, and isRobe is written
                    // only when that cell is empty.
                    paintVoxelPos += robePos;

                    itemProject.voxelDictionaries[bones[boneIndex].name][layerIndex].TryGetValue(paintVoxelPos, out VoxelData newVoxelData);
                    if (newVoxelData == null)
                    {
                        voxelData.isRobe = newValue;
                    }
                }
            }
        }
    }

    private void toggleVoxelEditPermissions(VoxelData voxelData, VoxelData.EditPermissions newValue)
    {
        // Permissions change only in debugMode; otherwise the call has no effect.
        if (debugMode)
        {
            voxelData.editPermissions = newValue;
        }
    }

    private void eyedropVoxel(VoxelData voxelData, int boneIndex)
    {
        // Copies the voxel's alpha, smoothness and glow into the Draw panel sliders and its colour
        // into the colour picker. The controls are found by path under currentStepTransform, so
        // they must exist there.
        ColorData voxelColorData = voxelData.colorData;
        Slider opacitySlider = currentStepTransform.Find("Panels/Draw/Opacity Slider").GetComponent<Slider>();
        Slider smoothSlider = currentStepTransform.Find("Panels/Draw/Smooth Slider").GetComponent<Slider>();
        Slider glowSlider = currentStepTransform.Find("Panels/Draw/Glow Slider").GetComponent<Slider>();

        opacitySlider.value = voxelColorData.color.a;
        smoothSlider.value = voxelColorData.smoothness;
        glowSlider.value = voxelColorData.glow;

        SetColor(voxelColorData.color, false);
        currentStepTransform.Find("Panels/Draw/ColorGradientBox").GetComponent<ColorPickerControl>().
            UpdateColorPickerColor(voxelColorData.color);
    }

    private void recalculateVoxelSymmetryOrigin()
    {
        // Uses the renderer bounds of the current bone and layer. If that layer has zero size, it
        // falls back to layer 0 of the same bone.
        Bounds bound = meshes[curBoneIndex * layerCount + curLayerIndex].GetComponent<SkinnedMeshRenderer>().bounds;
        if (Mathf.Approximately(bound.size.magnitude, 0f))
        {
            bound = meshes[curBoneIndex * layerCount].GetComponent<SkinnedMeshRenderer>().bounds;
        }

        Vector3 worldCenter = bound.center;
        Vector3Int boundSize = new Vector3Int(Mathf.RoundToInt(bound.size.x), Mathf.RoundToInt(bound.size.y), Mathf.RoundToInt(bound.size.z));
        // The origin is the floored bounds centre, so a centre x of 2.5 gives 2. oddWidthOffset is
        // 1 on axes whose rounded size is even and 0 where it is odd: a width of 4 gives 1, a
        // width of 5 gives 0.
        voxelSymmetryOrigin = new Vector3Int(Mathf.FloorToInt(worldCenter.x), Mathf.FloorToInt(worldCenter.y), Mathf.FloorToInt(worldCenter.z));
        oddWidthOffset = new Vector3Int(boundSize.x % 2 != 0 ? 0 : 1, boundSize.y % 2 != 0 ? 0 : 1, boundSize.z % 2 != 0 ? 0 : 1);
    }

    /// <summary>
    /// Packs a layer's voxels into the smallest 3D array that covers them, indexed by position
    /// minus the minimum corner. Cells with no voxel stay null, and an empty dictionary returns
    /// null rather than an empty array.
    /// </summary>
    private VoxelData[,,] voxelDictionaryToCube(Dictionary<Vector3Int, VoxelData> voxelDictionary)
    {
        List<VoxelData> valuesList = new List<VoxelData>(voxelDictionary.Values);
        VoxelData[,,] voxelCube = null;
        Vector3Int minPos;

        // Convert dictionary to 3D array by starting at min xyz values
        int startValue = 9999; // Abitrary out of bound min/max value
        if (valuesList.Count > 0)
        {
            int minX = startValue;
            int maxX = -startValue;
            int minY = startValue;
            int maxY = -startValue;
            int minZ = startValue;
            int maxZ = -startValue;

            for (int i = 0; i < valuesList.Count; i++)
            {
                // Determine min values
                Vector3Int curPos = valuesList[i].pos;
                minX = Mathf.Min(minX, curPos.x);
                maxX = Mathf.Max(maxX, curPos.x);
                minY = Mathf.Min(minY, curPos.y);
                maxY = Mathf.Max(maxY, curPos.y);
                minZ = Mathf.Min(minZ, curPos.z);
                maxZ = Mathf.Max(maxZ, curPos.z);
            }

            // Voxels at (-2,0,1) and (1,3,1) give a 4 × 4 × 1 array with minimum corner (-2,0,1),
            // and the second voxel lands at [3,3,0].
            voxelCube = new VoxelData[maxX - minX + 1, maxY - minY + 1, maxZ - minZ + 1];
            minPos = new Vector3Int(minX, minY, minZ);
            for (int i = 0; i < valuesList.Count; i++)
            {
                Vector3Int newPos = valuesList[i].pos - minPos;
                voxelCube[newPos.x, newPos.y, newPos.z] = valuesList[i];
            }
        }

        return voxelCube;
    }

    #endregion
}

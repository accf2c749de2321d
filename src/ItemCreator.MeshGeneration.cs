/*
 * Builds the renderable voxel mesh, box colliders, bone weights and outline vertices for one bone
 * of the item being edited. generateMesh takes each layer's voxels for that bone and packs them
 * into a dense 3D array bounded by their minimum and maximum positions. It hands that array to the
 * per-direction face builders and to generateColliders, which all append into one MeshData per
 * layer. Each face builder greedily merges matching exposed faces into rectangles and then calls
 * calculateBoneWeights, which reads the four vertices just appended, so vertices must be added
 * before weights. When asked, each layer's skinned renderer, materials and colliders are rebuilt,
 * and all layers are then concatenated into one MeshData per bone.
 */
using InControl;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class ItemCreator : MonoBehaviour
{
    /// <summary>
    /// Rebuilds every layer of one bone and writes the merged result into meshDataList[boneIndex].
    /// With updateMesh false only the data is built, and no renderer, material or collider is
    /// touched. When exporting is true the face builders leave out default voxels. The method
    /// indexes bones, meshes and itemProject.voxelDictionaries[boneName] for every layer below
    /// layerCount, so all of them must already hold entries for this bone.
    /// </summary>
    private void generateMesh(int boneIndex, bool exporting, MeshData[] meshDataList, bool updateMesh = true)
    {
        // A null list is only logged here; the method then goes on and stores into it at the end.
        if (meshDataList == null)
        {
            Debug.LogError("The supplied meshDataList is null!");
        }

        string boneName = bones[boneIndex].name;

        MeshData meshData;
        MeshData combinedMeshData = new MeshData();

        int vertexCount = 0;
        // One bind pose per bone, taken from each bone's current world-to-local matrix, so the
        // skinned mesh deforms relative to the pose the bones are in when the mesh is built. Its
        // length matches the bones array given to the renderer below.
        Matrix4x4[] bindPoses = new Matrix4x4[bones.Length];
        for (int i = 0; i < bindPoses.Length; i++)
        {
            bindPoses[i] = bones[i].worldToLocalMatrix;
        }

        combinedMeshData.boneName = bones[boneIndex].name;

        // Each layer is built into its own MeshData so that it can get its own renderer, and so
        // that its indices can be rebased when it is merged into combinedMeshData.
        for (int layerIndex = 0; layerIndex < layerCount; layerIndex++)
        {
            meshData = new MeshData();

            // Copies the layer's dictionary values into a list. An empty layer skips all
            // generation, which leaves its meshData empty.
            List<VoxelData> voxelList = new List<VoxelData>(itemProject.voxelDictionaries[boneName][layerIndex].Values);

            if (voxelList.Count > 0)
            {
                // Bounding box of the layer's voxel positions. The sentinel start values hold only
                // while every position lies between -9999 and 9999.
                int minXPos = 9999, maxXPos = -9999, minYPos = 9999, maxYPos = -9999, minZPos = 9999, maxZPos = -9999;
                Vector3Int curPos;
                for (int voxelIndex = 0; voxelIndex < voxelList.Count; voxelIndex++)
                {
                    curPos = voxelList[voxelIndex].pos;
                    minXPos = Mathf.Min(minXPos, curPos.x);
                    maxXPos = Mathf.Max(maxXPos, curPos.x);
                    minYPos = Mathf.Min(minYPos, curPos.y);
                    maxYPos = Mathf.Max(maxYPos, curPos.y);
                    minZPos = Mathf.Min(minZPos, curPos.z);
                    maxZPos = Mathf.Max(maxZPos, curPos.z);

                }

                // Dense array covering exactly the bounding box. For example, voxels with x from 3
                // to 5 give a first dimension of 5 - 3 + 1 = 3. Empty slots stay null, and the
                // face and collider builders treat null as air.
                VoxelData[,,] voxelCube = new VoxelData[maxXPos - minXPos + 1, maxYPos - minYPos + 1, maxZPos - minZPos + 1];
                Vector3Int cubeOrigin = new Vector3Int(minXPos, minYPos, minZPos);
                // The cube origin expressed in the bone's local space; generateColliders adds it
                // to each box centre computed in cube indices.
                Vector3 localOffset = bones[boneIndex].InverseTransformPoint(cubeOrigin);

                for (int voxelIndex = 0; voxelIndex < voxelList.Count; voxelIndex++)
                {
                    // Subtracting the origin maps positions to zero-based indices, so x 3 goes to
                    // slot 0. If two voxels share a position, only the later one stays in the
                    // cube.
                    curPos = voxelList[voxelIndex].pos - cubeOrigin;
                    voxelCube[curPos.x, curPos.y, curPos.z] = voxelList[voxelIndex];
                }

                // The six direction builders share one meshData, and each appends its own quads in
                // turn. generateColliders then adds box data that ignores colour.
                generateFaceLeft(voxelCube, meshData, boneIndex, exporting);
                generateFaceRight(voxelCube, meshData, boneIndex, exporting);
                generateFaceUp(voxelCube, meshData, boneIndex, exporting);
                generateFaceDown(voxelCube, meshData, boneIndex, exporting);
                generateFaceForward(voxelCube, meshData, boneIndex, exporting);
                generateFaceBack(voxelCube, meshData, boneIndex, exporting);

                generateColliders(voxelCube, meshData, boneIndex, localOffset);
            }

            if (updateMesh)
            {
                // Renderers are stored flat, bone-major. With 3 layers, bone 2 layer 1 uses
                // meshes[7].
                SkinnedMeshRenderer curSkinnedRenderer = meshes[(boneIndex * layerCount) + layerIndex].GetComponent<SkinnedMeshRenderer>();
                if (voxelList.Count > 0)
                {
                    Mesh mesh = new Mesh();
                    // Submesh 0 holds the opaque triangles and submesh 1 the transparent ones. The
                    // material arrays assigned below follow the same order.
                    mesh.subMeshCount = 2;
                    mesh.SetVertices(meshData.vertices);
                    mesh.SetTriangles(meshData.triangles, 0);
                    mesh.SetTriangles(meshData.transparentTriangles, 1);
                    mesh.SetNormals(meshData.normals);
                    mesh.SetColors(meshData.vertexColors);
                    mesh.SetUVs(0, meshData.uvs);
                    // Unity needs one bone weight per vertex. calculateBoneWeights appends them
                    // four at a time, right after each quad's four vertices.
                    mesh.boneWeights = meshData.boneWeights.ToArray();
                    mesh.RecalculateBounds();
                    // Tangents are computed last because Unity derives them from the normals and
                    // UVs set above.
                    mesh.RecalculateTangents();

                    // The renderer gets the whole bones array, so the bone indices stored in each
                    // BoneWeight refer directly to positions in bones.
                    curSkinnedRenderer.bones = bones;
                    mesh.bindposes = bindPoses;

                    // Each rebuild assigns a newly created Mesh to the renderer.
                    curSkinnedRenderer.sharedMesh = mesh;
                }
                else
                {
                    //This stops Unity from considering an empty mesh when calculating bounds
                    curSkinnedRenderer.sharedMesh = null;
                }

                // The selected bone and layer, or every layer of that bone when showAllLayers is
                // set, gets the normal materials and the "Default" layer. Everything else gets the
                // dimmed materials and the "Background" layer. In both cases the opaque material
                // comes first to match submesh 0.
                if (boneIndex == curBoneIndex && (layerIndex == curLayerIndex || showAllLayers))
                {
                    bones[boneIndex].gameObject.layer = LayerMask.NameToLayer("Default");
                    curSkinnedRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
                    curSkinnedRenderer.sharedMaterials = new Material[] { voxelMat, voxelTransparentMat };
                    // Activates the object in the bone's first layer slot, meshes[boneIndex *
                    // layerCount], whichever layer is the selected one.
                    meshes[boneIndex * layerCount].gameObject.SetActive(true);
                }
                else
                {
                    bones[boneIndex].gameObject.layer = LayerMask.NameToLayer("Background");
                    curSkinnedRenderer.gameObject.layer = LayerMask.NameToLayer("Background");
                    curSkinnedRenderer.sharedMaterials = new Material[] { voxelDimMat, voxelDimTransparentMat };
                }

                // Old colliders are removed before new ones are added, so repeated rebuilds do not
                // pile them up. An empty layer ends with no colliders, because its boxColliderData
                // is empty.
                foreach (BoxCollider item in meshes[(boneIndex * layerCount) + layerIndex].gameObject.GetComponents<BoxCollider>())
                {
                    Destroy(item);
                }
                for (int i = 0; i < meshData.boxColliderData.Count; i++)
                {
                    BoxCollider curCollider = meshes[(boneIndex * layerCount) + layerIndex].gameObject.AddComponent<BoxCollider>();
                    // Centres from generateColliders are in cube units plus localOffset. The
                    // bone's world position is added on top of that here.
                    curCollider.center = meshData.boxColliderData[i].center + bones[boneIndex].position;
                    curCollider.size = meshData.boxColliderData[i].size;
                }
            }

            // Layers are appended one after another. Triangle and skin indices are shifted by the
            // number of vertices already merged: if layer 0 produced 8 vertices, layer 1's index 0
            // becomes 8. Outline vertices and collider data are positions, so they are copied
            // without any shift.
            combinedMeshData.vertices.AddRange(meshData.vertices);
            for (int i = 0; i < meshData.triangles.Count; i++)
            {
                combinedMeshData.triangles.Add(meshData.triangles[i] + vertexCount);
            }
            for (int i = 0; i < meshData.transparentTriangles.Count; i++)
            {
                combinedMeshData.transparentTriangles.Add(meshData.transparentTriangles[i] + vertexCount);
            }
            combinedMeshData.normals.AddRange(meshData.normals);
            combinedMeshData.vertexColors.AddRange(meshData.vertexColors);
            combinedMeshData.uvs.AddRange(meshData.uvs);
            combinedMeshData.boneWeights.AddRange(meshData.boneWeights);
            combinedMeshData.outlineVertices.AddRange(meshData.outlineVertices);
            combinedMeshData.boxColliderData.AddRange(meshData.boxColliderData);
            for (int i = 0; i < meshData.skinVertexIndices.Count; i++)
            {
                combinedMeshData.skinVertexIndices.Add(meshData.skinVertexIndices[i] + vertexCount);
            }

            // Running total of merged vertices, used as the index offset for the next layer.
            vertexCount += meshData.vertices.Count;
        }

        // Layers that were empty add nothing to the combined data.
        meshDataList[boneIndex] = combinedMeshData;
        generateOutlines(boneIndex, 30f);
        recalculateVoxelSymmetryOrigin();
    }

    /// <summary>
    /// Calculates Bone Weights for mesh generation which determines how the mesh moves with the bones
    /// </summary>
    /// <param name="meshData"></param>
    /// <param name="curVoxel"></param>
    /// <returns>4 booleans for each vertex representing if the current vertex was generated in between the joint bone it moves with based on the joint bone index</returns>
    private bool[] calculateBoneWeights(MeshData meshData, VoxelData curVoxel)
    {
        // This must be called right after a quad's four vertices are appended. The method reads
        // vertices[vertexIndex - 4] through vertices[vertexIndex - 1] and appends or rewrites one
        // BoneWeight for each of them, in the same order.
        int vertexIndex = meshData.vertices.Count;//Position of end of the mesh data current voxel vert array is going to be added to
        // Weights use the voxel's own bone and joint indices, not the bone that generateMesh is
        // rebuilding.
        int curBoneIndex = curVoxel.boneIndex;
        int curJointIndex = curVoxel.jointIndex;

        bool[] weightOverride = new bool[4];
        BoneWeight boneWeight = new BoneWeight();

        // A joint index of -1 makes all four vertices follow the voxel's own bone at full weight.
        if (curJointIndex == -1)
        {
            for (int i = 4; i > 0; i--)
            {
                boneWeight = new BoneWeight();
                boneWeight.boneIndex0 = curBoneIndex;
                boneWeight.weight0 = 1;
                meshData.boneWeights.Add(boneWeight);
            }
        }
        else
        {
            Transform bone;
            Vector3 pos;
            Vector3 normal;

            bone = bones[Mathf.Max(curJointIndex, curBoneIndex)];//Reference the child joint

            // The joint normal is read from whichever of the two bones has the higher index. When
            // that is the joint bone, its normal is negated.
            if (curBoneIndex > curVoxel.jointIndex)
            {
                normal = jointNormals[curBoneIndex];
            }
            else
            {
                normal = jointNormals[curVoxel.jointIndex] * -1;//The joint in between is the parent
            }

            pos = bone.position;

            // Only normals whose absolute x, y or z is 1 reach one of the three branches, and each
            // branch compares just that one axis. For example, with a normal of (0, -1, 0) and the
            // joint bone at y 4, a quad vertex at y 4 is split 0.5/0.5 between the voxel's bone
            // and the joint, while a vertex at y 5 stays fully on its own bone.
            if (Mathf.Approximately(Mathf.Abs(normal.x), 1))
            {
                for (int i = 4; i > 0; i--)
                {
                    boneWeight = new BoneWeight();
                    if (Mathf.Approximately(meshData.vertices[vertexIndex - i].x, pos.x))
                    {
                        boneWeight.boneIndex0 = curBoneIndex;
                        boneWeight.weight0 = 0.5f;
                        boneWeight.boneIndex1 = curJointIndex;
                        boneWeight.weight1 = 0.5f;
                        // Because i counts down from 4, slot 4 - i runs from 0 for the first of
                        // the four vertices to 3 for the last.
                        weightOverride[4 - i] = true;
                    }
                    else
                    {
                        boneWeight.boneIndex0 = curBoneIndex;
                        boneWeight.weight0 = 1;
                    }
                    meshData.boneWeights.Add(boneWeight);
                }
            }
            else if (Mathf.Approximately(Mathf.Abs(normal.y), 1))
            {
                // Same split as the x branch, but it compares vertex y with the joint bone's world
                // y.
                for (int i = 4; i > 0; i--)
                {
                    boneWeight = new BoneWeight();
                    if (Mathf.Approximately(meshData.vertices[vertexIndex - i].y, pos.y))
                    {
                        boneWeight.boneIndex0 = curBoneIndex;
                        boneWeight.weight0 = 0.5f;
                        boneWeight.boneIndex1 = curJointIndex;
                        boneWeight.weight1 = 0.5f;
                        weightOverride[4 - i] = true;
                    }
                    else
                    {
                        boneWeight.boneIndex0 = curBoneIndex;
                        boneWeight.weight0 = 1;
                    }
                    meshData.boneWeights.Add(boneWeight);
                }
            }
            else if (Mathf.Approximately(Mathf.Abs(normal.z), 1))
            {
                // Same split again, comparing z coordinates.
                for (int i = 4; i > 0; i--)
                {
                    boneWeight = new BoneWeight();
                    if (Mathf.Approximately(meshData.vertices[vertexIndex - i].z, pos.z))
                    {
                        boneWeight.boneIndex0 = curBoneIndex;
                        boneWeight.weight0 = 0.5f;
                        boneWeight.boneIndex1 = curJointIndex;
                        boneWeight.weight1 = 0.5f;
                        weightOverride[4 - i] = true;
                    }
                    else
                    {
                        boneWeight.boneIndex0 = curBoneIndex;
                        boneWeight.weight0 = 1;
                    }
                    meshData.boneWeights.Add(boneWeight);
                }
            }
        }

        // Robe voxels get a second pass over the four weights just written, pairing the voxel's
        // bone with its robe partner. The partner is found by matching the name from robePairBones
        // against bones. Only a robe normal lying along x is checked here.
        if (curVoxel.isRobe)
        {
            int robeIndex = Array.FindIndex(bones, x => x.name == robePairBones[curVoxel.boneIndex].name);
            Transform curBone = bones[curBoneIndex];
            Transform selectedRobeBone = bones[robeIndex];
            Vector3 normal = robeNormals[curBoneIndex];
            // The split plane lies midway between the two bones; for example, bones at x 2 and x 6
            // give x 4.
            Vector3 pos = (curBone.position + selectedRobeBone.position) / 2;

            if (Mathf.Approximately(Mathf.Abs(normal.x), 1))
            {
                for (int i = 4; i > 0; i--)
                {
                    // Reads back the weight already appended for this vertex and overwrites it in
                    // place, so the length of the list does not change.
                    boneWeight = meshData.boneWeights[meshData.boneWeights.Count - i];
                    if (Mathf.Approximately(meshData.vertices[vertexIndex - i].x, pos.x))
                    {
                        // A vertex on the midpoint in both x and y is weighted half to each bone's
                        // parent, and both parents are looked up in bones by name. A vertex on the
                        // x midpoint only is split between the bone and its robe partner. Vertices
                        // off the midpoint keep the weight from the first pass.
                        if (Mathf.Approximately(meshData.vertices[vertexIndex - i].y, pos.y))
                        {
                            int boneParentIndex = -1;
                            int robeParentIndex = -1;
                            boneParentIndex = Array.FindIndex(bones, x => x.name == bones[curBoneIndex].parent.name);
                            robeParentIndex = Array.FindIndex(bones, x => x.name == bones[robeIndex].parent.name);
                            boneWeight.boneIndex0 = boneParentIndex;
                            boneWeight.weight0 = 0.5f;
                            boneWeight.boneIndex1 = robeParentIndex;
                            boneWeight.weight1 = 0.5f;
                        }
                        else
                        {
                            boneWeight.boneIndex0 = curBoneIndex;
                            boneWeight.weight0 = 0.5f;
                            boneWeight.boneIndex1 = robeIndex;
                            boneWeight.weight1 = 0.5f;
                        }
                    }
                    meshData.boneWeights[meshData.boneWeights.Count - i] = boneWeight;
                }
            }
        }

        return weightOverride;
    }

    /// <summary>
    /// Two voxels can share a cluster only when all six listed properties match; their positions
    /// are not compared.
    /// </summary>
    private bool isClusterEquivalent(VoxelData voxelA, VoxelData voxelB)
    {
        if (voxelA.colorData != voxelB.colorData || voxelA.defaultColorData != voxelB.defaultColorData)
        {
            return false;
        }

        if (voxelA.boneIndex != voxelB.boneIndex)
        {
            return false;
        }

        if (voxelA.jointIndex != voxelB.jointIndex)
        {
            return false;
        }

        if (voxelA.isRobe != voxelB.isRobe)
        {
            return false;
        }

        if (voxelA.editPermissions != voxelB.editPermissions)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Greedily splits the cube into boxes of equivalent voxels, with each voxel claimed only once.
    /// The scan runs y outermost, then x, then z. From each unclaimed voxel a run grows along z,
    /// widens along x one row at a time while a whole z run matches, then rises along y one layer
    /// at a time while the whole x-z rectangle matches. Each box records its seed voxel and the
    /// positions of its first and last corners, both inclusive. A null cube gives an empty list.
    /// </summary>
    private List<VoxelCluster> generateVoxelClusters(VoxelData[,,] voxelCube)
    {
        List<VoxelCluster> voxelClusters = new List<VoxelCluster>();

        if (voxelCube != null)
        {
            // Marks voxels already placed in a box, so later seeds and later boxes skip them.
            bool[,,] voxelCubeTracker = new bool[voxelCube.GetLength(0), voxelCube.GetLength(1), voxelCube.GetLength(2)];

            VoxelData curVoxel;
            VoxelData compVoxel;
            VoxelCluster voxelCluster;

            int i, j, k;
            int tempz = 0;
            int tempx = 0;
            bool mismatchFound = false;

            for (int j1 = 0; j1 < voxelCube.GetLength(1); j1++)
            {
                for (int i1 = 0; i1 < voxelCube.GetLength(0); i1++)
                {
                    for (int k1 = 0; k1 < voxelCube.GetLength(2); k1++)
                    {
                        curVoxel = voxelCube[i1, j1, k1];
                        if (curVoxel != null && voxelCubeTracker[i1, j1, k1] == false)
                        {
                            k = k1;

                            for (; k < voxelCube.GetLength(2); k++)
                            {
                                compVoxel = voxelCube[i1, j1, k];
                                if (!(compVoxel != null && voxelCubeTracker[i1, j1, k] == false && isClusterEquivalent(curVoxel, compVoxel)))
                                {
                                    break;
                                }

                                voxelCubeTracker[i1, j1, k] = true;
                            }
                            // The loop stops one past the end of the run, so k steps back to the
                            // last z index that matched.
                            k--;

                            i = i1 + 1;
                            for (; i < voxelCube.GetLength(0); i++)
                            {
                                tempz = k1;
                                for (; tempz <= k; tempz++)
                                {
                                    compVoxel = voxelCube[i, j1, tempz];
                                    if (!(compVoxel != null && voxelCubeTracker[i, j1, tempz] == false && isClusterEquivalent(curVoxel, compVoxel)))
                                    {
                                        break;
                                    }
                                }
                                // A complete row ends the inner loop at k + 1, and the decrement
                                // leaves tempz at k. Any break leaves it lower, because even a
                                // break at k ends at k - 1. For example, with a run from 0 to 2
                                // and a mismatch at 2, tempz becomes 1, which is not 2, so
                                // widening stops.
                                tempz--;

                                if (tempz != k)
                                {
                                    break;
                                }

                                // Slots are claimed only after the whole row is confirmed, so a
                                // partly matching row stays free for later boxes.
                                tempz = k1;
                                for (; tempz <= k; tempz++)
                                {
                                    voxelCubeTracker[i, j1, tempz] = true;
                                }
                            }
                            i--;

                            j = j1 + 1;
                            for (; j < voxelCube.GetLength(1); j++)
                            {
                                tempx = i1;
                                // mismatchFound carries the inner break out of the x loop. It is
                                // cleared before leaving, so the next layer starts fresh.
                                mismatchFound = false;
                                for (; tempx <= i; tempx++)
                                {
                                    tempz = k1;
                                    for (; tempz <= k; tempz++)
                                    {
                                        compVoxel = voxelCube[tempx, j, tempz];
                                        if (!(compVoxel != null && voxelCubeTracker[tempx, j, tempz] == false && isClusterEquivalent(curVoxel, compVoxel)))
                                        {
                                            mismatchFound = true;
                                            break;
                                        }
                                    }
                                    tempz--;
                                    if (mismatchFound)
                                    {
                                        mismatchFound = false;
                                        break;
                                    }
                                }
                                tempx--;

                                // A complete layer leaves tempx at i and tempz at k. A mismatch
                                // leaves at least one of them lower.
                                if (tempx != i || tempz != k)
                                {
                                    break;
                                }

                                tempx = i1;
                                for (; tempx <= i; tempx++)
                                {
                                    tempz = k1;
                                    for (; tempz <= k; tempz++)
                                    {
                                        voxelCubeTracker[tempx, j, tempz] = true;
                                    }
                                }
                            }
                            j--;

                            voxelCluster = new VoxelCluster();
                            voxelCluster.voxel = curVoxel;
                            // startPos and endPos are voxel positions rather than cube indices.
                            // endPos is the far corner and is included in the box.
                            voxelCluster.startPos = voxelCube[i1, j1, k1].pos;
                            voxelCluster.endPos = voxelCube[i, j, k].pos;
                            voxelClusters.Add(voxelCluster);
                        }
                    }
                }
            }
        }

        return voxelClusters;
    }

    /// <summary>
    /// Generates the colliders of an object when its mesh is updated
    /// </summary>
    /// <param name="voxelCube">The current 3D array of voxel slots in the model</param>
    /// <param name="meshData">Holds the data including the triangles which make up the mesh</param>
    /// <param name="boneIndex">The index of the skeleton bone the mesh is associated with</param>
    /// <param name="localOffset">Difference between the bone position and the voxel center</param>
    private void generateColliders(VoxelData[,,] voxelCube, MeshData meshData, int boneIndex, Vector3 localOffset)
    {
        // Uses the same y, x, z greedy growth as generateVoxelClusters, but any non-null voxel
        // qualifies whatever its colour or bone, so one box can span different voxels. Each box
        // becomes one BoxColliderData.
        bool[,,] voxelCubeTracker = new bool[voxelCube.GetLength(0), voxelCube.GetLength(1), voxelCube.GetLength(2)];

        Vector3 center, size;

        int i, j, k;
        int tempx = 0;
        int tempz = 0;
        // mismatchFound is cleared after each use, so it is false at the start of every layer
        // check.
        bool mismatchFound = false;

        for (int j1 = 0; j1 < voxelCube.GetLength(1); j1++)
        {
            for (int i1 = 0; i1 < voxelCube.GetLength(0); i1++)
            {
                for (int k1 = 0; k1 < voxelCube.GetLength(2); k1++)
                {
                    if (voxelCube[i1, j1, k1] != null && voxelCubeTracker[i1, j1, k1] == false)
                    {
                        k = k1;
                        for (; k < voxelCube.GetLength(2); k++)
                        {
                            if (!(voxelCube[i1, j1, k] != null && voxelCubeTracker[i1, j1, k] == false))
                            {
                                break;
                            }

                            voxelCubeTracker[i1, j1, k] = true;

                        }
                        k--;
                        i = i1 + 1;
                        for (; i < voxelCube.GetLength(0); i++)
                        {
                            tempz = k1;
                            for (; tempz <= k; tempz++)
                            {
                                if (!(voxelCube[i, j1, tempz] != null && voxelCubeTracker[i, j1, tempz] == false))
                                {
                                    break;
                                }
                            }
                            tempz--;

                            if (tempz != k)
                            {
                                break;
                            }

                            tempz = k1;
                            for (; tempz <= k; tempz++)
                            {
                                voxelCubeTracker[i, j1, tempz] = true;
                            }
                        }
                        i--;

                        j = j1 + 1;
                        for (; j < voxelCube.GetLength(1); j++)
                        {
                            tempx = i1;
                            for (; tempx <= i; tempx++)
                            {
                                tempz = k1;
                                for (; tempz <= k; tempz++)
                                {
                                    if (!(voxelCube[tempx, j, tempz] != null && voxelCubeTracker[tempx, j, tempz] == false))
                                    {
                                        mismatchFound = true;
                                        break;
                                    }
                                }
                                tempz--;
                                if (mismatchFound)
                                {
                                    mismatchFound = false;
                                    break;
                                }
                            }
                            tempx--;

                            // A complete layer leaves tempx at i and tempz at k; any mismatch
                            // leaves one of them lower and stops the growth along y.
                            if (tempx != i || tempz != k)
                            {
                                break;
                            }

                            tempx = i1;
                            for (; tempx <= i; tempx++)
                            {
                                tempz = k1;
                                for (; tempz <= k; tempz++)
                                {
                                    voxelCubeTracker[tempx, j, tempz] = true;
                                }
                            }
                        }
                        j--;

                        // The inclusive end indices are made exclusive before the box is computed.
                        // For example, a block spanning i1 0..1, j1 0..0 and k1 0..2 becomes i 2,
                        // j 1, k 3. That gives a centre of (1, 0.5, 1.5) plus localOffset and a
                        // size of (2, 1, 3), both in cube units.
                        i += 1;
                        j += 1;
                        k += 1;
                        center = new Vector3((i + i1) / 2f, (j + j1) / 2f, (k + k1) / 2f) + localOffset;
                        size = new Vector3(i - i1, j - j1, k - k1);

                        meshData.boxColliderData.Add(new BoxColliderData(center, size, false));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns the weapon's two stored corner points into a box, and the points may come in any
    /// order. For example, start (2, 0, 5) and end (0, 1, 1) give min (0, 0, 1) and max (2, 1, 5),
    /// so centre (1, 0.5, 3) and size (2, 1, 4). Equal points give a size of zero.
    /// </summary>
    private BoxColliderData generateProjectileCollider(WeaponProject weaponProject)
    {
        Vector3 start = weaponProject.projectileColliderStartPos;
        Vector3 end = weaponProject.projectileColliderEndPos;

        //BoxCollider needs a center and size in the loaded weapon not an infinitly small point
        Vector3 projectileStart = new Vector3(Mathf.Min(start.x, end.x), Mathf.Min(start.y, end.y), Mathf.Min(start.z, end.z));
        Vector3 projectileEnd = new Vector3(Mathf.Max(start.x, end.x), Mathf.Max(start.y, end.y), Mathf.Max(start.z, end.z));
        Vector3 center = (projectileStart + projectileEnd) / 2;
        Vector3 projectileSize = projectileEnd - projectileStart;

        return new BoxColliderData(center, projectileSize, false);
    }

    /// <summary>
    /// Builds quads for faces pointing -x. The scan runs x, then z, then y. From each unclaimed
    /// voxel whose -x face isFaceExposed accepts, a rectangle grows along z and then along y, while
    /// every slot is unclaimed, non-null, exposed and Equals the seed voxel. Each rectangle becomes
    /// one quad with four vertices, two triangles, normals, colours, UVs, bone weights and four
    /// outline vertices. When exporting, default voxels take no part in any of this.
    /// </summary>
    private void generateFaceLeft(VoxelData[,,] voxelCube, MeshData meshData, int boneIndex, bool exporting = false)
    {
        Vector3Int maxDim = new Vector3Int(voxelCube.GetLength(0), voxelCube.GetLength(1), voxelCube.GetLength(2));
        // Each direction keeps its own tracker, because a voxel's -x and +x faces are merged
        // independently.
        bool[,,] voxelCubeTracker = new bool[maxDim.x, maxDim.y, maxDim.z];

        // compOffset is also the normal of every vertex this method adds and the direction passed
        // to isFaceExposed.
        Vector3Int compOffset = new Vector3Int(-1, 0, 0);

        VoxelData voxel = null;
        VoxelData compVoxel = null;
        Vector3Int curPos;
        Vector3Int compPos;
        ColorData curColorData;

        for (int i = 0; i < maxDim.x; i++)
        {
            for (int j = 0; j < maxDim.z; j++)
            {
                for (int k = 0; k < maxDim.y; k++)
                {
                    voxel = voxelCube[i, k, j];
                    curPos = new Vector3Int(i, k, j);
                    // A covered face is skipped without being marked. It cannot join another
                    // rectangle either, because every merge also requires exposure.
                    if (voxelCubeTracker[i, k, j] == false && voxel != null && !(exporting && voxel.IsDefaultVoxel()))
                    {
                        if (!isFaceExposed(voxelCube, curPos, compOffset))
                        {
                            continue;
                        }

                        voxelCubeTracker[i, k, j] = true;

                        // x1 counts along z; it stops one past the last slot that matches and is
                        // stepped back afterwards.
                        int x1 = j + 1;
                        for (; x1 < maxDim.z; x1++)
                        {
                            compVoxel = voxelCube[i, k, x1];
                            compPos = new Vector3Int(i, k, x1);
                            if (!(voxelCubeTracker[i, k, x1] == false && compVoxel != null && !(exporting && compVoxel.IsDefaultVoxel()) && isFaceExposed(voxelCube, compPos, compOffset) && voxel.Equals(compVoxel)))
                            {
                                break;
                            }

                            voxelCubeTracker[i, k, x1] = true;

                        }
                        x1--;

                        // y1 grows along y. A row joins only when every slot from j to x1 matches;
                        // the row is checked completely first and claimed second.
                        int y1 = k + 1;
                        for (; y1 < maxDim.y; y1++)
                        {
                            int z2 = j;
                            for (; z2 <= x1; z2++)
                            {
                                compVoxel = voxelCube[i, y1, z2];
                                compPos = new Vector3Int(i, y1, z2);
                                if (!(voxelCubeTracker[i, y1, z2] == false && compVoxel != null && !(exporting && compVoxel.IsDefaultVoxel()) && isFaceExposed(voxelCube, compPos, compOffset) && voxel.Equals(compVoxel)))
                                {
                                    break;
                                }
                            }
                            z2--;
                            // A complete row leaves z2 at x1, the same end-of-loop check as in
                            // generateVoxelClusters.
                            if (z2 != x1)
                            {
                                break;
                            }

                            z2 = j;
                            for (; z2 <= x1; z2++)
                            {
                                voxelCubeTracker[i, y1, z2] = true;
                            }

                        }
                        y1--;

                        // Turns end indices into sizes; for example, a run from z 2 to 4 and y 1
                        // to 1 gives a width x1 of 3 and a height y1 of 1.
                        x1 += 1;
                        y1 += 1;
                        x1 -= j;
                        y1 -= k;
                        curColorData = voxel.colorData;

                        // Vertices are built from the voxel's stored position, not its cube index,
                        // and sit on its low-x side. Their order winds the two triangles below so
                        // that they face along compOffset.
                        meshData.vertices.Add(voxel.pos + new Vector3Int(0, 0, 0));
                        meshData.vertices.Add(voxel.pos + new Vector3Int(0, 0, x1));
                        meshData.vertices.Add(voxel.pos + new Vector3Int(0, y1, x1));
                        meshData.vertices.Add(voxel.pos + new Vector3Int(0, y1, 0));
                        int vertexCount = meshData.vertices.Count;
                        // Only colours with an alpha of exactly 255 go to the opaque submesh; any
                        // lower alpha goes to the transparent list.
                        if (curColorData.color.a == 255)
                        {
                            meshData.triangles.Add(vertexCount - 4);
                            meshData.triangles.Add(vertexCount - 3);
                            meshData.triangles.Add(vertexCount - 2);
                            meshData.triangles.Add(vertexCount - 4);
                            meshData.triangles.Add(vertexCount - 2);
                            meshData.triangles.Add(vertexCount - 1);
                        }
                        else
                        {
                            meshData.transparentTriangles.Add(vertexCount - 4);
                            meshData.transparentTriangles.Add(vertexCount - 3);
                            meshData.transparentTriangles.Add(vertexCount - 2);
                            meshData.transparentTriangles.Add(vertexCount - 4);
                            meshData.transparentTriangles.Add(vertexCount - 2);
                            meshData.transparentTriangles.Add(vertexCount - 1);
                        }


                        meshData.normals.Add(compOffset);
                        meshData.normals.Add(compOffset);
                        meshData.normals.Add(compOffset);
                        meshData.normals.Add(compOffset);
                        // UV channel 0 carries material values rather than texture coordinates;
                        // for example, smoothness 50 and glow 20 become (0.5, 0.2).
                        for (int q = 0; q < 4; q++)
                        {
                            meshData.vertexColors.Add(curColorData.color);
                            meshData.uvs.Add(new Vector2(curColorData.smoothness / 100f, curColorData.glow / 100f));
                        }

                        // This call must follow the four vertex adds, because it reads the last
                        // four vertices in meshData.
                        calculateBoneWeights(meshData, voxel);

                        int upOffset = 0; //OutlineThickness * 1
                        int downOffset = 0; //OutlineThickness * -1
                        int backOffset = 0; //OutlineThickness * -1
                        int forwardOffset = 0; //OutlineThickness * 1
                        // Each edge of the outline is pushed out one unit only if at least one
                        // voxel along that edge has its neighbouring face exposed. This wraps the
                        // outline around open edges and keeps it flush where the surface
                        // continues. The up check walks the top row k + y1 - 1 across the full
                        // width.
                        for (int p = 0; p < x1; p++)
                        {
                            if (isFaceExposed(voxelCube, new Vector3Int(i, k + y1 - 1, j + p), new Vector3Int(0, 1, 0)))//Face UP
                            {
                                upOffset = 1;
                                break;
                            }
                        }
                        for (int p = 0; p < x1; p++)
                        {

                            if (isFaceExposed(voxelCube, new Vector3Int(i, k, j + p), new Vector3Int(0, -1, 0)))//Face DOWN
                            {
                                downOffset = 1;
                                break;
                            }
                        }
                        for (int p = 0; p < y1; p++)
                        {
                            if (isFaceExposed(voxelCube, new Vector3Int(i, k + p, j), new Vector3Int(0, 0, -1)))//Face BACK
                            {
                                backOffset = 1;
                                break;
                            }
                        }
                        for (int p = 0; p < y1; p++)
                        {
                            if (isFaceExposed(voxelCube, new Vector3Int(i, k + p, j + x1 - 1), new Vector3Int(0, 0, 1)))//Face FORWARD
                            {
                                forwardOffset = 1;
                                break;
                            }
                        }
                        
                        // Outline corners copy the quad corners, shifted one unit further along -x
                        // and outward on each open edge.
                        meshData.outlineVertices.Add(voxel.pos + new Vector3Int(0, 0, 0) + new Vector3(-1, -1 * downOffset, -1 * backOffset));
                        meshData.outlineVertices.Add(voxel.pos + new Vector3Int(0, 0, x1) + new Vector3(-1, -1 * downOffset, 1 * forwardOffset));
                        meshData.outlineVertices.Add(voxel.pos + new Vector3Int(0, y1, x1) + new Vector3(-1, 1 * upOffset, 1 * forwardOffset));
                        meshData.outlineVertices.Add(voxel.pos + new Vector3Int(0, y1, 0) + new Vector3(-1, 1 * upOffset, -1 * backOffset));

                        // Records the quad's vertex indices for default voxels. Since exporting
                        // skips those voxels earlier, this list is filled only when not exporting.
                        if (voxel.IsDefaultVoxel())
                        {
                            meshData.skinVertexIndices.Add(vertexCount - 4);
                            meshData.skinVertexIndices.Add(vertexCount - 3);
                            meshData.skinVertexIndices.Add(vertexCount - 2);
                            meshData.skinVertexIndices.Add(vertexCount - 1);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors generateFaceLeft for faces pointing +x, with the same scan, merge, weight, outline
    /// and skin steps. The quad sits on the voxel's high-x side at x + 1, and its vertices are
    /// listed in reverse order so the triangles face +x.
    /// </summary>
    private void generateFaceRight(VoxelData[,,] voxelCube, MeshData meshData, int boneIndex, bool exporting = false)
    {
        Vector3Int maxDim = new Vector3Int(voxelCube.GetLength(0), voxelCube.GetLength(1), voxelCube.GetLength(2));
        bool[,,] voxelCubeTracker = new bool[maxDim.x, maxDim.y, maxDim.z];

        Vector3Int compOffset = new Vector3Int(1, 0, 0);

        VoxelData voxel = null;
        VoxelData compVoxel = null;
        Vector3Int curPos;
        Vector3Int compPos;
        ColorData curColorData;

        for (int i = 0; i < maxDim.x; i++)
        {
            for (int j = 0; j < maxDim.z; j++)
            {
                for (int k = 0; k < maxDim.y; k++)
                {
                    voxel = voxelCube[i, k, j];
                    curPos = new Vector3Int(i, k, j);
                    // Default voxels are left out only while exporting, exactly as in
                    // generateFaceLeft.
                    if (voxelCubeTracker[i, k, j] == false && voxel != null && !(exporting && voxel.IsDefaultVoxel()))
                    {
                        if (!isFaceExposed(voxelCube, curPos, compOffset))
                        {
                            continue;
                        }

                        voxelCubeTracker[i, k, j] = true;

                        // x1 again runs along z; the run is grown, claimed slot by slot, and then
                        // stepped back to its last match.
                        int x1 = j + 1;
                        for (; x1 < maxDim.z; x1++)
                        {
                            compVoxel = voxelCube[i, k, x1];
                            compPos = new Vector3Int(i, k, x1);
                            if (!(voxelCubeTracker[i, k, x1] == false && compVoxel != null && !(exporting && compVoxel.IsDefaultVoxel()) && isFaceExposed(voxelCube, compPos, compOffset) && voxel.Equals(compVoxel)))
                            {
                                break;
                            }

                            voxelCubeTracker[i, k, x1] = true;
                        }
                        x1--;

                        int y1 = k + 1;
                        for (; y1 < maxDim.y; y1++)
                        {
                            int z2 = j;
                            for (; z2 <= x1; z2++)
                            {
                                compVoxel = voxelCube[i, y1, z2];
                                compPos = new Vector3Int(i, y1, z2);
                                if (!(voxelCubeTracker[i, y1, z2] == false && compVoxel != null && !(exporting && compVoxel.IsDefaultVoxel()) && isFaceExposed(voxelCube, compPos, compOffset) && voxel.Equals(compVoxel)))
                                {
                                    break;
                                }
                            }
                            z2--;
                            // A row shorter than the run stops growth along y, and that row stays
                            // unclaimed.
                            if (z2 != x1)
                            {
                                break;
                            }

                            z2 = j;
                            for (; z2 <= x1; z2++)
                            {
                                voxelCubeTracker[i, y1, z2] = true;
                            }
                        }
                        y1--;

                        x1 += 1;
                        y1 += 1;
                        x1 -= j;
                        y1 -= k;
                        curColorData = voxel.colorData;

                        // Corners go counter to the left face's order: (1,0,0), (1,h,0), (1,h,w),
                        // (1,0,w). This flips the winding so the same index pattern below faces
                        // +x.
                        meshData.vertices.Add(voxel.pos + new Vector3Int(1, 0, 0));
                        meshData.vertices.Add(voxel.pos + new Vector3Int(1, y1, 0));
                        meshData.vertices.Add(voxel.pos + new Vector3Int(1, y1, x1));
                        meshData.vertices.Add(voxel.pos + new Vector3Int(1, 0, x1));
                        int vertexCount = meshData.vertices.Count;
                        if (curColorData.color.a == 255)
                        {
                            meshData.triangles.Add(vertexCount - 4);
                            meshData.triangles.Add(vertexCount - 3);
                            meshData.triangles.Add(vertexCount - 2);
                            meshData.triangles.Add(vertexCount - 4);
                            meshData.triangles.Add(vertexCount - 2);
                            meshData.triangles.Add(vertexCount - 1);
                        }
                        else
                        {
                            meshData.transparentTriangles.Add(vertexCount - 4);
                            meshData.transparentTriangles.Add(vertexCount - 3);
                            meshData.transparentTriangles.Add(vertexCount - 2);
                            meshData.transparentTriangles.Add(vertexCount - 4);
                            meshData.transparentTriangles.Add(vertexCount - 2);
                            meshData.transparentTriangles.Add(vertexCount - 1);
                        }

                        meshData.normals.Add(compOffset);
                        meshData.normals.Add(compOffset);
                        meshData.normals.Add(compOffset);
                        meshData.normals.Add(compOffset);
                        for (int q = 0; q < 4; q++)
                        {
                            meshData.vertexColors.Add(curColorData.color);
                            meshData.uvs.Add(new Vector2(curColorData.smoothness / 100f, curColorData.glow / 100f));
                        }
                        calculateBoneWeights(meshData, voxel);

                        int upOffset = 0; //OutlineThickness * 1
                        int downOffset = 0; //OutlineThickness * -1
                        int backOffset = 0; //OutlineThickness * -1
                        int forwardOffset = 0; //OutlineThickness * 1
                        // The same four edge checks as the left face decide which outline edges
                        // are pushed outward.
                        for (int p = 0; p < x1; p++)
                        {
                            if (isFaceExposed(voxelCube, new Vector3Int(i, k + y1 - 1, j + p), new Vector3Int(0, 1, 0)))//Face UP
                            {
                                upOffset = 1;
                                break;
                            }
                        }
                        for (int p = 0; p < x1; p++)
                        {
                            if (isFaceExposed(voxelCube, new Vector3Int(i, k, j + p), new Vector3Int(0, -1, 0)))//Face DOWN
                            {
                                downOffset = 1;
                                break;
                            }
                        }
                        for (int p = 0; p < y1; p++)
                        {
                            if (isFaceExposed(voxelCube, new Vector3Int(i, k + p, j), new Vector3Int(0, 0, -1)))//Face BACK
                            {
                                backOffset = 1;
                                break;
                            }
                        }
                        for (int p = 0; p < y1; p++)
                        {
                            if (isFaceExposed(voxelCube, new Vector3Int(i, k + p, j + x1 - 1), new Vector3Int(0, 0, 1)))//Face FORWARD
                            {
                                forwardOffset = 1;
                                break;
                            }
                        }
                        
                        // Outline corners sit one unit past the quad along +x, and each is pushed
                        // outward on any edge found open above.
                        meshData.outlineVertices.Add(voxel.pos + new Vector3Int(1, 0, 0) + new Vector3(1, -1 * downOffset, -1 * backOffset));
                        meshData.outlineVertices.Add(voxel.pos + new Vector3Int(1, y1, 0) + new Vector3(1, 1 * upOffset, -1 * backOffset));
                        meshData.outlineVertices.Add(voxel.pos + new Vector3Int(1, y1, x1) + new Vector3(1, 1 * upOffset, 1 * forwardOffset));
                        meshData.outlineVertices.Add(voxel.pos + new Vector3Int(1, 0, x1) + new Vector3(1, -1 * downOffset, 1 * forwardOffset));

                        if (voxel.IsDefaultVoxel())
                        {
                            meshData.skinVertexIndices.Add(vertexCount - 4);
                            meshData.skinVertexIndices.Add(vertexCount - 3);
                            meshData.skinVertexIndices.Add(vertexCount - 2);
                            meshData.skinVertexIndices.Add(vertexCount - 1);
                        }
                    }
                }
            }
        }
    }
}

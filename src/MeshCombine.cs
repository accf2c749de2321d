/*
 * On Start, merges every SkinnedMeshRenderer under the child named Meshes into one new skinned
 * mesh and deactivates the originals. Triangles are appended with indices shifted by the vertex
 * count so far, while vertices, UVs and bone weights are appended in the same mesh order. Bones,
 * root bone, bind poses, scale and material all come from the first mesh, so every part is skinned
 * against that one bone array.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshCombine : MonoBehaviour
{
	void Start ()
	{
		Transform meshParent = transform.Find("Meshes");
		SkinnedMeshRenderer[] meshes = meshParent.GetComponentsInChildren<SkinnedMeshRenderer>();
		
		GameObject combinedMesh = new GameObject("CombinedMesh");
		SkinnedMeshRenderer combinedMeshRend = combinedMesh.AddComponent<SkinnedMeshRenderer>();
		
		List<Vector3> combinedVertices = new List<Vector3>();
		List<int> combinedTriangles = new List<int>();
		List<Vector2> combinedUVs = new List<Vector2>();
		List<BoneWeight> combinedBoneWeights = new List<BoneWeight>();
		
		// Go through and combine meshes
		for (int i = 0; i < meshes.Length; i++)
		{
			// Add triangles
			int[] meshTriangles = meshes[i].sharedMesh.triangles;
			for (int tri = 0; tri < meshTriangles.Length; tri++)
			{
				// The shift uses the count taken before this mesh's vertices are added, which is
				// why this loop runs before AddRange; with 100 vertices already stored, local
				// index 0 becomes 100.
				combinedTriangles.Add(meshTriangles[tri] + combinedVertices.Count);
			}
			
			// Add other stuff
			combinedVertices.AddRange(meshes[i].sharedMesh.vertices);
			combinedUVs.AddRange(meshes[i].sharedMesh.uv);
			combinedBoneWeights.AddRange(meshes[i].sharedMesh.boneWeights);
			
			// Hiding the source objects leaves only the combined mesh rendering.
			meshes[i].gameObject.SetActive(false);
		}
		
		combinedMesh.transform.parent = meshParent;
		// Indexing meshes[0] here and below throws when no renderer was found.
		combinedMesh.transform.localScale = meshes[0].transform.localScale;

		// Setup mesh stuff
		combinedMeshRend.sharedMesh = new Mesh();

		combinedMeshRend.rootBone = meshes[0].rootBone;
		combinedMeshRend.bones = meshes[0].bones;
		// The combined bone weights index into this single bones array, so each part's weights
		// refer to the first mesh's bones and bind poses.
		combinedMeshRend.sharedMesh.bindposes = meshes[0].sharedMesh.bindposes;

		// Vertices are assigned before triangles because Unity checks triangle indices against the
		// current vertex count when triangles are set.
		combinedMeshRend.sharedMesh.vertices = combinedVertices.ToArray();
		combinedMeshRend.sharedMesh.triangles = combinedTriangles.ToArray();
		combinedMeshRend.sharedMesh.uv = combinedUVs.ToArray();
		combinedMeshRend.sharedMesh.boneWeights = combinedBoneWeights.ToArray();
		
		combinedMeshRend.sharedMaterial = meshes[0].sharedMaterial;

		// The new mesh has no bounds or normals of its own, so both are computed from the merged
		// data.
		combinedMeshRend.sharedMesh.RecalculateBounds();
		combinedMeshRend.sharedMesh.RecalculateNormals();
	}
}

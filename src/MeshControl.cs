/*
 * Gives a mesh object two outline shells, inner and outer. Each shell is a child holding its own
 * copy of the mesh on the "Outline" layer, with every vertex pushed out along a direction built
 * from the faces that meet there. Initialize runs once from Start, and SetOutlineColor recolors
 * only the outer shell. SetUV remaps the object's own UVs, and FlashMesh keeps at most one
 * BoneFlash entry per bone number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class MeshControl : MonoBehaviour {
	/// <summary>
	/// Below this size, an offset from a triangle's centroid along an axis counts as zero, and that
	/// axis is taken to be the face's flat axis.
	/// </summary>
	const float minimumDiff = 0.000003f;
	const float flashTime = 0.5f;

	bool initialized = false;
	float innerOutlineThickness = 0.01f;
	float outerOutlineThickness = 0.03f;
	Color32 outerOutlineColor = new Color32(255, 255, 255, 255);
	GameObject innerOutline;
	GameObject outerOutline;
	Mesh mesh;
	List<BoneFlash> boneFlashes = new List<BoneFlash>();

	void Start() {
		Initialize();
	}

	void FixedUpdate() {
		if(initialized && BattleControl.instance != null && !BattleControl.instance.paused) {
		}
	}

	public void Initialize() {
		if(!initialized) {
			// Divides by the root's x scale to turn the wanted size into local units, so the
			// outline keeps the same world thickness. For example, 0.03 at root scale 2 becomes
			// 0.015.
			innerOutlineThickness /= transform.root.lossyScale.x;
			outerOutlineThickness /= transform.root.lossyScale.x;
			gameObject.name = gameObject.name.Replace("(Clone)", "");

			generateOutlines();

			initialized = true;
		}
		else Debug.LogWarning(GetType() + " has already been initialized.");
	}

	public void SetUV(Material mat, Vector4 uvOffset) {
		// MeshFilter.mesh gives this renderer its own mesh instance, and the remap is applied to
		// the current UVs, so repeated calls compound. Each UV is scaled by (z, w) and then
		// shifted by (x, y): (0.5, 1) with (0.25, 0, 0.5, 0.5) becomes (0.5, 0.5).
		Mesh ownMesh = GetComponent<MeshFilter>().mesh;
		MeshRenderer ownRenderer = GetComponent<MeshRenderer>();
		Vector2[] uvs = ownMesh.uv;
		ownRenderer.sharedMaterial = mat;
		for(int i = 0; i < uvs.Length; i++) {
			uvs[i].x *= uvOffset.z;
			uvs[i].y *= uvOffset.w;
			uvs[i].x += uvOffset.x;
			uvs[i].y += uvOffset.y;
		}
		ownMesh.uv = uvs;
	}

	public void FlashMesh(int boneNum) {
		BoneFlash boneFlash = new BoneFlash(boneNum);
		// Because equality compares only boneNum, this removes any existing entry for the same
		// bone, so re-adding restarts it with timer 0.
		boneFlashes.Remove(boneFlash);
		boneFlashes.Add(boneFlash);
	}

	public void SetOutlineColor(Color32 newColor) {
		setVertexColors(outerOutline, newColor);
	}

	void generateOutlines() {
		generateOutline(true);
		generateOutline(false);

		// Runs after both shells exist, because it edits both meshes together.
		extrudeOutlineVertices();
	}

	void generateOutline(bool isInnerOutline) {
		GameObject outline = new GameObject("Outline", typeof(MeshFilter), typeof(MeshRenderer));
		outline.layer = LayerMask.NameToLayer("Outline");
		MeshFilter ownFilter = GetComponent<MeshFilter>();
		MeshFilter outlineFilter = outline.GetComponent<MeshFilter>();
		MeshRenderer outlineRenderer = outline.GetComponent<MeshRenderer>();
		outlineRenderer.receiveShadows = false;
		outlineRenderer.shadowCastingMode = ShadowCastingMode.Off;
		outlineRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
		outlineRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

		// The local transform is reset so the copy lies exactly over the source mesh before its
		// vertices are pushed out.
		outline.transform.parent = transform;
		outline.transform.localPosition = Vector3.zero;
		outline.transform.localRotation = Quaternion.identity;
		outline.transform.localScale = Vector3.one;
		// Each shell gets its own mesh copy, so its vertices can be moved without changing the
		// source. The vertex indices still match the source one to one.
		outlineFilter.sharedMesh = Instantiate(ownFilter.sharedMesh);

		if(isInnerOutline) {
			outline.name = "InnerOutline";
			innerOutline = outline;
			outlineRenderer.sharedMaterial = (Material)Resources.Load("Materials/InnerOutline_Mat");
		}
		else {
			outline.name = "OuterOutline";
			outerOutline = outline;
			outlineRenderer.sharedMaterial = (Material)Resources.Load("Materials/OuterOutline_Mat");
			setVertexColors(outerOutline, outerOutlineColor);
		}
	}

	void extrudeOutlineVertices() {
		Mesh ownMesh = GetComponent<MeshFilter>().sharedMesh;
		Mesh outlineMesh = outerOutline.GetComponent<MeshFilter>().sharedMesh;
		Mesh innerOutlineMesh = innerOutline.GetComponent<MeshFilter>().sharedMesh;
		Vector3[] vertices = ownMesh.vertices;
		Vector3[] outlineVertices = outlineMesh.vertices;
		Vector3[] innerOutlineVertices = innerOutlineMesh.vertices;
		Vector3[] normals = ownMesh.normals;
		int[] triangles = ownMesh.triangles;
		Vector3 midpoint;
		Vector3 relativePos;
		Vector3 pushDirection = Vector3.zero;
		Vector3[,] sameVertexNormals = new Vector3[vertices.Length, 4];
		
		for(int i = 0; i < triangles.Length; i += 3) {
			midpoint = (
					vertices[triangles[i]] +
					vertices[triangles[i + 1]] +
					vertices[triangles[i + 2]]
					) / 3.0f;

			// Picks the axis on which the vertex sits level with its triangle's centroid. That
			// component comes from the vertex normal, and each of the other two is ±1 depending on
			// which side of the centroid the vertex lies.
			for(int j = i; j < i + 3; j++) {
				relativePos = vertices[triangles[j]] - midpoint;
				if(Mathf.Abs(relativePos.x) < minimumDiff)
					pushDirection = new Vector3(normals[triangles[j]].x, relativePos.y > 0 ? 1 : -1, relativePos.z > 0 ? 1 : -1);
				else if(Mathf.Abs(relativePos.y) < minimumDiff)
					pushDirection = new Vector3(relativePos.x > 0 ? 1 : -1, normals[triangles[j]].y, relativePos.z > 0 ? 1 : -1);
				else if(Mathf.Abs(relativePos.z) < minimumDiff)
					pushDirection = new Vector3(relativePos.x > 0 ? 1 : -1, relativePos.y > 0 ? 1 : -1, normals[triangles[j]].z);
				else {
					pushDirection = Vector3.zero;
					print("Not supposed to happen: " + relativePos.x + ", " + relativePos.y + ", " + relativePos.z);
				}

				// Each vertex row keeps up to four distinct directions, one per differing face
				// that meets there, so the same direction from several triangles is counted once.
				if(!existsIn2DArrayRow(sameVertexNormals, triangles[j], pushDirection))
					addTo2DArrayRow(sameVertexNormals, triangles[j], pushDirection);
			}
		}

		for(int i = 0; i < vertices.Length; i++) {
			pushDirection = Vector3.zero;
			for(int j = 0; j < 4; j++)
				pushDirection += sameVertexNormals[i, j];

			// Summed directions are clamped per axis. A sum of (2, -1, 0.5) with outer thickness
			// 0.03 gives (0.03, -0.03, 0.03), and the inner clamp of 0.01 then gives (0.01, -0.01,
			// 0.01).
			pushDirection.x = Mathf.Clamp(pushDirection.x, -outerOutlineThickness, outerOutlineThickness);
			pushDirection.y = Mathf.Clamp(pushDirection.y, -outerOutlineThickness, outerOutlineThickness);
			pushDirection.z = Mathf.Clamp(pushDirection.z, -outerOutlineThickness, outerOutlineThickness);
			outlineVertices[i] += pushDirection;

			pushDirection.x = Mathf.Clamp(pushDirection.x, -innerOutlineThickness, innerOutlineThickness);
			pushDirection.y = Mathf.Clamp(pushDirection.y, -innerOutlineThickness, innerOutlineThickness);
			pushDirection.z = Mathf.Clamp(pushDirection.z, -innerOutlineThickness, innerOutlineThickness);
			innerOutlineVertices[i] += pushDirection;
		}

		outlineMesh.vertices = outlineVertices;
		innerOutlineMesh.vertices = innerOutlineVertices;
	}

	void setVertexColors(GameObject outline, Color32 outlineColor) {
		Mesh mesh = outline.GetComponent<MeshFilter>().sharedMesh;
		Color32[] vertexColors = new Color32[mesh.vertexCount];

		for(int i = 0; i < vertexColors.Length; i++)
			vertexColors[i] = outlineColor;

		mesh.colors32 = vertexColors;
	}

	/// <summary>
	/// A zero vector marks an empty slot, and slots fill from the left, so the first empty slot
	/// ends the search.
	/// </summary>
	bool existsIn2DArrayRow(Vector3[,] array2d, int row, Vector3 key) {
		Vector3 value;

		for(int i = 0; i < array2d.GetLength(1); i++) {
			value = array2d[row, i];
			if(value == Vector3.zero)
				return false;
			if(value == key)
				return true;
		}
		return false;
	}

	/// <summary>
	/// If all four slots are full, the key is dropped. A zero key written into a slot leaves that
	/// slot still counted as empty.
	/// </summary>
	void addTo2DArrayRow(Vector3[,] array2d, int row, Vector3 key) {
		for(int i = 0; i < array2d.GetLength(1); i++) {
			if(array2d[row, i] == Vector3.zero) {
				array2d[row, i] = key;
				return;
			}
		}
	}

	sealed class BoneFlash {
		public int boneNum;
		public float timer;

		public BoneFlash(int boneNum) {
			this.boneNum = boneNum;
			timer = 0.0f;
		}

		/// <summary>
		/// Equality uses only the bone number, which lets List.Remove in FlashMesh find an entry
		/// made for the same bone.
		/// </summary>
		public override bool Equals(object obj) {
			if(obj == null || !(obj is BoneFlash))
				return false;
			return boneNum == ((BoneFlash)obj).boneNum;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
}

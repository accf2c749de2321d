/*
 * Builds an outline copy of this object's skinned mesh when Space is pressed. It adds a child
 * whose SkinnedMeshRenderer uses a cloned mesh with the same root bone and bones, so it follows
 * the same skeleton. Four steps then edit that clone in place through the outline field, in a
 * fixed sequence: vertices are pushed outward, triangle winding is reversed, every vertex gets the
 * outline color, and one group of vertices is pulled back in.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenerateRagdollOutline : MonoBehaviour
{
    public Color32 color = new Color32(0, 0, 0, 255);
    public float thickness = 0.02f;
    /// <summary>
    /// Tolerance below which a component of a vertex's offset from its triangle's centre counts as
    /// zero; extrudeVertices uses it to tell which axis a triangle lies flat along.
    /// </summary>
    public const float minimumDiff = 0.0000003f;

    public bool outlineB = false;

    /// <summary>
    /// Each Space press creates another child and overwrites this reference; every edit step reads
    /// the newest one.
    /// </summary>
    GameObject outline;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            generateMesh();
        }
    }

    void generateMesh()
    {
        outline = new GameObject("Outline", typeof(SkinnedMeshRenderer));

        outline.layer = LayerMask.NameToLayer("Outline");

        if (outlineB)
        {
            outline.layer = LayerMask.NameToLayer("OutlineB");
        }

        SkinnedMeshRenderer outlineSkinnedMeshRenderer = outline.GetComponent<SkinnedMeshRenderer>();
        // The outline takes no part in shadows or probe lighting, and updateWhenOffscreen keeps it
        // skinned even when its bounds are off screen.
        outlineSkinnedMeshRenderer.material = Resources.Load("Materials/OutlineMat", typeof(Material)) as Material;
        outlineSkinnedMeshRenderer.receiveShadows = false;
        outlineSkinnedMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        outlineSkinnedMeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        outlineSkinnedMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        outlineSkinnedMeshRenderer.updateWhenOffscreen = true;

        outline.transform.parent = transform;
        outline.transform.localPosition = Vector3.zero;
        outline.transform.localRotation = Quaternion.identity;
        outline.transform.localScale = Vector3.one;

        // Instantiate clones the source mesh so the edits below change only the outline's copy;
        // sharing the source's bones makes both meshes deform together.
        outlineSkinnedMeshRenderer.sharedMesh = (Mesh)Instantiate(GetComponent<SkinnedMeshRenderer>().sharedMesh);
        outlineSkinnedMeshRenderer.rootBone = GetComponent<SkinnedMeshRenderer>().rootBone;
        outlineSkinnedMeshRenderer.bones = GetComponent<SkinnedMeshRenderer>().bones;

        if (gameObject.name == "Base_Head" && !outlineB)
        {
            for (int i = 0; i < outlineSkinnedMeshRenderer.bones.Length; i++)
            {
                print(outlineSkinnedMeshRenderer.bones[i].name);
            }
        }

        // Order matters: winding is reversed and colors are set after extrusion, and joint
        // vertices are pulled in only after the outward push has been applied.
        extrudeVertices();
        flipNormals();
        setVertexColors();
        offsetJointVertices();
    }

    void offsetJointVertices()
    {
        SkinnedMeshRenderer outlineSkinnedMeshRenderer = outline.GetComponent<SkinnedMeshRenderer>();

        Transform[] bones = outlineSkinnedMeshRenderer.bones;

        Mesh mesh = outlineSkinnedMeshRenderer.sharedMesh;

        Vector3[] vertices = mesh.vertices;

        Vector3[] normals = mesh.normals;

        Vector3[] meshVertices = mesh.vertices;

        BoneWeight[] boneWeights = mesh.boneWeights;

        List<int> lowestVertices = new List<int>();
        int lowestBone = 9999;
        Vector3 avgNormal = Vector3.zero;

        // Runs only when the mesh name lacks the root bone's name; the clone carries the source
        // name plus a clone suffix.
        if (mesh.name.IndexOf(outlineSkinnedMeshRenderer.rootBone.name) == -1)
        {
            // Selects the vertices whose first bone index is the lowest in the mesh: a smaller
            // index clears the list, and an equal one joins it.
            for (int j = 0; j < boneWeights.Length; j++)
            {
                if (boneWeights[j].boneIndex0 < lowestBone)
                {
                    lowestBone = boneWeights[j].boneIndex0;
                    lowestVertices.Clear();
                    lowestVertices.Add(j);
                }
                else if (boneWeights[j].boneIndex0 == lowestBone)
                {
                    lowestVertices.Add(j);
                }
            }

            for (int j = 0; j < lowestVertices.Count; j++)
            {
                avgNormal += normals[lowestVertices[j]];
            }

            // With no vertices selected the sum stays zero and Normalize leaves it zero, so
            // nothing moves.
            avgNormal.Normalize();

            for (int j = 0; j < lowestVertices.Count; j++)
            {
                // The normals are the copied source normals, since nothing here recalculates them.
                // Example: thickness 0.02 moves each selected vertex 0.04 against their averaged
                // normal.
                meshVertices[lowestVertices[j]] -= avgNormal * thickness * 2f;
            }

            mesh.vertices = meshVertices;
        }
    }

    void setVertexColors()
    {
        Mesh mesh = outline.GetComponent<SkinnedMeshRenderer>().sharedMesh;

        Color32[] colors = new Color32[mesh.vertexCount];

        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = color;
        }

        mesh.colors32 = colors;
    }

    /// <summary>
    /// Scans a row only up to the first zero slot, matching how addTo2DArrayRow fills slots in
    /// order; a zero key therefore always returns false.
    /// </summary>
    bool existsIn2DArrayRow(Vector3[,] array2d, int row, Vector3 key)
    {
        for (int i = 0; i < array2d.GetLength(1); i++)
        {
            Vector3 val = array2d[row, i];
            if (val == Vector3.zero)
                return false;
            if (val == key)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Writes into the first zero slot; when all four are filled the key is not stored.
    /// </summary>
    void addTo2DArrayRow(Vector3[,] array2d, int row, Vector3 key)
    {
        for (int i = 0; i < array2d.GetLength(1); i++)
        {
            if (array2d[row, i] == Vector3.zero)
            {
                array2d[row, i] = key;
                break;
            }
        }
    }

    void extrudeVertices()
    {
        Mesh mesh = outline.GetComponent<SkinnedMeshRenderer>().sharedMesh;

        Vector3[] meshVertices = mesh.vertices;
        Vector3[] vertices = mesh.vertices;

        Vector3[] normals = mesh.normals;

        int[] triangles = mesh.triangles;

        Vector3 triangleCenter;
        Vector3 vertexCenterDiff;
        Vector3 normalOffset;

        // Per vertex, up to four distinct offsets gathered from every triangle that uses it; a
        // zero entry marks an empty slot.
        Vector3[,] normalOffsetList = new Vector3[meshVertices.Length, 4];

        Vector3 totalOffset = Vector3.zero;

        for (int i = 0; i < triangles.Length; i += 3)
        {
            triangleCenter = (meshVertices[triangles[i]] + meshVertices[triangles[i + 1]] + meshVertices[triangles[i + 2]]) / 3;
            for (int j = i; j < i + 3; j++)
            {
                // A component near zero means all three corners share that coordinate, as on an
                // axis-aligned face, and that axis picks the branch below.
                vertexCenterDiff = meshVertices[triangles[j]] - triangleCenter;

                if (Mathf.Abs(vertexCenterDiff.x) < minimumDiff)
                {
                    // On a face flat in x, x follows the vertex normal while y and z move by
                    // thickness away from the triangle centre; a component of exactly zero takes
                    // the negative sign. Example: thickness 0.02, normal (1,0,0), offset (0, 0.1,
                    // -0.1) gives (0.02, 0.02, -0.02).
                    normalOffset = new Vector3(
                        thickness * normals[triangles[j]].x,
                        thickness * (vertexCenterDiff.y > 0 ? 1 : -1),
                        thickness * (vertexCenterDiff.z > 0 ? 1 : -1)
                        );
                }
                else if (Mathf.Abs(vertexCenterDiff.y) < minimumDiff)
                {
                    normalOffset = new Vector3(
                        thickness * (vertexCenterDiff.x > 0 ? 1 : -1),
                        thickness * normals[triangles[j]].y,
                        thickness * (vertexCenterDiff.z > 0 ? 1 : -1)
                        );
                }
                else if (Mathf.Abs(vertexCenterDiff.z) < minimumDiff)
                {
                    normalOffset = new Vector3(
                        thickness * (vertexCenterDiff.x > 0 ? 1 : -1),
                        thickness * (vertexCenterDiff.y > 0 ? 1 : -1),
                        thickness * normals[triangles[j]].z
                        );
                }
                else
                {
                    normalOffset = Vector3.zero;
                    print(vertexCenterDiff.x + ", " + vertexCenterDiff.y + ", " + vertexCenterDiff.z);
                }

                // An offset repeated by another triangle is stored once; a fifth distinct offset
                // is dropped.
                if (!existsIn2DArrayRow(normalOffsetList, triangles[j], normalOffset))
                {
                    addTo2DArrayRow(normalOffsetList, triangles[j], normalOffset);
                }
            }
        }

        for (int i = 0; i < vertices.Length; i++)
        {
            totalOffset = Vector3.zero;

            for (int j = 0; j < 4; j++)
            {
                totalOffset += normalOffsetList[i, j];
            }

            // Clamping per axis limits a corner shared by several faces to thickness on each axis.
            // Example: (0.02, 0.02, -0.02) plus (0.02, -0.02, -0.02) sums to (0.04, 0, -0.04) and
            // clamps to (0.02, 0, -0.02).
            totalOffset.x = Mathf.Clamp(totalOffset.x, -thickness, thickness);
            totalOffset.y = Mathf.Clamp(totalOffset.y, -thickness, thickness);
            totalOffset.z = Mathf.Clamp(totalOffset.z, -thickness, thickness);

            vertices[i] += totalOffset;
        }

        mesh.vertices = vertices;
    }

    void flipNormals()
    {
        Mesh mesh = outline.GetComponent<SkinnedMeshRenderer>().sharedMesh;

        int[] triangles = mesh.triangles;

        // The index count is a multiple of three, so reversing the whole array keeps each
        // triangle's indices together but lists them in the opposite order, flipping the side each
        // face points to; the normals array is left untouched.
        System.Array.Reverse(triangles);

        mesh.triangles = triangles;
    }
}

/*
 * On each Space press, builds a child object that copies this object's mesh and pushes every
 * vertex outward by up to thickness on each axis. It reverses the triangle winding, tints every
 * vertex with color, and renders the copy with an outline material on the Outline or OutlineB
 * layer. The three mesh steps all read the child's MeshFilter, so they run only after generateMesh
 * has copied the mesh into it. Each press adds a new child, and the field then refers only to the
 * newest one.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class GenerateOutline : MonoBehaviour {
    public Color32 color = new Color32(0,0,0,255);
    public float thickness = .02f;

    public bool outlineB = false;

    /// <summary>
    /// A centroid offset component smaller than this counts as zero, meaning the vertex shares that
    /// coordinate with its triangle's center.
    /// </summary>
    public const float minimumDiff = .0000005f;

    private GameObject outline;

    void Start() {
    }

    void Update() {
        if(Input.GetKeyDown(KeyCode.Space)) {
            generateMesh();
        }
    }

    private void generateMesh() {
        outline = new GameObject("Outline", typeof(MeshFilter), typeof(MeshRenderer));
        outline.layer = LayerMask.NameToLayer("Outline");

        if(outlineB) {
            outline.layer = LayerMask.NameToLayer("OutlineB");
        }

        MeshRenderer r = outline.GetComponent<MeshRenderer>() as MeshRenderer;
        r.material = Resources.Load("Materials/OutlineMat", typeof(Material)) as Material;
        r.receiveShadows = false;
        r.shadowCastingMode = ShadowCastingMode.Off;
        r.lightProbeUsage = LightProbeUsage.Off;
        r.reflectionProbeUsage = ReflectionProbeUsage.Off;
        
        outline.transform.parent = transform;
        outline.transform.localPosition = Vector3.zero;
        outline.transform.localRotation = Quaternion.identity;
        outline.transform.localScale = Vector3.one;

        //mesh
        outline.GetComponent<MeshFilter>().mesh = Instantiate(GetComponent<MeshFilter>().mesh);

        extrudeVertices();
        flipNormals();
        setVertexColors();
    }

    private void setVertexColors() {
        Mesh mesh = outline.GetComponent<MeshFilter>().mesh;
        Color32[] vertexColors = new Color32[mesh.vertexCount];
        for(int i = 0; i < vertexColors.Length; i++) {
            vertexColors[i] = color;
        }
        mesh.colors32 = vertexColors;
    }

    /// <summary>
    /// Rows are filled from the front, and Vector3.zero marks the first empty slot, so the scan
    /// stops there.
    /// </summary>
    private bool existsIn2DArrayRow(Vector3[,] array2d, int row, Vector3 key) {
        Vector3 v;
        for(int i = 0; i < array2d.GetLength(1); i++) {
            v = array2d[row, i];
            if(v == Vector3.zero) {
                return false;
            }else if(v == key) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A full row of four silently drops the new offset, and adding a zero offset leaves the row
    /// unchanged.
    /// </summary>
    private void addTo2DArrayRow(Vector3[,] array2d, int row, Vector3 key) {
        for(int i = 0; i < array2d.GetLength(1); i++) {
            if(array2d[row,i]==Vector3.zero) {
                array2d[row,i] = key;
                return;
            }
        }
    }

    private void extrudeVertices() {
        MeshFilter mf = outline.GetComponent<MeshFilter>();

        Vector3[] verts = mf.mesh.vertices;
        Vector3[] extrudedVerts = mf.mesh.vertices;
        Vector3[] normals = mf.mesh.normals;
        int[] tris = mf.mesh.triangles;

        Vector3 center, diff;
        // Each vertex gets one row holding up to four distinct offsets, gathered from the
        // triangles that use it.
        Vector3[,] extrusions = new Vector3[verts.Length,4];
        Vector3 ex = Vector3.zero;
        for(int i = 0; i < tris.Length; i+=3) { //triangles
            center = (verts[tris[i]]+verts[tris[i+1]]+verts[tris[i+2]])/3f;

            for(int j = i; j < i+3; j ++) { //points
                diff = verts[tris[j]] - center;

                // Worked example: thickness .02, diff (0, .3, -.1) and normal (1, 0, 0) give ex
                // (.02, .02, -.02). The flat axis follows the normal, and the other two axes push
                // away from the center.
                if(Mathf.Abs(diff.x) < minimumDiff) {
                    ex = new Vector3(thickness*(normals[tris[j]].x), thickness*((diff.y>0)?1:-1), thickness*((diff.z>0)?1:-1));
                }else if(Mathf.Abs(diff.y) < minimumDiff) {
                    ex = new Vector3(thickness*((diff.x>0)?1:-1), thickness*(normals[tris[j]].y), thickness*((diff.z>0)?1:-1));
                }else if(Mathf.Abs(diff.z) < minimumDiff) {
                    ex = new Vector3(thickness*((diff.x>0)?1:-1), thickness*((diff.y>0)?1:-1), thickness*(normals[tris[j]].z));
                }else{
                    // On a face aligned with no axis, the vertex gets no offset here, and its
                    // offset is printed.
                    ex = Vector3.zero;
                    print(diff.x + ", " + diff.y + ", " + diff.z);
                }

                // Skipping duplicates keeps a vertex that is shared by coplanar triangles from
                // being pushed twice in the same direction.
                if(!existsIn2DArrayRow(extrusions, tris[j], ex)) {
                    addTo2DArrayRow(extrusions, tris[j], ex);
                }
            }
        }

        //extrusion overlaps by vertex
        Vector3 sum;
        for(int i = 0; i < extrudedVerts.Length; i++) {
            sum = Vector3.zero;
            for(int j = 0; j < 4; j++) {
                sum += extrusions[i,j];
            }
            // Clamping keeps each axis within thickness. Stored x offsets .02 and .02 sum to .04
            // and clamp to .02, while .02 and -.02 cancel to 0.
            sum.x = Mathf.Clamp(sum.x, -thickness, thickness);
            sum.y = Mathf.Clamp(sum.y, -thickness, thickness);
            sum.z = Mathf.Clamp(sum.z, -thickness, thickness);
            extrudedVerts[i] += sum;
        }

        mf.mesh.vertices = extrudedVerts;
    }

    private void flipNormals() {
        MeshFilter mf = outline.GetComponent<MeshFilter>();
        int[] tris = mf.mesh.triangles;
        // Reversing the whole index array also reverses the order inside each triple. For example,
        // [a,b,c,d,e,f] becomes (f,e,d),(c,b,a), which flips every triangle's winding.
        System.Array.Reverse(tris);
        mf.mesh.triangles = tris;
    }
}

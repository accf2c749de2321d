/*
 * Turns a stage's background hierarchy into a few merged meshes. Initialize runs once: it bakes
 * each MeshFilter under the "Props" child, and under "CustomProps" when present, into one
 * world-space mesh on that child and copies their box colliders onto it. It also shrinks the
 * "Water" child by the stage size multiplier when that child's material has _HorizonEdge switched
 * on. The ground, water and prop-group builders follow one pattern: gather vertices in world
 * space, offset triangle indices by the vertices already gathered, destroy the source children,
 * then attach a new MeshFilter and MeshRenderer. addFlora, run from setupGroundMeshes, builds a
 * grass mesh that Update sways each frame while the battle is unpaused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
public class BackgroundControl : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// Guards Initialize against running twice and gates the grass animation in Update; it is set
    /// only after every Initialize step has finished.
    /// </summary>
    bool initialized;

    /// <summary>
    /// Null until Initialize runs, and setupWaterMeshes assigns it to the merged water renderer, so
    /// Initialize must come first.
    /// </summary>
    Material waterMat;

    /// <summary>
    /// Rest positions of the grass quads, four per blade in the order bottom-left, top-left,
    /// top-right, bottom-right; offsetGrass reads them but never writes them.
    /// </summary>
    List<Vector3> grassVertices;

    /// <summary>
    /// Working copy of grassVertices with the same length and order; offsetGrass overwrites only
    /// the top corners here and uploads the whole list.
    /// </summary>
    List<Vector3> offsetGrassVertices;

    /// <summary>
    /// grassMesh is created by addFlora, and its being non-null is what lets Update start
    /// animating; setupBridge reads and rewrites bridgeMesh in place.
    /// </summary>
    Mesh grassMesh, bridgeMesh;
    #endregion

    #region Standard Methods
    /// <summary>
    /// Animates grass only when Initialize has finished, a BattleControl instance exists and is
    /// unpaused, and addFlora has built the mesh; while paused the blades keep their last offset.
    /// </summary>
    private void Update()
    {
        if (initialized && BattleControl.instance != null && !BattleControl.instance.paused && grassMesh != null)
            offsetGrass();
    }
    #endregion

    #region Initialize
    /// <summary>
    /// Steps run in order: the "Props" child is required, because transform.Find returns null when
    /// no child has that name and .gameObject then throws, while "CustomProps" and "Water" are
    /// optional. If any step throws, initialized stays false and a later call repeats the work.
    /// </summary>
    public void Initialize()
    {
        if (!initialized)
        {
            //load water material, so all instances can just change (rather than copy) the material
            waterMat = (Material)Resources.Load("Materials/Water_Mat");

            //Initialization:
            combineProps();
            if (transform.Find("CustomProps") != null)
                combineCustomProps();

            var water = transform.Find("Water");
            // Divides every axis of the water's scale only when the material's _HorizonEdge float
            // is above 0.5; for example a multiplier of 2 turns a scale of (10, 1, 10) into (5,
            // 0.5, 5). The Water object must have a MeshRenderer.
            if (water != null && water.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_HorizonEdge") > 0.5f)
                water.localScale /= StageControl.GetCurSizeMult();
            initialized = true;
        }
        else
            Debug.LogWarning(GetType() + " has already been initialized.");
    }
    #endregion

    #region Foliage
    /// <summary>
    /// Sways each blade from its base. Only vertices 1 and 2 of every quad, the top corners, move,
    /// and both move by the same amount, so the top edge shifts sideways as a unit while the bottom
    /// corners stay put.
    /// </summary>
    void offsetGrass()
    {
        float xOffset;
        // Starting at 1 and stepping by 4 visits each quad's top-left vertex; i + 1 stays in range
        // because addFlora always adds vertices in groups of four.
        for (int i = 1; i < grassVertices.Count; i += 4)
        {
            // The noise sample moves along with time but starts from each blade's own x position,
            // so blades at different x sway out of step. For example, at Time.time 3.0 a vertex at
            // x 2.5 samples 0.5. The result is roughly 0 to 1, so the top only moves toward +x.
            xOffset = Mathf.PerlinNoise(Time.time - grassVertices[i].x, 0);
            // Offsets come from the rest position every frame, so they never build up across
            // frames.
            offsetGrassVertices[i] = grassVertices[i] + Vector3.right * xOffset;
            offsetGrassVertices[i + 1] = grassVertices[i + 1] + Vector3.right * xOffset;
        }
        // The vertex count does not change, so the triangles and UVs set in addFlora stay valid.
        grassMesh.SetVertices(offsetGrassVertices);
    }

    /// <summary>
    /// This function has not been optimized, and is relatively time devastating. Be careful when using it!
    /// </summary>
    /// <param name="groundDisplays"></param>
    void addFlora(GroundDisplay[] groundDisplays)
    {
        // Builds one mesh of upright, randomly placed quads on every ground block whose top face
        // is shown and uses tile 8, then puts it on the "Flora" child with shadows off and a
        // two-sided material. Placement uses UnityEngine.Random, so the layout changes each run
        // unless the random state is seeded.
        Material mat;
        GameObject floraOb = transform.Find("Flora").gameObject;
        MeshFilter meshFilter;
        MeshRenderer meshRenderer;

        Transform tr;
        Vector3 pos, glory;
        int xScale, zScale;
        // Acts as blades per unit of top area. A 10 x 10 block gets RoundToInt(0.2 * 100) = 20
        // blades, a 2 x 2 block gets RoundToInt(0.8) = 1, and a 1 x 1 block rounds to 0 and gets
        // no grass.
        float bladeSize = 0.2f;
        int numOfBlades;
        float xMin, xMax, zMin, zMax;

        List<int> indices = new List<int>();
        List<Vector2> uvs = new List<Vector2>();
        int indexOffset;

        // Half-width of a blade quad before jitter, so a blade is about 2 units wide.
        float scale = 1;
        // Per-blade jitter of up to ±0.1, applied to half-width (x) and height (y); z stays 0, so
        // every quad lies flat in the XY plane.
        Vector3 randomness;
        // Starts a fresh rest list on each call, so earlier blades are dropped.
        grassVertices = new List<Vector3>();

        for (int i = 0; i < groundDisplays.Length; i++)
            if (groundDisplays[i].showFaces[5] && groundDisplays[i].faceTiles[5] == 8) //checks if it shows top face and if the top face is grass.
            {
                tr = groundDisplays[i].transform;
                // Puts blades at position.y + localScale.y. This treats the block's pivot as its
                // bottom face, the same assumption the box colliders in setupGroundMeshes make.
                pos = tr.position + Vector3.up * tr.localScale.y;
                numOfBlades = Mathf.RoundToInt(bladeSize * tr.localScale.x * tr.localScale.z);
                // Widths are rounded to whole units before the margins are applied; a localScale.x
                // of 3.4 gives xScale 3, so xMin = x - 1.5 + 0.751.
                xScale = Mathf.RoundToInt(tr.localScale.x);
                zScale = Mathf.RoundToInt(tr.localScale.z);
                // Blade centres keep 0.751 from each x edge but only 0.01 from each z edge.
                xMin = pos.x - xScale / 2f + 0.751f;
                xMax = pos.x + xScale / 2f - 0.751f;
                zMin = pos.z - zScale / 2f + 0.01f;
                zMax = pos.z + zScale / 2f - 0.01f;

                for (int bladeNum = 0; bladeNum < numOfBlades; bladeNum++)
                {
                    // A random blade base point on the block's top surface.
                    glory = new Vector3(Random.Range(xMin, xMax), pos.y, Random.Range(zMin, zMax));
                    randomness = new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0);
                    // The four corners run bottom-left, top-left, top-right, bottom-right. The
                    // bottom corners sit at height 0 and the top corners at 1 + jitter, which is
                    // the order offsetGrass depends on when it picks indices 1 and 2.
                    grassVertices.Add(glory + new Vector3(-scale - randomness.x, 0, 0));
                    grassVertices.Add(glory + new Vector3(-scale - randomness.x, 1 + randomness.y, 0));
                    grassVertices.Add(glory + new Vector3(scale + randomness.x, 1 + randomness.y, 0));
                    grassVertices.Add(glory + new Vector3(scale + randomness.x, 0, 0));
                    // Counted after adding, so offsets -4 to -1 refer to this blade's corners,
                    // giving the triangles (0, 1, 2) and (0, 2, 3).
                    indexOffset = grassVertices.Count;
                    indices.Add(indexOffset - 4);
                    indices.Add(indexOffset - 3);
                    indices.Add(indexOffset - 2);
                    indices.Add(indexOffset - 4);
                    indices.Add(indexOffset - 2);
                    indices.Add(indexOffset - 1);
                    // These Vector3 values convert to Vector2 automatically; the corners follow
                    // the vertex order, so v = 1 lies along the blade's top edge.
                    uvs.Add(new Vector3(0, 0, 0));
                    uvs.Add(new Vector3(0, 1, 0));
                    uvs.Add(new Vector3(1, 1, 0));
                    uvs.Add(new Vector3(1, 0, 0));


                }
            }

        //grass mesh is offset in the Update function.
        //grassVertices:
        offsetGrassVertices = new List<Vector3>();
        // Copies the rest list so Update can overwrite its own list without losing the rest pose.
        offsetGrassVertices.AddRange(grassVertices);
        meshFilter = floraOb.AddComponent<MeshFilter>();
        meshRenderer = floraOb.AddComponent<MeshRenderer>();
        grassMesh = new Mesh();
        meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
        meshRenderer.receiveShadows = false;
        //"""Initialize""":
        grassMesh.SetVertices(grassVertices);
        grassMesh.SetTriangles(indices, 0);
        grassMesh.SetUVs(0, uvs);
        grassMesh.RecalculateBounds();
        grassMesh.RecalculateNormals();
        grassMesh.RecalculateTangents();
        meshFilter.sharedMesh = grassMesh;

        mat = (Material)Resources.Load("Grass/GrassMat_TwoSided");
        meshRenderer.sharedMaterial = mat;
    }
    #endregion

    #region Floor
    /// <summary>
    /// Merges each shown face of every ground block under "Ground" into one vertex-coloured mesh,
    /// after first growing grass and adding one box collider per block. Every MeshFilter found,
    /// including one on the Ground object itself, must carry a GroundDisplay, and each source mesh
    /// must hold its six faces as consecutive groups of four vertices.
    /// </summary>
    void setupGroundMeshes()
    {
        GameObject groundOb = transform.Find("Ground").gameObject;
        MeshFilter[] meshFilters = groundOb.GetComponentsInChildren<MeshFilter>();

        #region Variables
        Mesh newMesh = new Mesh();

        List<Vector3> vertices = new List<Vector3>();
        List<int> indices = new List<int>();
        List<Color32> colors = new List<Color32>();

        Vector3[] verts;
        Vector3 position, scale;
        int setOfVerts;
        bool[] showFaces;
        int[] faceTiles;
        int tile;
        #endregion Variables

        //Add flora can do its own thing:
        GroundDisplay[] groundDisplays = groundOb.GetComponentsInChildren<GroundDisplay>();
        // Must run while the GroundDisplay children still exist; their objects are destroyed later
        // in this method.
        addFlora(groundDisplays);
        foreach (GroundDisplay groundDisplay in groundDisplays)
        {
            BoxCollider col = groundOb.AddComponent<BoxCollider>();
            // Centres each box half a block up from the block's position, which treats the pivot
            // as the block's base; the size is the block's world scale.
            col.center = groundDisplay.transform.position + Vector3.up * 0.5f * groundDisplay.transform.lossyScale.y;
            col.size = groundDisplay.transform.lossyScale;
        }

        for (int i = 0; i < meshFilters.Length; i++)
        {
            Mesh mesh = meshFilters[i].mesh;
            verts = mesh.vertices;
            var tris = mesh.triangles;

            position = meshFilters[i].transform.position;
            scale = meshFilters[i].transform.localScale;

            GroundDisplay gd = meshFilters[i].GetComponent<GroundDisplay>();
            showFaces = gd.showFaces;
            faceTiles = gd.faceTiles;

            for (int face = 0; face < 6; face++)
                if (showFaces[face])
                {
                    // Applies localScale and world position but not rotation or parent scale, so
                    // the baked face matches the block only when it is unrotated.
                    vertices.Add(Vector3.Scale(verts[face * 4], scale) + position);
                    vertices.Add(Vector3.Scale(verts[face * 4 + 1], scale) + position);
                    vertices.Add(Vector3.Scale(verts[face * 4 + 2], scale) + position);
                    vertices.Add(Vector3.Scale(verts[face * 4 + 3], scale) + position);


                    setOfVerts = vertices.Count;


                    // Splits the quad into triangles (0, 1, 2) and (2, 3, 0) of its four new
                    // vertices.
                    indices.Add(setOfVerts - 4);
                    indices.Add(setOfVerts - 3);
                    indices.Add(setOfVerts - 2);

                    indices.Add(setOfVerts - 2);
                    indices.Add(setOfVerts - 1);
                    indices.Add(setOfVerts - 4);

                    tile = faceTiles[face];
                    Color32 col;
                    // Maps tile indices 8, 55 and 13 to fixed colours and any other index to
                    // black; the colour is added once per face vertex so the colour and vertex
                    // lists keep the same length.
                    if (tile == 8)
                        col = new Color32(141, 196, 53, 255);
                    else if (tile == 55)
                        col = new Color32(118, 163, 44, 255);
                    else if (tile == 13)
                        col = new Color32(180, 131, 85, 255);
                    else
                        col = new Color32(0, 0, 0, 255);
                    colors.Add(col);
                    colors.Add(col);
                    colors.Add(col);
                    colors.Add(col);
                }
        }

        #region Initialize Mesh
        // The mesh keeps its default 16-bit index format, so the merged vertices, four per shown
        // face, must stay within that format's 65535-vertex limit.
        newMesh.vertices = vertices.ToArray();
        newMesh.triangles = indices.ToArray();
        newMesh.SetColors(colors);
        newMesh.RecalculateNormals();
        newMesh.RecalculateBounds();
        newMesh.RecalculateTangents();
        #endregion

        // Destroy takes effect at the end of the frame, so the old block renderers are gone by the
        // next frame, when only the new merged renderer remains.
        foreach (Transform ob in groundOb.transform)
            Destroy(ob.gameObject);
        MeshFilter mf = groundOb.AddComponent<MeshFilter>();
        MeshRenderer mr = groundOb.AddComponent<MeshRenderer>();
        // The vertices were baked in world space, so they show up where the blocks were only while
        // this object itself has an identity world transform.
        groundOb.transform.parent = transform;
        groundOb.transform.localPosition = Vector3.zero;
        groundOb.transform.localRotation = Quaternion.identity;
        groundOb.transform.localScale = Vector3.one;

        mf.mesh = newMesh;
        mr.sharedMaterial = (Material)Resources.Load("Materials/VertexColor_Mat");
    }

    /// <summary>
    /// Also merges ground faces, but it adds no grass and gives each face UVs scaled to the block's
    /// size. It stores the raw tile index in the red channel of the vertex colour and renders with
    /// Terrain_Mat.
    /// </summary>
    void setupGroundMeshesOLD()
    {
        GameObject groundOb = transform.Find("Ground").gameObject;
        MeshFilter[] meshFilters = groundOb.GetComponentsInChildren<MeshFilter>();

        // A 0.01 UV nudge that is applied to every face corner, with per-face signs, further down.
        float shiftOut = 0.01f;
        Vector2 shiftU = Vector2.right * shiftOut;
        Vector2 shiftV = Vector2.up * shiftOut;

        #region Variables
        Mesh newMesh = new Mesh();

        List<Vector3> vertices = new List<Vector3>();
        List<int> indices = new List<int>();
        List<Vector2> uvCoords = new List<Vector2>();
        List<Color> colors = new List<Color>();

        Vector3[] verts;
        Vector2[] uvs;
        Vector3[] normals;
        Vector3 position, scale;
        Vector2[] scales;
        int setOfVerts;
        bool[] showFaces;
        int[] faceTiles;
        int tile;
        #endregion Variables

        GroundDisplay[] groundDisplays = groundOb.GetComponentsInChildren<GroundDisplay>();
        foreach (GroundDisplay groundDisplay in groundDisplays)
        {
            BoxCollider col = groundOb.AddComponent<BoxCollider>();
            col.center = groundDisplay.transform.position + Vector3.up * 0.5f * groundDisplay.transform.lossyScale.y;
            col.size = groundDisplay.transform.lossyScale;
        }

        for (int i = 0; i < meshFilters.Length; i++)
        {
            Mesh mesh = meshFilters[i].mesh;
            verts = mesh.vertices;
            var tris = mesh.triangles;
            uvs = mesh.uv;
            normals = mesh.normals;

            position = meshFilters[i].transform.position;
            scale = meshFilters[i].transform.localScale;

            // Indexed with (int)Norm.X, (int)Norm.Y and (int)Norm.Z, so the array order must match
            // those enum values. X-facing faces use (z, y), Y-facing faces (x, z) and Z-facing
            // faces (x, y); a 4 x 2 x 3 block turns a top-face UV of (1, 1) into (4, 3).
            scales = new Vector2[]
            { new Vector2(scale.z, scale.y),
            new Vector2(scale.x, scale.z),
            new Vector2(scale.x, scale.y)};

            GroundDisplay gd = meshFilters[i].GetComponent<GroundDisplay>();
            showFaces = gd.showFaces;
            faceTiles = gd.faceTiles;

            for (int ii = 0; ii < 6; ii++)
                if (showFaces[ii])
                {
                    vertices.Add(Vector3.Scale(verts[ii * 4], scale) + position);
                    vertices.Add(Vector3.Scale(verts[ii * 4 + 1], scale) + position);
                    vertices.Add(Vector3.Scale(verts[ii * 4 + 2], scale) + position);
                    vertices.Add(Vector3.Scale(verts[ii * 4 + 3], scale) + position);


                    setOfVerts = vertices.Count;


                    indices.Add(setOfVerts - 4);
                    indices.Add(setOfVerts - 3);
                    indices.Add(setOfVerts - 2);

                    indices.Add(setOfVerts - 2);
                    indices.Add(setOfVerts - 1);
                    indices.Add(setOfVerts - 4);

                    // Chooses the face's axis by which component of its first vertex normal has a
                    // magnitude of about 1.
                    if (Mathf.Approximately(Mathf.Abs(normals[ii * 4].x), 1))
                    {
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4], scales[(int)Norm.X]));
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4 + 1], scales[(int)Norm.X]));
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4 + 2], scales[(int)Norm.X]));
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4 + 3], scales[(int)Norm.X]));
                    }
                    else if (Mathf.Approximately(Mathf.Abs(normals[ii * 4].y), 1))
                    {
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4], scales[(int)Norm.Y]));
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4 + 1], scales[(int)Norm.Y]));
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4 + 2], scales[(int)Norm.Y]));
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4 + 3], scales[(int)Norm.Y]));
                    }
                    else if (Mathf.Approximately(Mathf.Abs(normals[ii * 4].z), 1))
                    {
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4], scales[(int)Norm.Z]));
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4 + 1], scales[(int)Norm.Z]));
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4 + 2], scales[(int)Norm.Z]));
                        uvCoords.Add(Vector2.Scale(uvs[ii * 4 + 3], scales[(int)Norm.Z]));
                    }
                    else
                        print("ERROR! Invalid normal!");

                    // Reuses setOfVerts as the UV count, so offsets -4 to -1 refer to the four UVs
                    // just added.
                    setOfVerts = uvCoords.Count;


                    // Each face gets its own sign pattern for moving its four UV corners by 0.01
                    // in u and v, matching that face's corner order in the source mesh.
                    if (ii == 0)
                    {
                        uvCoords[setOfVerts - 4] = uvCoords[setOfVerts - 4] - shiftU - shiftV;
                        uvCoords[setOfVerts - 3] = uvCoords[setOfVerts - 3] - shiftU + shiftV;
                        uvCoords[setOfVerts - 2] = uvCoords[setOfVerts - 2] + shiftU + shiftV;
                        uvCoords[setOfVerts - 1] = uvCoords[setOfVerts - 1] + shiftU - shiftV;
                    }
                    else if (ii == 1)
                    {
                        uvCoords[setOfVerts - 4] = uvCoords[setOfVerts - 4] + shiftU - shiftV;
                        uvCoords[setOfVerts - 3] = uvCoords[setOfVerts - 3] - shiftU - shiftV;
                        uvCoords[setOfVerts - 2] = uvCoords[setOfVerts - 2] - shiftU + shiftV;
                        uvCoords[setOfVerts - 1] = uvCoords[setOfVerts - 1] + shiftU + shiftV;
                    }
                    else if (ii == 2)
                    {
                        uvCoords[setOfVerts - 4] = uvCoords[setOfVerts - 4] - shiftU + shiftV;
                        uvCoords[setOfVerts - 3] = uvCoords[setOfVerts - 3] + shiftU + shiftV;
                        uvCoords[setOfVerts - 2] = uvCoords[setOfVerts - 2] + shiftU - shiftV;
                        uvCoords[setOfVerts - 1] = uvCoords[setOfVerts - 1] - shiftU - shiftV;
                    }
                    else if (ii == 3)
                    {
                        uvCoords[setOfVerts - 4] = uvCoords[setOfVerts - 4] + shiftU - shiftV;
                        uvCoords[setOfVerts - 3] = uvCoords[setOfVerts - 3] - shiftU - shiftV;
                        uvCoords[setOfVerts - 2] = uvCoords[setOfVerts - 2] - shiftU + shiftV;
                        uvCoords[setOfVerts - 1] = uvCoords[setOfVerts - 1] + shiftU + shiftV;
                    }
                    else if (ii == 4)
                    {
                        uvCoords[setOfVerts - 4] = uvCoords[setOfVerts - 4] + shiftU + shiftV;
                        uvCoords[setOfVerts - 3] = uvCoords[setOfVerts - 3] + shiftU - shiftV;
                        uvCoords[setOfVerts - 2] = uvCoords[setOfVerts - 2] - shiftU - shiftV;
                        uvCoords[setOfVerts - 1] = uvCoords[setOfVerts - 1] - shiftU + shiftV;
                    }
                    else if (ii == 5)
                    {
                        uvCoords[setOfVerts - 4] = uvCoords[setOfVerts - 4] - shiftU - shiftV;
                        uvCoords[setOfVerts - 3] = uvCoords[setOfVerts - 3] - shiftU + shiftV;
                        uvCoords[setOfVerts - 2] = uvCoords[setOfVerts - 2] + shiftU + shiftV;
                        uvCoords[setOfVerts - 1] = uvCoords[setOfVerts - 1] + shiftU - shiftV;
                    }

                    tile = faceTiles[ii];
                    // Carries the tile index unchanged in the red channel, with green, blue and
                    // alpha set to 0.
                    Color col = new Color(tile, 0, 0, 0);
                    colors.AddRange(new Color[] { col, col, col, col });
                }
        }


        #region Initialize Mesh
        newMesh.vertices = vertices.ToArray();
        newMesh.triangles = indices.ToArray();
        newMesh.uv = uvCoords.ToArray();
        newMesh.colors = colors.ToArray();
        newMesh.RecalculateNormals();
        newMesh.RecalculateBounds();
        newMesh.RecalculateTangents();
        #endregion

        foreach (Transform ob in groundOb.transform)
            Destroy(ob.gameObject);
        MeshFilter mf = groundOb.AddComponent<MeshFilter>();
        MeshRenderer mr = groundOb.AddComponent<MeshRenderer>();
        groundOb.transform.parent = transform;
        groundOb.transform.localPosition = Vector3.zero;
        groundOb.transform.localRotation = Quaternion.identity;
        groundOb.transform.localScale = Vector3.one;

        mf.mesh = newMesh;
        mr.sharedMaterial = (Material)Resources.Load("Materials/Terrain_Mat");
    }
    #endregion

    #region Water
    /// <summary>
    /// Merges the first quad of each water tile under "Water" into one mesh with the shared water
    /// material and adds a trigger volume under each tile. Every MeshFilter found must have a
    /// WaterDisplay, and the Water object must carry WaterControl.
    /// </summary>
    void setupWaterMeshes()
    {
        GameObject waterOb = transform.Find("Water").gameObject;


        MeshFilter[] meshFilters = waterOb.GetComponentsInChildren<MeshFilter>();
        WaterControl waterScript = waterOb.GetComponent<WaterControl>();  //for initializing refraction

        // Column count of the tile atlas that faceTile indexes into.
        float tilesPerRow = 4;

        #region Variables
        Mesh newMesh = new Mesh();

        List<Vector3> vertices = new List<Vector3>();
        List<int> indices = new List<int>();
        List<Vector2> uvCoords = new List<Vector2>();
        List<Color> colors = new List<Color>();

        Vector3[] verts;
        Vector2[] uvs;
        Vector3[] normals;
        Vector3 position, scale;
        Vector2[] scales;
        int setOfVerts;

        int tile;
        float tx, ty;
        #endregion Variables

        WaterDisplay[] waterDisplays = waterOb.GetComponentsInChildren<WaterDisplay>();
        // Each trigger box hangs below the water surface. A tile at y = 0 with a 6 x 6 footprint
        // gets a box centred at y = -5 with size (6, 10, 6).
        float normalThickness = 10;
        foreach (WaterDisplay waterDisplay in waterDisplays)
        {
            BoxCollider col = waterOb.AddComponent<BoxCollider>();
            col.isTrigger = true;
            col.center = waterDisplay.transform.position + Vector3.down * normalThickness * 0.5f;
            col.size = new Vector3(waterDisplay.transform.lossyScale.x, normalThickness, waterDisplay.transform.lossyScale.z);
        }

        for (int i = 0; i < meshFilters.Length; i++)
        {
            Mesh mesh = meshFilters[i].mesh;
            verts = mesh.vertices;
            var tris = mesh.triangles;
            uvs = mesh.uv;
            normals = mesh.normals;

            position = meshFilters[i].transform.position;
            scale = meshFilters[i].transform.localScale;

            // X-facing faces use negated (z, y) scales, which mirrors their UVs on both axes.
            scales = new Vector2[]
            { new Vector2(-scale.z, -scale.y),
            new Vector2(scale.x, scale.z),
            new Vector2(scale.x, scale.y)};

            WaterDisplay wd = meshFilters[i].GetComponent<WaterDisplay>();

            // Only vertices 0 to 3 are used, so each source mesh contributes exactly one quad.
            vertices.Add(Vector3.Scale(verts[0], scale) + position);
            vertices.Add(Vector3.Scale(verts[1], scale) + position);
            vertices.Add(Vector3.Scale(verts[2], scale) + position);
            vertices.Add(Vector3.Scale(verts[3], scale) + position);


            // Works because every pass adds exactly four vertices, so i * 4 equals the vertex
            // count before this quad.
            setOfVerts = i * 4;


            indices.Add(setOfVerts);
            indices.Add(setOfVerts + 1);
            indices.Add(setOfVerts + 2);
            indices.Add(setOfVerts + 2);
            indices.Add(setOfVerts + 3);
            indices.Add(setOfVerts);

            if (Mathf.Approximately(Mathf.Abs(normals[0].x), 1))
            {
                uvCoords.Add(Vector2.Scale(uvs[0], scales[(int)Norm.X]));
                uvCoords.Add(Vector2.Scale(uvs[1], scales[(int)Norm.X]));
                uvCoords.Add(Vector2.Scale(uvs[2], scales[(int)Norm.X]));
                uvCoords.Add(Vector2.Scale(uvs[3], scales[(int)Norm.X]));
            }
            else if (Mathf.Approximately(Mathf.Abs(normals[0].y), 1))
            {
                uvCoords.Add(Vector2.Scale(uvs[0], scales[(int)Norm.Y]));
                uvCoords.Add(Vector2.Scale(uvs[1], scales[(int)Norm.Y]));
                uvCoords.Add(Vector2.Scale(uvs[2], scales[(int)Norm.Y]));
                uvCoords.Add(Vector2.Scale(uvs[3], scales[(int)Norm.Y]));
            }
            else if (Mathf.Approximately(Mathf.Abs(normals[0].z), 1))
            {
                uvCoords.Add(Vector2.Scale(uvs[0], scales[(int)Norm.Z]));
                uvCoords.Add(Vector2.Scale(uvs[1], scales[(int)Norm.Z]));
                uvCoords.Add(Vector2.Scale(uvs[2], scales[(int)Norm.Z]));
                uvCoords.Add(Vector2.Scale(uvs[3], scales[(int)Norm.Z]));
            }
            else
                print("ERROR! Invalid normal!");

            tile = wd.faceTile;
            // Turns the tile index into an atlas cell offset. Tile 6 gives tx = (6 % 4) / 4 = 0.5
            // and ty = Floor(6 / 4) / 4 = 0.25. tilesPerRow is a float, so the division is not
            // integer division, and Floor is needed.
            tx = tile % tilesPerRow / tilesPerRow;
            ty = (Mathf.Floor(tile / tilesPerRow) / tilesPerRow);

            // Red and green hold the atlas offset; blue and alpha hold the tile's speedX and
            // speedZ.
            Color col = new Color(tx, ty, wd.speedX, wd.speedZ);
            colors.AddRange(new Color[] { col, col, col, col });
            var xform = meshFilters[i].transform;
        }
        // Runs while the WaterDisplay children still exist and before the merged mesh is assigned.
        waterScript.Initialize();   //initialize refraction

        #region Initialize Mesh
        newMesh.vertices = vertices.ToArray();
        newMesh.triangles = indices.ToArray();
        newMesh.uv = uvCoords.ToArray();
        newMesh.colors = colors.ToArray();
        newMesh.RecalculateNormals();
        newMesh.RecalculateBounds();
        newMesh.RecalculateTangents();

        foreach (Transform ob in waterOb.transform)
            Destroy(ob.gameObject);
        MeshFilter mf = waterOb.AddComponent<MeshFilter>();
        MeshRenderer mr = waterOb.AddComponent<MeshRenderer>();
        waterOb.transform.parent = transform;
        waterOb.transform.localPosition = Vector3.zero;
        waterOb.transform.localRotation = Quaternion.identity;
        waterOb.transform.localScale = Vector3.one;

        mf.mesh = newMesh;
        mr.sharedMaterial = waterMat;
        mr.shadowCastingMode = ShadowCastingMode.Off;
        mr.receiveShadows = false;
        #endregion

    }
    #endregion

    #region Props:
    /// <summary>
    /// Bakes each MeshFilter under "Props", including any on the Props object itself, into one
    /// world-space mesh drawn with Prop_Mat. The triangles of every submesh are folded into submesh
    /// 0, and each source BoxCollider is rebuilt on the Props object. Each source mesh must supply
    /// per-vertex colours, because colours are appended alongside vertices and both lists must stay
    /// the same length.
    /// </summary>
    void combineProps()
    {
        Material mat = Resources.Load<Material>("Materials/Prop_Mat");
        GameObject propObs = transform.Find("Props").gameObject;
        Transform[] tr = propObs.GetComponentsInChildren<Transform>();
        MeshFilter meshFilter;
        BoxCollider[] colliders;
        Vector3 scale;

        Mesh newMesh = new Mesh();
        List<Vector3> vertices = new List<Vector3>();
        List<int> indices = new List<int>();
        List<Color32> colors = new List<Color32>();


        for (int i = 0; i < tr.Length; i++)
        {
            meshFilter = tr[i].GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                Mesh mesh = meshFilter.sharedMesh;

                var vrts = mesh.vertices;
                var tris = mesh.triangles;
                var cols = mesh.colors32;
                // Index offset for this mesh: if the first mesh has 24 vertices, the second mesh's
                // index 0 becomes 24.
                int count = vertices.Count;

                // localToWorldMatrix applies position, rotation and scale, so the baked vertices
                // keep each prop's full world placement.
                var matrix = meshFilter.transform.localToWorldMatrix;
                for (int v = 0; v < vrts.Length; v++)
                    vertices.Add(matrix.MultiplyPoint3x4(vrts[v]));
                for (int j = 0; j < tris.Length; j++)
                    indices.Add(tris[j] + count);
                colors.AddRange(cols);

                colliders = tr[i].GetComponents<BoxCollider>();
                for (int c = 0; c < colliders.Length; c++)
                {
                    BoxCollider col = propObs.AddComponent<BoxCollider>();
                    // The centre is a world point stored as the Props object's local centre, so it
                    // matches only when that object has an identity world transform.
                    col.center = tr[i].TransformPoint(colliders[c].center);
                    // TransformVector applies rotation and scale and can give negative components,
                    // which Abs removes. A prop scaled (-2, 1, 1) with a unit box gives (-2, 1,
                    // 1), then (2, 1, 1).
                    scale = tr[i].TransformVector(colliders[c].size);
                    scale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
                    col.size = scale;
                }
            }
        }
        newMesh.SetVertices(vertices);
        newMesh.SetTriangles(indices, 0);
        newMesh.SetColors(colors);
        newMesh.RecalculateBounds();
        newMesh.RecalculateNormals();
        newMesh.RecalculateTangents();


        // The merged mesh stays on the Props object, which is not moved or reset, so it lines up
        // only while that object has an identity world transform.
        foreach (Transform ob in propObs.transform)
            Destroy(ob.gameObject);
        meshFilter = propObs.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = propObs.AddComponent<MeshRenderer>();
        meshFilter.sharedMesh = newMesh;
        meshRenderer.sharedMaterial = mat;
    }

    /// <summary>
    /// Bakes each MeshFilter under "CustomProps" into one mesh with two submeshes: submesh 0 is
    /// drawn opaque and submesh 1 transparent. Each source mesh must have at least two submeshes
    /// and supply per-vertex UVs and colours, so the merged lists stay aligned with the vertices.
    /// </summary>
    void combineCustomProps()
    {
        Material[] mat = new Material[]
        {
            (Material)Resources.Load("Materials/Voxel_Mat_Background"),
            (Material)Resources.Load("Materials/VoxelTransparent_Mat_Background")
        };
        GameObject propObs = transform.Find("CustomProps").gameObject;
        Transform[] tr = propObs.GetComponentsInChildren<Transform>();
        MeshFilter meshFilter;
        BoxCollider[] colliders;
        Vector3 scale;
        List<Vector3> vertices;
        List<int> tris, tris1;
        List<Vector2> uvs;
        List<Color32> cols;
        Matrix4x4 matrix;
        int count;

        Mesh newMesh = new Mesh();
        // Set before any SetTriangles call so that submesh index 1 exists when it is filled.
        newMesh.subMeshCount = 2;

        List<Vector3> mergedVertices = new List<Vector3>();
        List<int> mergedTris = new List<int>();
        List<int> mergedTris1 = new List<int>();
        List<Vector2> mergedUVs = new List<Vector2>();
        List<Color32> mergedCols = new List<Color32>();

        for (int i = 0; i < tr.Length; i++)
        {
            meshFilter = tr[i].GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                vertices = new List<Vector3>();
                tris = new List<int>();
                tris1 = new List<int>();
                uvs = new List<Vector2>();
                cols = new List<Color32>();

                Mesh mesh = meshFilter.sharedMesh;
                mesh.GetVertices(vertices);
                mesh.GetTriangles(tris, 0);
                mesh.GetTriangles(tris1, 1);
                mesh.GetUVs(0, uvs);
                mesh.GetColors(cols);

                // Both submeshes of a source mesh share one vertex block, so the same offset is
                // added to the indices of both.
                count = mergedVertices.Count;

                matrix = meshFilter.transform.localToWorldMatrix;
                for (int v = 0; v < vertices.Count; v++)
                    mergedVertices.Add(matrix.MultiplyPoint3x4(vertices[v]));
                for (int j = 0; j < tris.Count; j++)
                    mergedTris.Add(tris[j] + count);
                for (int j = 0; j < tris1.Count; j++)
                    mergedTris1.Add(tris1[j] + count);
                mergedUVs.AddRange(uvs);
                mergedCols.AddRange(cols);

                colliders = tr[i].GetComponents<BoxCollider>();
                for (int c = 0; c < colliders.Length; c++)
                {
                    BoxCollider col = propObs.AddComponent<BoxCollider>();
                    col.center = tr[i].TransformPoint(colliders[c].center);
                    scale = tr[i].TransformVector(colliders[c].size);
                    scale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
                    col.size = scale;
                }
            }
        }
        newMesh.SetVertices(mergedVertices);
        newMesh.SetTriangles(mergedTris, 0);
        newMesh.SetTriangles(mergedTris1, 1);
        newMesh.SetUVs(0, mergedUVs);
        newMesh.SetColors(mergedCols);
        newMesh.RecalculateBounds();
        newMesh.RecalculateNormals();
        newMesh.RecalculateTangents();


        foreach (Transform ob in propObs.transform)
            Destroy(ob.gameObject);
        meshFilter = propObs.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = propObs.AddComponent<MeshRenderer>();
        meshFilter.sharedMesh = newMesh;
        // The array order follows the submesh indices, so the opaque material draws submesh 0 and
        // the transparent one submesh 1.
        meshRenderer.sharedMaterials = mat;
    }

    /// <summary>
    /// Bakes each MeshFilter in the group into one world-space mesh with UVs and returns it. The
    /// mesh goes on propGroup, which is re-parented under this object with an identity local
    /// transform. An empty group throws at meshFilters[0].
    /// </summary>
    Mesh combinePropInstances(GameObject propGroup, bool showShadows = true)
    {
        Material mat;
        MeshFilter[] meshFilters = propGroup.GetComponentsInChildren<MeshFilter>();

        #region Variables
        Mesh newMesh = new Mesh();

        List<Vector3> vertices = new List<Vector3>();
        List<int> indices = new List<int>();
        List<Vector2> uvCoords = new List<Vector2>();

        Vector3[] verts;
        Vector2[] uvs;
        int[] tris;
        Vector3 position, scale;
        int setOfVerts;
        #endregion Variables

        // Every merged instance is drawn with the first renderer's material.
        mat = meshFilters[0].GetComponent<MeshRenderer>().sharedMaterial;
        for (int i = 0; i < meshFilters.Length; i++)
        {
            Mesh mesh = meshFilters[i].mesh;
            verts = mesh.vertices;
            tris = mesh.triangles;
            uvs = mesh.uv;

            position = meshFilters[i].transform.position;
            scale = meshFilters[i].transform.localScale;

            setOfVerts = vertices.Count;

            var matrix = meshFilters[i].transform.localToWorldMatrix;

            for (int j = 0; j < verts.Length; j++)
                vertices.Add(matrix.MultiplyPoint3x4(verts[j]));

            for (int j = 0; j < tris.Length; j++)
                indices.Add(tris[j] + setOfVerts);

            uvCoords.AddRange(uvs);
        }

        #region Initialize Mesh
        newMesh.vertices = vertices.ToArray();
        newMesh.triangles = indices.ToArray();
        newMesh.uv = uvCoords.ToArray();
        newMesh.RecalculateNormals();
        newMesh.RecalculateBounds();
        newMesh.RecalculateTangents();
        #endregion

        foreach (Transform ob in propGroup.transform)
            Destroy(ob.gameObject);
        MeshFilter mf = propGroup.AddComponent<MeshFilter>();
        MeshRenderer mr = propGroup.AddComponent<MeshRenderer>();
        propGroup.transform.parent = transform;
        propGroup.transform.localPosition = Vector3.zero;
        propGroup.transform.localRotation = Quaternion.identity;
        propGroup.transform.localScale = Vector3.one;

        mf.mesh = newMesh;
        mr.sharedMaterial = mat;
        // Turns off both casting and receiving shadows only when showShadows is false; otherwise
        // the new renderer keeps its default shadow settings.
        if (!showShadows)
        {
            mr.receiveShadows = false;
            mr.shadowCastingMode = ShadowCastingMode.Off;
        }

        return newMesh;
    }

    /// <summary>
    /// Writes the vertex array back unchanged, then recomputes normals, bounds and tangents from
    /// the mesh's current triangles.
    /// </summary>
    void setupBridge()
    {
        Vector3[] verts = bridgeMesh.vertices;
        var tris = bridgeMesh.triangles;
        var norms = bridgeMesh.normals;

        bridgeMesh.vertices = verts;

        bridgeMesh.RecalculateNormals();
        bridgeMesh.RecalculateBounds();
        bridgeMesh.RecalculateTangents();
    }
    #endregion

}

/*
 * Builds one grass mesh at start from a list of spots, in one of two layouts chosen by grassType,
 * with the material chosen by grassColor. The area layout scatters random upright quads across
 * each spot's rectangle. The edge layout places three quads on the front, right and left sides of
 * each spot. Both write vertices straight from spot coordinates, then zero the object's position
 * and set its scale to one, so those coordinates land at the same world coordinates when the
 * object has no rotation or parent. Until a mesh exists, selecting the object draws each spot as a
 * red rectangle.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class GrassControl : MonoBehaviour
{
    public enum GrassColor
    {
        Green,
        Grey
    }

    public enum GrassType
    {
        Area,
        Edge
    }

    public GrassType grassType;
    public GrassColor grassColor;

    /// <summary>
    /// Positions are used as mesh coordinates; size.x spans x and size.y spans z.
    /// </summary>
    public List<GrassSpot> grassSpots;

    private Mesh grassMesh;

    private List<Vector3> grassVertices;
    private List<Vector3> origGrassVertices;

    private float windMagnitude = 0.2f;
    private float windFrequency = 2f;

    // Use this for initialization
    void Start()
    {
        switch (grassType)
        {
            case GrassType.Area:
                generateGrass();
                break;
            case GrassType.Edge:
                generateTreeGrass();
                break;
        }
    }

    private void OnDrawGizmosSelected()
    {
        // Drawn only before generation, since grassMesh is set once the quads exist.
        if (grassMesh == null)
        {
            Gizmos.color = Color.red;
            for (int i = 0; i < grassSpots.Count; i++)
            {
                GrassSpot gs = grassSpots[i];
                Gizmos.DrawWireCube(gs.position, new Vector3(gs.size.x, 0f, gs.size.y));
            }
        }
    }

    private void generateGrass()
    {
        Material mat = null;
        switch (grassColor)
        {
            case GrassColor.Green:
                mat = Resources.Load<Material>("Grass/GrassMat");
                break;
            case GrassColor.Grey:
                mat = Resources.Load<Material>("Grass/GrassMat_Haunted");
                break;
        }

        float grassDensity = 0.5f;

        List<int> grassTriangles = new List<int>();
        List<Vector2> grassUVs = new List<Vector2>();
        List<Color> grassUVWs = new List<Color>();

        Vector2 defaultGrassSize = new Vector2(1f, 0.5f);

        grassVertices = new List<Vector3>();

        Vector3 spotPos;
        Vector2 spotSize;
        Vector3 randPos;
        Vector3 randSize;
        float xMin;
        float xMax;
        float zMin;
        float zMax;

        int grassCount;

        int sizeX;
        int sizeZ;

        for (int i = 0; i < grassSpots.Count; i++)
        {
            spotPos = grassSpots[i].position;
            spotSize = grassSpots[i].size;

            // Half a blade per square unit, rounded. Example: a 4 by 6 spot gets 12 quads.
            grassCount = Mathf.RoundToInt(grassDensity * spotSize.x * spotSize.y);
            sizeX = Mathf.RoundToInt(spotSize.x);
            sizeZ = Mathf.RoundToInt(spotSize.y);

            // Blade centres stay 0.751 inside the x edges and 0.01 inside the z edges, measured
            // from the rounded size. Example: a spot of width 4 at x 0 gives centres between
            // -1.249 and 1.249.
            xMin = spotPos.x - sizeX / 2f + 0.751f;
            xMax = spotPos.x + sizeX / 2f - 0.751f;
            zMin = spotPos.z - sizeZ / 2f + 0.01f;
            zMax = spotPos.z + sizeZ / 2f - 0.01f;
            for (int j = 0; j < grassCount; j++)
            {
                randPos = new Vector3(Random.Range(xMin, xMax), spotPos.y, Random.Range(zMin, zMax));
                // Each blade is a quad in the x-y plane, about 2 wide and 0.5 tall; randSize
                // varies half-width and height by up to 0.1.
                randSize = new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0f);
                grassVertices.Add(randPos + new Vector3(-defaultGrassSize.x - randSize.x, 0f, 0f));
                grassVertices.Add(randPos + new Vector3(-defaultGrassSize.x - randSize.x, defaultGrassSize.y + randSize.y, 0f));
                grassVertices.Add(randPos + new Vector3(defaultGrassSize.x + randSize.x, defaultGrassSize.y + randSize.y, 0f));
                grassVertices.Add(randPos + new Vector3(defaultGrassSize.x + randSize.x, 0f, 0f));

                int vertCount = grassVertices.Count;
                // Two triangles per quad over its bottom-left, top-left, top-right and
                // bottom-right corners.
                grassTriangles.Add(vertCount - 4);
                grassTriangles.Add(vertCount - 3);
                grassTriangles.Add(vertCount - 2);
                grassTriangles.Add(vertCount - 4);
                grassTriangles.Add(vertCount - 2);
                grassTriangles.Add(vertCount - 1);

                // Each Vector3 converts to Vector2 here, dropping z.
                grassUVs.Add(new Vector3(0.0f, 0.0f, 0.0f));
                grassUVs.Add(new Vector3(0.0f, 1.0f, 0.0f));
                grassUVs.Add(new Vector3(1.0f, 1.0f, 0.0f));
                grassUVs.Add(new Vector3(1.0f, 0.0f, 0.0f));

                // All four corners share one colour carrying per-blade values: red is the blade's
                // x plus z, blue the magnitude and alpha the frequency.
                Color windData = new Color(randPos.x + randPos.z, 0f, windMagnitude, windFrequency);

                grassUVWs.Add(windData);
                grassUVWs.Add(windData);
                grassUVWs.Add(windData);
                grassUVWs.Add(windData);
            }
        }

        foreach (Transform child in transform)
        {
            // Unity removes destroyed children at the end of the frame.
            Destroy(child.gameObject);
        }

        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();

        grassMesh = new Mesh();
        // MarkDynamic flags the mesh for frequent updates.
        grassMesh.MarkDynamic();
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = true;
        grassMesh.SetVertices(grassVertices);
        grassMesh.SetTriangles(grassTriangles, 0);
        grassMesh.SetUVs(0, grassUVs);
        grassMesh.SetColors(grassUVWs);
        grassMesh.RecalculateBounds();
        grassMesh.RecalculateNormals();
        grassMesh.RecalculateTangents();

        meshFilter.sharedMesh = grassMesh;
        meshRenderer.sharedMaterial = mat;

        transform.localScale = Vector3.one;
        transform.position = Vector3.zero;

        // A separate list, so later edits to grassVertices leave these starting positions as they
        // were.
        origGrassVertices = new List<Vector3>(grassVertices);
    }

    private void generateTreeGrass()
    {
        Material mat = null;
        switch (grassColor)
        {
            case GrassColor.Green:
                mat = Resources.Load<Material>("Grass/GrassMat");
                break;
            case GrassColor.Grey:
                mat = Resources.Load<Material>("Grass/GrassMat_Haunted");
                break;
        }

        float grassOffset = 0.01f;

        List<int> grassTriangles = new List<int>();
        List<Vector2> grassUVs = new List<Vector2>();
        List<Color> grassUVWs = new List<Color>();

        Vector2 defaultGrassSize = new Vector2(1f, 0.5f);

        grassVertices = new List<Vector3>();

        Vector3 spotPos;
        Vector2 spotSize;
        float xOffset;
        float zOffset;
        Vector3 randSize;

        for (int i = 0; i < grassSpots.Count; i++)
        {
            spotPos = grassSpots[i].position;
            spotSize = grassSpots[i].size;

            // Side quads sit 0.01 beyond half the spot's size, and their length comes from the
            // blade size, not the spot. Example: a 2 by 2 spot puts them at x = ±1.01 and z =
            // -1.01.
            xOffset = spotSize.x / 2f + grassOffset;
            zOffset = spotSize.y / 2f + grassOffset;

            //No offset from position here, only from spot grass size

            randSize = new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0f);
            // Front quad, on the spot's negative z side.
            grassVertices.Add(spotPos + new Vector3(-defaultGrassSize.x - randSize.x, 0f, -zOffset));
            grassVertices.Add(spotPos + new Vector3(-defaultGrassSize.x - randSize.x, defaultGrassSize.y + randSize.y, -zOffset));
            grassVertices.Add(spotPos + new Vector3(defaultGrassSize.x + randSize.x, defaultGrassSize.y + randSize.y, -zOffset));
            grassVertices.Add(spotPos + new Vector3(defaultGrassSize.x + randSize.x, 0f, -zOffset));

            //Right side
            randSize = new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0f);
            grassVertices.Add(spotPos + new Vector3(xOffset, 0f, -defaultGrassSize.x - randSize.x));
            grassVertices.Add(spotPos + new Vector3(xOffset, defaultGrassSize.y + randSize.y, -defaultGrassSize.x - randSize.x));
            grassVertices.Add(spotPos + new Vector3(xOffset, defaultGrassSize.y + randSize.y, defaultGrassSize.x + randSize.x));
            grassVertices.Add(spotPos + new Vector3(xOffset, 0f, defaultGrassSize.x + randSize.x));

            //Left side
            randSize = new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0f);
            grassVertices.Add(spotPos + new Vector3(-xOffset, 0f, defaultGrassSize.x + randSize.x));
            grassVertices.Add(spotPos + new Vector3(-xOffset, defaultGrassSize.y + randSize.y, defaultGrassSize.x + randSize.x));
            grassVertices.Add(spotPos + new Vector3(-xOffset, defaultGrassSize.y + randSize.y, -defaultGrassSize.x - randSize.x));
            grassVertices.Add(spotPos + new Vector3(-xOffset, 0f, -defaultGrassSize.x - randSize.x));

            int vertCount;
            // Counting j down indexes this spot's three quads in order. Example: with 12 vertices
            // so far, j = 2, 1, 0 give bases 4, 8 and 12, so the quads use 0–3, 4–7 and 8–11.
            for (int j = 2; j >= 0; j--)
            {
                vertCount = grassVertices.Count - j * 4;
                grassTriangles.Add(vertCount - 4);
                grassTriangles.Add(vertCount - 3);
                grassTriangles.Add(vertCount - 2);
                grassTriangles.Add(vertCount - 4);
                grassTriangles.Add(vertCount - 2);
                grassTriangles.Add(vertCount - 1);

                grassUVs.Add(new Vector3(0.0f, 0.0f, 0.0f));
                grassUVs.Add(new Vector3(0.0f, 1.0f, 0.0f));
                grassUVs.Add(new Vector3(1.0f, 1.0f, 0.0f));
                grassUVs.Add(new Vector3(1.0f, 0.0f, 0.0f));

                // Edge grass gets a zero vertex colour, so none of the values the area layout
                // stores.
                Color col = new Color(0, 0, 0, 0);

                grassUVWs.Add(col);
                grassUVWs.Add(col);
                grassUVWs.Add(col);
                grassUVWs.Add(col);
            }
        }

        // Unlike the area layout, children are kept and no copy of the vertices is stored.
        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();

        grassMesh = new Mesh();
        grassMesh.MarkDynamic();
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = true;
        grassMesh.SetVertices(grassVertices);
        grassMesh.SetTriangles(grassTriangles, 0);
        grassMesh.SetUVs(0, grassUVs);
        grassMesh.SetColors(grassUVWs);
        grassMesh.RecalculateBounds();
        grassMesh.RecalculateNormals();
        grassMesh.RecalculateTangents();

        meshFilter.sharedMesh = grassMesh;
        meshRenderer.sharedMaterial = mat;

        transform.localScale = Vector3.one;
        transform.position = Vector3.zero;
    }
}

/// <summary>
/// Serializable so the spot list is saved with the component and editable in the Inspector.
/// </summary>
[System.Serializable]
public class GrassSpot
{
    public Vector3 position;
    public Vector2 size;

    public GrassSpot(Vector3 position, Vector2 size)
    {
        this.position = position;
        this.size = size;
    }
}

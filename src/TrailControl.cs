/*
 * Collects trail geometry from callers during a frame and draws it all as one dynamic mesh, using
 * a single scene-wide instance. Initialize creates the mesh and adds the renderer components, and
 * AddTrail appends vertices, colours and offset triangles. LateUpdate then rebuilds the mesh and
 * empties the buffers while a battle runs unpaused, so each submitted trail shows for one frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrailControl : MonoBehaviour
{
    public static TrailControl instance;

    private bool initialized;

    private List<Vector3> vertices;
    private List<int> triangles;
    private List<Color> colors;
    private int oldVertCount;

    private Mesh trailMesh;

    /// <summary>
    /// A second instance destroys its own game object and keeps the first as the singleton.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.LogWarning("A second " + GetType() + " was instantiated. It has been destroyed.");
            Destroy(gameObject);
        }
    }

    void Start()
    {
    }

    private void LateUpdate()
    {
        // While the battle is paused or no BattleControl exists, the mesh is not rebuilt, so the
        // last trails stay visible and new submissions accumulate.
        if (initialized && BattleControl.instance != null && !BattleControl.instance.paused)
        {
            generateMesh();
        }
    }

    public static bool IsInitialized()
    {
        return instance != null && instance.initialized;
    }

    public void Initialize()
    {
        if (!initialized)
        {
            vertices = new List<Vector3>();
            triangles = new List<int>();
            colors = new List<Color>();
            trailMesh = new Mesh();
            trailMesh.MarkDynamic();
            trailMesh.name = "TrailMesh";

            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = (Material)Resources.Load("Materials/Trail_Mat");
            meshRenderer.receiveShadows = false;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

            meshFilter.sharedMesh = trailMesh;

            initialized = true;
        }
        else
        {
            Debug.LogWarning(GetType() + " has already been initialized.");
        }
    }

    public void AddTrail(List<Vector3> newVertices, List<int> newTriangles, List<Color> newColors)
    {
        if (initialized)
        {
            // Triangle indices are shifted by the vertex count already stored, e.g. with 8 stored
            // vertices a new index 0 becomes 8. The caller's list is edited in place, and calls
            // made before Initialize are dropped.
            oldVertCount = vertices.Count;
            vertices.AddRange(newVertices);
            for (int i = 0; i < newTriangles.Count; i++)
            {
                newTriangles[i] += oldVertCount;
            }
            triangles.AddRange(newTriangles);
            colors.AddRange(newColors);
        }
    }

    private void generateMesh()
    {
        trailMesh.Clear();

        if (vertices.Count > 0)
        {
            trailMesh.SetVertices(vertices);
            trailMesh.SetTriangles(triangles, 0);
            trailMesh.SetColors(colors);
            trailMesh.RecalculateNormals();
            trailMesh.RecalculateBounds();
            trailMesh.RecalculateTangents();

            vertices.Clear();
            triangles.Clear();
            colors.Clear();
        }
    }
}

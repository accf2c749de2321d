using UnityEngine;

/// <summary>
/// Older water: moves the vertices of the strip built by GenerateWater up and down in a sine wave
/// along x, with the height of the material's _Amplitude.
/// </summary>
public class WaterControlOLD : MonoBehaviour
{
    private float waveLength = 10f;
    private float waveSpeed = 1f;

    private bool initialized;
    private Mesh waterMesh;
    private Vector3[] origVertices;
    private Vector3[] curVertices;
    private float amplitude;

    void Update()
    {
        if (initialized)
        {
            for (int i = 0; i < origVertices.Length; i++)
            {
                curVertices[i] = origVertices[i];
                curVertices[i].y += Mathf.Sin((origVertices[i].x / waveLength + Time.time * waveSpeed) * 2f * Mathf.PI) * amplitude;
            }
            waterMesh.vertices = curVertices;
            waterMesh.RecalculateNormals();
        }
    }

    /// <summary>
    /// Must run after the water mesh is in place, since it keeps a copy of its vertices as the
    /// rest positions of the wave.
    /// </summary>
    public void Initialize()
    {
        if (!initialized)
        {
            waterMesh = GetComponent<MeshFilter>().sharedMesh;
            waterMesh.MarkDynamic();
            origVertices = waterMesh.vertices;
            curVertices = new Vector3[origVertices.Length];
            amplitude = GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Amplitude");
            initialized = true;
        }
        else
        {
            Debug.LogWarning(GetType() + " has already been initialized.");
        }
    }
}

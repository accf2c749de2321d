/*
 * Replaces a scaled plane with a mesh built at its scaled size, then resets the scale and resizes
 * the box collider before WaterControlOLD.Initialize is called from Start. The mesh is one strip:
 * two rows of vertices on the near and far z edges, with a column every 1/vertexDensity units
 * along x.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenerateWater : MonoBehaviour
{
    private float defaultPlaneScale = 10f;
    private float vertexDensity = 1f;

    private void Start()
    {
        generateWaterMesh();
        GetComponent<WaterControlOLD>().Initialize();
    }

    private void generateWaterMesh()
    {
        Vector3 origPos = transform.localPosition;
        // Ten is the edge length of the unscaled plane, so totalScale is the surface size in local
        // units. Example: localScale (2,1,3) gives 20 by 30, 21 vertices per row, 20 quads and 40
        // triangles.
        Vector3 totalScale = transform.localScale * defaultPlaneScale;

        Vector3 vertexMin = new Vector3(-totalScale.x / 2, 0, -totalScale.z / 2);
        Vector3 vertexMax = new Vector3(totalScale.x / 2, 0, totalScale.z / 2);

        // Order of vertex creation is Top L -> R, then Next Row Down L -> R
        float offsetX = 1f / vertexDensity;
        float width = vertexMax.z - vertexMin.z;
        // The strip ends at min + (count - 1)/vertexDensity, which reaches vertexMax.x only when
        // extent times density is whole.
        int rowVertexCount = Mathf.RoundToInt((vertexMax.x - vertexMin.x) * vertexDensity) + 1;
        int columnVertexCount = 2;

        List<Vector3> vertices = new List<Vector3>(rowVertexCount * columnVertexCount);
        List<int> triangles = new List<int>((rowVertexCount - 1) * (columnVertexCount - 1) * 2);
        List<Vector2> uvs = new List<Vector2>(rowVertexCount * columnVertexCount);
        for (int y = 0; y < columnVertexCount; y ++)
        {
            for (int x = 0; x < rowVertexCount; x++)
            {
                vertices.Add(new Vector3(vertexMin.x + offsetX * x, vertexMin.y, vertexMin.z + width * y));
                // UVs advance one unit per ten units of length.
                uvs.Add(new Vector2(offsetX * x, width * y) / 10);
            }
        }
        for (int y = 0; y < columnVertexCount - 1; y++)
        {
            for (int x = 0; x < rowVertexCount - 1; x++)
            {
                //Counter-Clockwise
                triangles.Add(rowVertexCount * y + x);
                triangles.Add(rowVertexCount * (y + 1) + x);
                triangles.Add(rowVertexCount * (y + 1) + (x + 1));
                triangles.Add(rowVertexCount * y + x);
                triangles.Add(rowVertexCount * (y + 1) + (x + 1));
                triangles.Add(rowVertexCount * y + (x + 1));
            }
        }

        Mesh waterMesh = new Mesh();
        waterMesh.SetVertices(vertices);
        waterMesh.SetTriangles(triangles, 0);
        waterMesh.SetUVs(0, uvs);
        waterMesh.RecalculateBounds();
        waterMesh.RecalculateNormals();
        waterMesh.RecalculateTangents();

        GetComponent<MeshFilter>().sharedMesh = waterMesh;

        BoxCollider bc = GetComponent<BoxCollider>();
        float height = GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Amplitude");
        bc.center += Vector3.up * height / 2;
        // The collider is raised by half the material's _Amplitude and grown by all of it. Its
        // size absorbs localScale here because the scale is reset to one next, which stops the
        // already-scaled vertices being scaled twice.
        bc.size = new Vector3(bc.size.x * transform.localScale.x, bc.size.y * transform.localScale.y + height, bc.size.z * transform.localScale.z);

        transform.localScale = Vector3.one;
    }
}

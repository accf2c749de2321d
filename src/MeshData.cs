using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The mesh of one bone of an item. Saved with the list converters, so each list is written as one
/// flat array.
/// </summary>
[System.Serializable]
public class MeshData
{
    public string boneName;
    public List<Vector3> vertices;
    public List<Vector3> normals;
    public List<Vector3> outlineVertices;
    public List<int> triangles;
    public List<int> transparentTriangles;
    public List<int> skinVertexIndices;
    public List<Color32> vertexColors;
    public List<Vector2> uvs;
    public List<BoneWeight> boneWeights;
    public List<BoxColliderData> boxColliderData;

    /// <summary>
    /// Every list starts empty, never null, so callers can Add without checks.
    /// </summary>
    public MeshData()
    {
        vertices = new List<Vector3>();
        normals = new List<Vector3>();
        outlineVertices = new List<Vector3>();
        triangles = new List<int>();
        transparentTriangles = new List<int>();
        skinVertexIndices = new List<int>();
        vertexColors = new List<Color32>();
        uvs = new List<Vector2>();
        boneWeights = new List<BoneWeight>();
        boxColliderData = new List<BoxColliderData>();
    }
}

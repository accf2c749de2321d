/*
 * Plain data holder that groups a mesh with its stats, collider count, vertex colors, vertex index
 * range and skin vertex indices.
 */
using System.Collections.Generic;
using UnityEngine;

public class BodyPartLayer
{
    public Mesh mesh;
    public Stats stats;
    public int colliderCount;
    public List<Color32> vertexColors;
    public int verticesStartIndex;
    public int verticesEndIndex;
    public List<int> skinVertexIndices;
}

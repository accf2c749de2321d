/*
 * Holds the vertex, triangle, color and UV lists for building a mesh, each created empty so
 * callers can append right away.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MapMeshData
{
	public List<Vector3> vertices;
	public List<int> triangles;
	public List<Color32> colors;
	public List<Vector2> uvs;

	public MapMeshData()
	{
		vertices = new List<Vector3>();
		triangles = new List<int>();
		colors = new List<Color32>();
		uvs = new List<Vector2>();
	}
}

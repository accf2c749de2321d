/*
 * Edits a sparse set of voxels keyed by integer position and turns it into box-shaped clusters.
 * SetVoxels fills or clears an inclusive box, and MoveVoxels shifts every key.
 * VoxelDictionaryToCube packs a dictionary into a dense 3D array sized to its bounds, and
 * GenerateVoxelClusters greedily merges equal neighbouring cells of that array into boxes. Callers
 * pass the offset returned by the first method into the second so that clusters come back in
 * dictionary coordinates. Newtonsoft.Json skips the dictionary, so a serialized project carries
 * the two flags and the cluster list.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class MapVoxelCluster
{
    public MapVoxelData voxel;
	/// <summary>
	/// Both corners are inclusive and in dictionary coordinates, and startPos holds the smallest
	/// index on each axis, so a one-voxel cluster has startPos equal to endPos.
	/// </summary>
	public Vector3Int startPos;
	public Vector3Int endPos;
}

[System.Serializable]
public class MapProject
{
    /// <summary>
    /// SetVoxels never stores an Empty voxel, so a missing key is how empty space is represented.
    /// </summary>
    [JsonIgnore]
    public Dictionary<Vector3Int, MapVoxelData> voxelDictionary;
    public bool showBack = false;
    public bool showBottom = false;
    public List<MapVoxelCluster> voxelClusterList;

    public MapProject()
	{
        voxelDictionary = new Dictionary<Vector3Int, MapVoxelData>();
	}

	/// <summary>
	/// Applies one voxel to every cell of the box between the corners, in either corner order:
	/// Empty removes cells, and any other type adds or overwrites them. The same instance is stored
	/// in every cell, so a later change to that object shows at every position it was placed.
	/// </summary>
	public void SetVoxels(Vector3Int pointA, Vector3Int pointB, MapVoxelData voxel)
	{
		Vector3Int pos;
		// Sorting the corners per axis lets pointA (3,0,5) and pointB (1,0,2) cover x 1..3 and z
		// 2..5 instead of skipping the loops.
		Vector3Int pointMin = new Vector3Int(Mathf.Min(pointA.x, pointB.x), Mathf.Min(pointA.y, pointB.y), Mathf.Min(pointA.z, pointB.z));
        Vector3Int pointMax = new Vector3Int(Mathf.Max(pointA.x, pointB.x), Mathf.Max(pointA.y, pointB.y), Mathf.Max(pointA.z, pointB.z));
        for (int x = pointMin.x; x <= pointMax.x; x++)
		{
            for (int y = pointMin.y; y <= pointMax.y; y++)
            {
                for (int z = pointMin.z; z <= pointMax.z; z++)
                {
                    pos = new Vector3Int(x, y, z);
                    if (voxelDictionary.ContainsKey(pos))
                    {
						// Clearing a stored cell deletes the key rather than storing an Empty
						// voxel.
						if (voxel.voxelType == MapVoxelData.VoxelType.Empty)
						{
                            voxelDictionary.Remove(pos);
                        }
						else
						{
                            voxelDictionary[pos] = voxel;
                        }
					}else if (voxel.voxelType != MapVoxelData.VoxelType.Empty)
                    {
                        // Reached only for a new non-Empty voxel; clearing a position that has no
                        // key does nothing.
                        voxelDictionary.Add(pos, voxel);
					}
                }
            }
        }

    }

	/// <summary>
	/// Builds a new dictionary with every key shifted and then swaps it in, so a moved key never
	/// lands on an entry that has not moved yet. For example, offset (1,0,0) sends (2,3,4) to
	/// (3,3,4). The voxel objects themselves are carried over, not copied.
	/// </summary>
	public void MoveVoxels(Vector3Int offset)
	{
		Dictionary<Vector3Int, MapVoxelData> copy = new Dictionary<Vector3Int, MapVoxelData>();
		List<KeyValuePair<Vector3Int, MapVoxelData>> copyList = new List<KeyValuePair<Vector3Int, MapVoxelData>>(voxelDictionary);
        for (int i = 0; i < copyList.Count; i++)
        {
			copy.Add(copyList[i].Key + offset, copyList[i].Value);
        }
		voxelDictionary = copy;
    }

	// Converts voxels into a 3d array (also returns the offset from array index 0,0,0 for the voxels)
    public MapVoxelData[,,] VoxelDictionaryToCube(Dictionary<Vector3Int, MapVoxelData> voxelDictionary, out Vector3Int cubeOffset)
    {
		// Works on the dictionary passed in, which hides the field of the same name.
		List<KeyValuePair<Vector3Int, MapVoxelData>> voxelDictionaryList = new List<KeyValuePair<Vector3Int, MapVoxelData>>(voxelDictionary);
        // An empty input leaves this 0x0x0 array and a zero offset.
        MapVoxelData[,,] voxelCube = new MapVoxelData[0,0,0];
		Vector3Int offset = Vector3Int.zero;

		// The bounds start at plus or minus this sentinel and tighten to the data; keys (2,0,5)
		// and (4,1,5) give x 2..4, y 0..1 and z 5..5.
		int min = 9999;
		if (voxelDictionaryList.Count > 0)
		{
            int xmin = min, ymin = min, zmin = min;
            int xmax = -min, ymax = -min, zmax = -min;

			MapVoxelData voxel;
			Vector3Int pos;
            for (int i = 0; i < voxelDictionaryList.Count; i++)
			{
                voxel = voxelDictionaryList[i].Value;
                pos = voxelDictionaryList[i].Key;

                xmin = Mathf.Min(xmin, pos.x);
                xmax = Mathf.Max(xmax, pos.x);
                ymin = Mathf.Min(ymin, pos.y);
                ymax = Mathf.Max(ymax, pos.y);
                zmin = Mathf.Min(zmin, pos.z);
                zmax = Mathf.Max(zmax, pos.z);
            }

			// Each axis spans max minus min plus one, so the example above yields a 3x2x1 cube
			// with offset (2,0,5).
			voxelCube = new MapVoxelData[xmax - xmin + 1,ymax - ymin + 1,zmax - zmin + 1];

			offset = new Vector3Int(xmin, ymin, zmin);
            for (int i = 0; i < voxelDictionaryList.Count; i++)
			{
				// Subtracting the offset makes indices zero-based, so (4,1,5) lands at [2,1,0];
				// positions without a key stay null.
				pos = voxelDictionaryList[i].Key - offset;
				voxelCube[pos.x, pos.y, pos.z] = voxelDictionaryList[i].Value;
			}
		}

		cubeOffset = offset;
		return voxelCube;
    }

	/// <summary>
	/// Each unprocessed voxel, scanned by y layer, then x, then z, starts a box. The box grows
	/// along z while cells are equal, then along x while whole z-runs match, then along y while
	/// whole x-by-z rectangles match. Every absorbed cell is marked processed, so each non-empty
	/// cell ends up in exactly one box.
	/// </summary>
	public List<MapVoxelCluster> GenerateVoxelClusters(MapVoxelData[,,] voxelCube, Vector3Int cubeOffset)
	{
		bool[,,] voxelProcessed = new bool[voxelCube.GetLength(0), voxelCube.GetLength(1), voxelCube.GetLength(2)];
        MapVoxelData startVoxel, compareVoxel;
        MapVoxelCluster cluster;


        List<MapVoxelCluster> voxelClusterList = new List<MapVoxelCluster>();

        int len, wid, dep2;
		int lenIndex = 0, widIndex = 0;
		bool found = false;

        // Find voxel clusters
        for (int dep = 0; dep < voxelCube.GetLength(1); dep++)
        {
            for (int wid1 = 0; wid1 < voxelCube.GetLength(0); wid1++)
            {
                for (int len1 = 0; len1 < voxelCube.GetLength(2); len1++)
                {
					startVoxel = voxelCube[wid1, dep, len1];
                    // Null cells, which had no key, and Empty voxels never start a box.
                    if (startVoxel != null && startVoxel.voxelType != MapVoxelData.VoxelType.Empty && !voxelProcessed[wid1, dep, len1])
                    {
                        // Merge long lines in the LEN direction (refered to as LEN here, but can be any direction)
                        // First run through here to start the process of merging voxels
                        for (len = len1; len < voxelCube.GetLength(2); len++)
                        {
                            compareVoxel = voxelCube[wid1, dep, len];
                            // The start cell matches itself and is marked first, so the run covers
                            // at least one cell.
                            if (compareVoxel != null && !voxelProcessed[wid1, dep, len] && startVoxel.Equals(compareVoxel))
                            {
                                voxelProcessed[wid1, dep, len] = true;
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Merge long lines in the WID direction (refered to as WID here, but can be any other direction)
                        // Second run through here to test the voxels for merging so far - then actually merges left over voxels
                        len--;
                        // The z loop stops one past the last match, and the step back makes len
                        // the inclusive end; matches at z 2..4 and a miss at 5 leave len 4. An x
                        // column joins only if every cell from len1 to len is equal and
                        // unprocessed.
                        for (wid = wid1 + 1; wid < voxelCube.GetLength(0); wid++)
                        {
                            for (lenIndex = len1; lenIndex <= len; lenIndex++)
                            {
                                compareVoxel = voxelCube[wid, dep, lenIndex];
                                if (compareVoxel == null || voxelProcessed[wid, dep, lenIndex] || !startVoxel.Equals(compareVoxel))
                                {
                                    break;
                                }
                            }
                            // A full pass leaves lenIndex at len+1 and then len, while a break
                            // leaves it below len. In that case x growth stops before any cell of
                            // the failing column is marked.
                            lenIndex--;

                            if (lenIndex != len)
                            {
                                break;
                            }

                            for (lenIndex = len1; lenIndex <= len; lenIndex++)
                            {
                                voxelProcessed[wid, dep, lenIndex] = true;
                            }
                        }
                        // Same step back: wid becomes the last x column that joined, or wid1 if
                        // none did.
                        wid--;

                        // Merge flat rectagonal sections in the dep direction
                        for (dep2 = dep + 1; dep2 < voxelCube.GetLength(1); dep2++)
                        {
                            for (widIndex = wid1; widIndex <= wid; widIndex++)
                            {
                                for (lenIndex = len1; lenIndex <= len; lenIndex++)
                                {
                                    compareVoxel = voxelCube[widIndex, dep2, lenIndex];
                                    if (compareVoxel == null || voxelProcessed[widIndex, dep2, lenIndex] || !startVoxel.Equals(compareVoxel))
                                    {
                                        // The flag also breaks the x loop and is reset there so
                                        // the next box starts clear.
                                        found = true;
                                        break;
                                    }
                                }
                                lenIndex--;
                                if (found)
                                {
                                    found = false;
                                    break;
                                }
                            }

                            widIndex--;
                            // A layer joins only if both loops ran to the end, leaving widIndex
                            // and lenIndex exactly at wid and len after their step-backs; any
                            // mismatch leaves one of them short.
                            if (widIndex != wid || lenIndex != len)
                            {
                                break;
                            }

                            for (int wid2 = wid1; wid2 <= wid; wid2++)
                            {
                                for (int len2 = len1; len2 <= len; len2++)
                                {
                                    voxelProcessed[wid2, dep2, len2] = true;
                                }
                            }
                        }

                        // dep2 becomes the top y layer of the box.
                        dep2--;

                        // Create the cluster
                        // Each cluster can be one voxel object placed in the scene,
                        // rather than one voxel object per voxel.
                        // This saves a lot of memory (e.g. if there was a 10m plane,
                        // creating voxel objects would take a lot of memory, but only
                        // needs one object to construct the cluster
                        cluster = new MapVoxelCluster();
                        // The start cell's instance stands for the whole box; merged cells only
                        // had to be Equal to it, not the same object.
                        cluster.voxel = startVoxel;
                        // Adding the offset maps cube indices back to dictionary coordinates: a
                        // box at (0,0,0)..(2,1,0) with offset (2,0,5) becomes (2,0,5)..(4,1,5).
                        cluster.startPos = new Vector3Int(wid1, dep, len1) + cubeOffset;
                        cluster.endPos = new Vector3Int(wid, dep2, len) + cubeOffset;
                        voxelClusterList.Add(cluster);
                    }
                }
            }
        }

		return voxelClusterList;
	}
}

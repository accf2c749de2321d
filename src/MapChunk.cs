/*
 * Keeps a fixed-size 3D grid of voxels as arrays nested inside serializable classes rather than as
 * a multidimensional array. The constructor allocates every level up front, the indexer goes
 * through all three levels, and GetLength reports sizes the way a rectangular array would.
 */
using UnityEngine;

[System.Serializable]
public class MapChunk // A 3d array of chunks that can be serialized
{
	[System.Serializable]
	public class ChunkX
	{
		[System.Serializable]
		public class ChunkY
		{
			public MapVoxelData[] chunkZ;
		}

		public ChunkY[] chunkY;
	}

	public ChunkX[] chunkX; // Map voxel grouped into 3d chunks

	public MapChunk(int x, int y, int z)
	{
		chunkX = new ChunkX[x];
		for (int i = 0; i < x; i++)
		{
			chunkX[i] = new ChunkX();
			chunkX[i].chunkY = new ChunkX.ChunkY[y];
			for (int i2 = 0; i2 < y; i2++)
			{
				chunkX[i].chunkY[i2] = new ChunkX.ChunkY();
				chunkX[i].chunkY[i2].chunkZ = new MapVoxelData[z];
			}
		}
	}

	public MapVoxelData this[int x, int y, int z]
	{
		get
		{
			return chunkX[x].chunkY[y].chunkZ[z];
		}
		set
		{
            chunkX[x].chunkY[y].chunkZ[z] = value;
        }
	}

	public int GetLength(int dimension)
	{
		switch (dimension)
		{
			case 0:
				return chunkX.Length;
			case 1:
				// Sizes for dimensions 1 and 2 are read from index 0, which matches every entry
				// only because the constructor builds all rows at equal length; a grid with zero x
				// or y entries throws here.
				return chunkX[0].chunkY.Length;
			case 2:
				return chunkX[0].chunkY[0].chunkZ.Length;
			default:
				// Any other dimension returns -1 instead of throwing.
				return -1;
		}
	}
}

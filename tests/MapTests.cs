/*
 * Tests the voxel map model: SetVoxels fills or erases every position in a box of voxelDictionary,
 * MoveVoxels shifts them, VoxelDictionaryToCube packs the dictionary into a dense array plus the
 * offset of its lowest corner, and GenerateVoxelClusters merges equal neighbouring voxels into
 * boxes. MapChunk indexing and the field-by-field equality of MapVoxelData are checked as well.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 46: the map voxel model, MapProject's edits, cube and clusters, MapChunk and MapVoxelData
/// equality.
/// </summary>
public class MapTests : GameTest
{
    /// <summary>
    /// Builds a voxel with only its type and tilePosUpX set, leaving every other field at its
    /// default.
    /// </summary>
    private static MapVoxelData voxel(MapVoxelData.VoxelType type, int tileUpX = 0)
    {
        MapVoxelData data = new MapVoxelData();
        data.voxelType = type;
        data.tilePosUpX = (byte)tileUpX;
        return data;
    }

    [Fact]
    public void BoxIsMovedCubedAndMergedIntoOneCluster()
    {
        MapProject map = new MapProject();
        MapVoxelData stone = voxel(MapVoxelData.VoxelType.Full, 3);
        // The corners can be given in either order: x runs 0..2, y 0..1 and z 0..1, giving 3*2*2 =
        // 12 positions.
        map.SetVoxels(new Vector3Int(2, 0, 1), new Vector3Int(0, 1, 0), stone);
        // After the shift the box spans (-1,5,0) to (1,6,1), so the cube offset is its lowest
        // corner and the cube is 3 by 2 by 2.
        map.MoveVoxels(new Vector3Int(-1, 5, 0));

        Vector3Int offset;
        MapVoxelData[,,] cube = map.VoxelDictionaryToCube(map.voxelDictionary, out offset);
        List<MapVoxelCluster> clusters = map.GenerateVoxelClusters(cube, offset);

        Assert.Equal(12, map.voxelDictionary.Count);
        Assert.Equal(new Vector3Int(-1, 5, 0), offset);
        Assert.Equal(new[] { 3, 2, 2 }, new[] { cube.GetLength(0), cube.GetLength(1), cube.GetLength(2) });
        MapVoxelCluster cluster = Assert.Single(clusters);
        // The cluster holds the very instance that was stored, not a copy.
        Assert.Same(stone, cluster.voxel);
        Assert.Equal(new Vector3Int(-1, 5, 0), cluster.startPos);
        Assert.Equal(new Vector3Int(1, 6, 1), cluster.endPos);

        MapChunk chunk = new MapChunk(cube.GetLength(0), cube.GetLength(1), cube.GetLength(2));
        chunk[2, 1, 1] = cube[2, 1, 1];
        // GetLength(3) gives -1 for a dimension the chunk does not have.
        Assert.Equal(new[] { 3, 2, 2, -1 }, new[] { chunk.GetLength(0), chunk.GetLength(1), chunk.GetLength(2), chunk.GetLength(3) });
        Assert.Same(stone, chunk[2, 1, 1]);
        Assert.Null(chunk[0, 0, 0]);
    }

    [Fact]
    public void ClustersCoverEveryVoxelExactlyOnce()
    {
        // A fixed seed keeps the random boxes the same on every run.
        System.Random random = new System.Random(1);
        MapVoxelData[] kinds = { voxel(MapVoxelData.VoxelType.Full), voxel(MapVoxelData.VoxelType.Full, 1), voxel(MapVoxelData.VoxelType.Half) };
        MapProject map = new MapProject();
        for (int i = 0; i < 60; i++)
        {
            // Corners are drawn from -4..4 and offsets from -2..2, so boxes overlap and often have
            // their corners in reverse order.
            Vector3Int a = new Vector3Int(random.Next(-4, 5), random.Next(-4, 5), random.Next(-4, 5));
            Vector3Int b = a + new Vector3Int(random.Next(-2, 3), random.Next(-2, 3), random.Next(-2, 3));
            // Each edit gets its own instance: clusters merge by Equals, not by reference.
            map.SetVoxels(a, b, new MapVoxelData(kinds[random.Next(kinds.Length)]));
        }

        Vector3Int offset;
        MapVoxelData[,,] cube = map.VoxelDictionaryToCube(map.voxelDictionary, out offset);
        List<MapVoxelCluster> clusters = map.GenerateVoxelClusters(cube, offset);

        Dictionary<Vector3Int, MapVoxelData> covered = new Dictionary<Vector3Int, MapVoxelData>();
        foreach (MapVoxelCluster cluster in clusters)
        {
            for (int x = cluster.startPos.x; x <= cluster.endPos.x; x++)
            {
                for (int y = cluster.startPos.y; y <= cluster.endPos.y; y++)
                {
                    for (int z = cluster.startPos.z; z <= cluster.endPos.z; z++)
                    {
                        Vector3Int pos = new Vector3Int(x, y, z);
                        // Add throws on a repeated key, so any two overlapping clusters fail the
                        // test.
                        covered.Add(pos, cluster.voxel);
                        // The indexer throws for a position that holds no voxel, so a cluster
                        // spreading over a gap fails too.
                        Assert.Equal(map.voxelDictionary[pos], cluster.voxel);
                    }
                }
            }
        }
        // With no overlaps and no gaps, equal counts mean the clusters cover every voxel exactly
        // once.
        Assert.Equal(map.voxelDictionary.Count, covered.Count);
        // At least one cluster must have merged several voxels.
        Assert.True(clusters.Count < covered.Count);
    }

    [Fact]
    public void EmptyVoxelsEraseWhatTheyCover()
    {
        MapProject map = new MapProject();
        map.SetVoxels(Vector3Int.zero, new Vector3Int(3, 0, 0), voxel(MapVoxelData.VoxelType.Full));

        // An Empty voxel removes the positions it covers instead of storing itself there.
        map.SetVoxels(new Vector3Int(1, 0, 0), new Vector3Int(2, 0, 0), voxel(MapVoxelData.VoxelType.Empty));

        Assert.Equal(new[] { Vector3Int.zero, new Vector3Int(3, 0, 0) }, map.voxelDictionary.Keys);
        Vector3Int offset;
        List<MapVoxelCluster> clusters = map.GenerateVoxelClusters(map.VoxelDictionaryToCube(map.voxelDictionary, out offset), offset);
        // The two remaining voxels are not adjacent, so they cannot merge into one cluster.
        Assert.Equal(2, clusters.Count);
    }

    [Fact]
    public void EmptyMapGivesAnEmptyCubeAndNoClusters()
    {
        MapProject map = new MapProject();
        Vector3Int offset;

        MapVoxelData[,,] cube = map.VoxelDictionaryToCube(map.voxelDictionary, out offset);

        // An empty dictionary gives an array with no elements and a zero offset.
        Assert.Empty(cube);
        Assert.Equal(Vector3Int.zero, offset);
        Assert.Empty(map.GenerateVoxelClusters(cube, offset));
    }

    [Theory]
    [InlineData("voxelType")]
    [InlineData("tilePosUpY")]
    [InlineData("tilePosRightX")]
    [InlineData("tileRotUp")]
    [InlineData("tileRotRight")]
    public void VoxelsDifferingInOneFieldAreNotEqual(string field)
    {
        // Every field gets a distinct value, so changing any single one of them is visible to
        // Equals.
        MapVoxelData source = new MapVoxelData(new Vector2Int(1, 2), new Vector2Int(3, 4), new Vector2Int(5, 6), new Vector2Int(7, 8), new Vector2Int(9, 10), new Vector2Int(11, 12), 1, 2, 3, 0, 1, 2, MapVoxelData.VoxelType.ThreeQuarter);
        MapVoxelData copy = new MapVoxelData(source);
        Assert.True(source.Equals(copy));

        FieldInfo info = typeof(MapVoxelData).GetField(field);
        // GetField finds only public fields; voxelType is set to Full and each byte field to 200,
        // and none of the source's values equal these.
        info.SetValue(copy, field == "voxelType" ? (object)MapVoxelData.VoxelType.Full : (object)(byte)200);

        Assert.False(source.Equals(copy));
    }
}

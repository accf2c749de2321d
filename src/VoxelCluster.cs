using UnityEngine;

/// <summary>
/// One box of identical voxels. startPos and endPos are the inclusive opposite corners, so a
/// single voxel has startPos equal to endPos.
/// </summary>
[System.Serializable]
public class VoxelCluster
{
    public VoxelData voxel;
    public Vector3Int startPos;
    public Vector3Int endPos;
}

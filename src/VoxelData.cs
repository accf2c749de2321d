using UnityEngine;

/// <summary>
/// One voxel of an item creator project. jointIndex is -1 when the voxel belongs to no joint.
/// defaultColorData is the colour a skin voxel returns to; it is null for plain voxels.
/// </summary>
[System.Serializable]
public class VoxelData
{
    /// <summary>
    /// Ordered from most to least editable: PaintOnly and None are compared with <= and >=.
    /// </summary>
    public enum EditPermissions
    {
        Full,
        PaintOnly,
        None
    }

    public Vector3Int pos;
    public ColorData colorData;
    public ColorData defaultColorData;
    public int boneIndex;
    public int jointIndex = -1;
    public bool isRobe;
    public EditPermissions editPermissions = EditPermissions.Full;

    public VoxelData()
    {
    }

    /// <summary>
    /// True for a skin voxel (not fully editable) that still shows its default colour.
    /// </summary>
    public bool IsDefaultVoxel()
    {
        return editPermissions != EditPermissions.Full && defaultColorData != null && colorData == defaultColorData;
    }

    /// <summary>
    /// Decides which voxels may share a merged face: the same paint, smoothness and glow, the same
    /// default (skin) state, bone, joint and robe flag. Position is not compared.
    /// </summary>
    public override bool Equals(object obj)
    {
        VoxelData voxel = obj as VoxelData;
        if (voxel == null)
        {
            return false;
        }
        return colorData == voxel.colorData
            && IsDefaultVoxel() == voxel.IsDefaultVoxel()
            && boneIndex == voxel.boneIndex
            && jointIndex == voxel.jointIndex
            && isRobe == voxel.isRobe;
    }

    public override int GetHashCode()
    {
        return ((colorData == null) ? 0 : colorData.GetHashCode()) ^ (boneIndex << 8) ^ (jointIndex << 16) ^ (isRobe ? 1 : 0);
    }
}

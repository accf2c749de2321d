/*
 * Describes one voxel: a shape type plus, for each of six faces, a tile position stored as two
 * bytes and a rotation stored as one byte. A voxel can be built with defaults, copied field by
 * field, or built from Vector2Int tile positions and int rotations that are narrowed to bytes.
 * Equals compares the type and all eighteen tile fields, so separate instances that look alike
 * count as equal, which is what lets GenerateVoxelClusters merge distinct objects into one box.
 */
using UnityEngine;

[System.Serializable]
public class MapVoxelData
{
	/// <summary>
	/// Backed by a byte, with Full as 0, so the zero value of this enum means Full rather than
	/// Empty.
	/// </summary>
	public enum VoxelType : byte
	{
		Full = 0,

		ThreeQuarter = 1,
		Half = 2,
		OneQuarter = 3,

		Empty = 4
	}

	// Voxel tile info
	public byte tilePosUpX = 0, tilePosUpY = 0;
	public byte tilePosDownX = 0, tilePosDownY = 0;
	public byte tilePosForwardX = 0, tilePosForwardY = 0;
	public byte tilePosBackX = 0, tilePosBackY = 0;
	public byte tilePosLeftX = 0, tilePosLeftY = 0;
	public byte tilePosRightX = 0, tilePosRightY = 0;

	public byte tileRotUp = 0;
	public byte tileRotDown = 0;
	public byte tileRotForward = 0;
	public byte tileRotBack = 0;
	public byte tileRotLeft = 0;
	public byte tileRotRight = 0;

	/// <summary>
	/// Set explicitly because the zero value of the type would be Full; a voxel made with the
	/// parameterless constructor is therefore Empty with every tile field 0.
	/// </summary>
	public VoxelType voxelType = VoxelType.Empty;

	public MapVoxelData()
	{
	}

	/// <summary>
	/// Copies all nineteen fields into a separate instance, so editing the copy does not touch the
	/// source, which SetVoxels may have stored at many positions. A null source throws.
	/// </summary>
	public MapVoxelData(MapVoxelData voxel)
	{
        voxelType = voxel.voxelType;

        tilePosUpX = voxel.tilePosUpX;
        tilePosUpY = voxel.tilePosUpY;
        tilePosDownX = voxel.tilePosDownX;
        tilePosDownY = voxel.tilePosDownY;
        tilePosForwardX = voxel.tilePosForwardX;
        tilePosForwardY = voxel.tilePosForwardY;
        tilePosBackX = voxel.tilePosBackX;
        tilePosBackY = voxel.tilePosBackY;
        tilePosLeftX = voxel.tilePosLeftX;
        tilePosLeftY = voxel.tilePosLeftY;
        tilePosRightX = voxel.tilePosRightX;
        tilePosRightY = voxel.tilePosRightY;

        tileRotUp = voxel.tileRotUp;
        tileRotDown = voxel.tileRotDown;
        tileRotForward = voxel.tileRotForward;
        tileRotBack = voxel.tileRotBack;
        tileRotLeft = voxel.tileRotLeft;
        tileRotRight = voxel.tileRotRight;
    }

	/// <summary>
	/// Each cast keeps only the low eight bits in an unchecked context, so a coordinate or rotation
	/// of 256 becomes 0 and -1 becomes 255.
	/// </summary>
	public MapVoxelData(Vector2Int tileUp, Vector2Int tileDown, Vector2Int tileForward, Vector2Int tileBack, Vector2Int tileLeft, Vector2Int tileRight, int rotUp, int rotDown, int rotForward, int rotBack, int rotLeft, int rotRight, VoxelType voxelType)
	{
		this.tilePosUpX = (byte)tileUp.x;
		this.tilePosUpY = (byte)tileUp.y;

        this.tilePosDownX = (byte)tileDown.x;
        this.tilePosDownY = (byte)tileDown.y;

        this.tilePosForwardX = (byte)tileForward.x;
        this.tilePosForwardY = (byte)tileForward.y;

        this.tilePosBackX = (byte)tileBack.x;
        this.tilePosBackY = (byte)tileBack.y;

        this.tilePosLeftX = (byte)tileLeft.x;
        this.tilePosLeftY = (byte)tileLeft.y;

        this.tilePosRightX = (byte)tileRight.x;
        this.tilePosRightY = (byte)tileRight.y;

        this.tileRotUp = (byte)rotUp;
        this.tileRotDown = (byte)rotDown;
        this.tileRotForward = (byte)rotForward;
        this.tileRotBack = (byte)rotBack;
        this.tileRotLeft = (byte)rotLeft;
        this.tileRotRight = (byte)rotRight;

        this.voxelType = voxelType;
    }

	/// <summary>
	/// Requires the exact same runtime type, so a derived instance never equals a base one. The
	/// fields are then compared one by one, and the method returns false at the first that differs.
	/// </summary>
	public override bool Equals(object obj)
	{
        if (obj == null || this.GetType() != obj.GetType())
        {
            return false;
        }
		MapVoxelData voxel = (MapVoxelData)obj;
		if (this.voxelType != voxel.voxelType)
		{
			return false;
		}
        if (this.tilePosUpX != voxel.tilePosUpX)
        {
            return false;
        }
        if (this.tilePosUpY != voxel.tilePosUpY)
        {
            return false;
        }
        if (this.tilePosDownX != voxel.tilePosDownX)
        {
            return false;
        }
        if (this.tilePosDownY != voxel.tilePosDownY)
        {
            return false;
        }
        if (this.tilePosForwardX != voxel.tilePosForwardX)
        {
            return false;
        }
        if (this.tilePosForwardY != voxel.tilePosForwardY)
        {
            return false;
        }
        if (this.tilePosBackX != voxel.tilePosBackX)
        {
            return false;
        }
        if (this.tilePosBackY != voxel.tilePosBackY)
        {
            return false;
        }
        if (this.tilePosLeftX != voxel.tilePosLeftX)
        {
            return false;
        }
        if (this.tilePosLeftY != voxel.tilePosLeftY)
        {
            return false;
        }
        if (this.tilePosRightX != voxel.tilePosRightX)
        {
            return false;
        }
        if (this.tilePosRightY != voxel.tilePosRightY)
        {
            return false;
        }
        if (this.tileRotUp != voxel.tileRotUp)
        {
            return false;
        }
        if (this.tileRotDown != voxel.tileRotDown)
        {
            return false;
        }
        if (this.tileRotForward != voxel.tileRotForward)
        {
            return false;
        }
        if (this.tileRotBack != voxel.tileRotBack)
        {
            return false;
        }
        if (this.tileRotLeft != voxel.tileRotLeft)
        {
            return false;
        }
        if (this.tileRotRight != voxel.tileRotRight)
        {
            return false;
        }

        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

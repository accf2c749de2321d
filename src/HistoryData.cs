using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One undo step of the item creator: a deep copy of what the edits change, that is the voxels of
/// every bone and layer, the stats, the traits and, for weapons, the weapon settings. Restoring
/// copies again, so a step can be restored any number of times.
/// </summary>
public class HistoryData
{
    public Dictionary<string, List<Dictionary<Vector3Int, VoxelData>>> voxelDictionaries;
    public Stats stats;
    public List<string> itemTraits;

    /// <summary>
    /// A copy of the weapon settings; null for armour projects.
    /// </summary>
    public WeaponProject weaponSettings;

    public HistoryData(ItemProject itemProject)
    {
        voxelDictionaries = CopyVoxelDictionaries(itemProject.voxelDictionaries);
        stats = new Stats(itemProject.stats, 1);
        itemTraits = new List<string>(itemProject.itemTraits);

        WeaponProject weaponProject = itemProject as WeaponProject;
        if (weaponProject != null)
        {
            weaponSettings = new WeaponProject();
            copyWeaponSettings(weaponProject, weaponSettings);
        }
    }

    /// <summary>
    /// Writes a copy of this step into the project. Fields the edits do not change, such as the
    /// name and workshop ID, are left as they are.
    /// </summary>
    public void Restore(ItemProject itemProject)
    {
        itemProject.voxelDictionaries = CopyVoxelDictionaries(voxelDictionaries);
        itemProject.stats = new Stats(stats, 1);
        itemProject.itemTraits = new List<string>(itemTraits);

        WeaponProject weaponProject = itemProject as WeaponProject;
        if (weaponProject != null)
        {
            copyWeaponSettings(weaponSettings, weaponProject);
        }
    }

    private static void copyWeaponSettings(WeaponProject from, WeaponProject to)
    {
        to.weaponType = from.weaponType;
        to.isTwoHanded = from.isTwoHanded;
        to.isRanged = from.isRanged;
        to.showWeaponTrail = from.showWeaponTrail;
        to.showProjectile = from.showProjectile;
        to.projectileType = from.projectileType;
        to.firingStyle = from.firingStyle;
        to.firingDirection = from.firingDirection;
        to.projectileColliderStartPos = from.projectileColliderStartPos;
        to.projectileColliderEndPos = from.projectileColliderEndPos;
        to.trailStartPos = from.trailStartPos;
        to.trailEndPos = from.trailEndPos;
        to.upperArmRDefaultRot = from.upperArmRDefaultRot;
        to.lowerArmRDefaultRot = from.lowerArmRDefaultRot;
        to.upperArmLDefaultRot = from.upperArmLDefaultRot;
        to.lowerArmLDefaultRot = from.lowerArmLDefaultRot;
        to.weaponDefaultRot = from.weaponDefaultRot;
        to.weaponMinRot = from.weaponMinRot;
        to.weaponMaxRot = from.weaponMaxRot;
    }

    public static Dictionary<string, List<Dictionary<Vector3Int, VoxelData>>> CopyVoxelDictionaries(Dictionary<string, List<Dictionary<Vector3Int, VoxelData>>> source)
    {
        Dictionary<string, List<Dictionary<Vector3Int, VoxelData>>> copy = new Dictionary<string, List<Dictionary<Vector3Int, VoxelData>>>();
        foreach (KeyValuePair<string, List<Dictionary<Vector3Int, VoxelData>>> bone in source)
        {
            List<Dictionary<Vector3Int, VoxelData>> layers = new List<Dictionary<Vector3Int, VoxelData>>();
            foreach (Dictionary<Vector3Int, VoxelData> layer in bone.Value)
            {
                Dictionary<Vector3Int, VoxelData> layerCopy = new Dictionary<Vector3Int, VoxelData>();
                foreach (KeyValuePair<Vector3Int, VoxelData> voxel in layer)
                {
                    layerCopy.Add(voxel.Key, CopyVoxel(voxel.Value, voxel.Key));
                }
                layers.Add(layerCopy);
            }
            copy.Add(bone.Key, layers);
        }
        return copy;
    }

    /// <summary>
    /// A copy of the voxel placed at pos, with its own ColorData instances.
    /// </summary>
    public static VoxelData CopyVoxel(VoxelData voxel, Vector3Int pos)
    {
        VoxelData copy = new VoxelData();
        copy.pos = pos;
        copy.colorData = copyColorData(voxel.colorData);
        copy.defaultColorData = copyColorData(voxel.defaultColorData);
        copy.boneIndex = voxel.boneIndex;
        copy.jointIndex = voxel.jointIndex;
        copy.isRobe = voxel.isRobe;
        copy.editPermissions = voxel.editPermissions;
        return copy;
    }

    private static ColorData copyColorData(ColorData colorData)
    {
        return (colorData == null) ? null : new ColorData(colorData.color, colorData.smoothness, colorData.glow);
    }
}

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

    // Weapon settings, only read for weapon projects.
    public ItemCreator.WeaponType weaponType;
    public bool isTwoHanded;
    public bool isRanged;
    public bool showWeaponTrail;
    public bool showProjectile;
    public ItemCreator.ProjectileType projectileType;
    public ItemCreator.FiringStyle firingStyle;
    public Vector3 firingDirection;
    public Vector3 projectileColliderStartPos;
    public Vector3 projectileColliderEndPos;
    public Vector3 trailStartPos;
    public Vector3 trailEndPos;
    public float upperArmRDefaultRot;
    public float lowerArmRDefaultRot;
    public float upperArmLDefaultRot;
    public float lowerArmLDefaultRot;
    public float weaponDefaultRot;
    public float weaponMinRot;
    public float weaponMaxRot;

    public HistoryData(ItemProject itemProject)
    {
        voxelDictionaries = CopyVoxelDictionaries(itemProject.voxelDictionaries);
        stats = new Stats(itemProject.stats, 1);
        itemTraits = new List<string>(itemProject.itemTraits);

        WeaponProject weaponProject = itemProject as WeaponProject;
        if (weaponProject != null)
        {
            weaponType = weaponProject.weaponType;
            isTwoHanded = weaponProject.isTwoHanded;
            isRanged = weaponProject.isRanged;
            showWeaponTrail = weaponProject.showWeaponTrail;
            showProjectile = weaponProject.showProjectile;
            projectileType = weaponProject.projectileType;
            firingStyle = weaponProject.firingStyle;
            firingDirection = weaponProject.firingDirection;
            projectileColliderStartPos = weaponProject.projectileColliderStartPos;
            projectileColliderEndPos = weaponProject.projectileColliderEndPos;
            trailStartPos = weaponProject.trailStartPos;
            trailEndPos = weaponProject.trailEndPos;
            upperArmRDefaultRot = weaponProject.upperArmRDefaultRot;
            lowerArmRDefaultRot = weaponProject.lowerArmRDefaultRot;
            upperArmLDefaultRot = weaponProject.upperArmLDefaultRot;
            lowerArmLDefaultRot = weaponProject.lowerArmLDefaultRot;
            weaponDefaultRot = weaponProject.weaponDefaultRot;
            weaponMinRot = weaponProject.weaponMinRot;
            weaponMaxRot = weaponProject.weaponMaxRot;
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
            weaponProject.weaponType = weaponType;
            weaponProject.isTwoHanded = isTwoHanded;
            weaponProject.isRanged = isRanged;
            weaponProject.showWeaponTrail = showWeaponTrail;
            weaponProject.showProjectile = showProjectile;
            weaponProject.projectileType = projectileType;
            weaponProject.firingStyle = firingStyle;
            weaponProject.firingDirection = firingDirection;
            weaponProject.projectileColliderStartPos = projectileColliderStartPos;
            weaponProject.projectileColliderEndPos = projectileColliderEndPos;
            weaponProject.trailStartPos = trailStartPos;
            weaponProject.trailEndPos = trailEndPos;
            weaponProject.upperArmRDefaultRot = upperArmRDefaultRot;
            weaponProject.lowerArmRDefaultRot = lowerArmRDefaultRot;
            weaponProject.upperArmLDefaultRot = upperArmLDefaultRot;
            weaponProject.lowerArmLDefaultRot = lowerArmLDefaultRot;
            weaponProject.weaponDefaultRot = weaponDefaultRot;
            weaponProject.weaponMinRot = weaponMinRot;
            weaponProject.weaponMaxRot = weaponMaxRot;
        }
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

using UnityEngine;

/// <summary>
/// The weapon settings edited in the item creator. The projectile collider is stored as the two
/// handle positions; the export turns them into a BoxColliderData.
/// </summary>
[System.Serializable]
public class WeaponProject : ItemProject
{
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

    public WeaponProject()
    {
    }
}

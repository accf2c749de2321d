using UnityEngine;

/// <summary>
/// Trail positions are relative to the Weapon_R bone; rotations are in degrees.
/// </summary>
[System.Serializable]
public class Weapon : Item
{
    public ItemCreator.WeaponType weaponType;
    public bool isTwoHanded;
    public bool isRanged;
    public bool showWeaponTrail;
    public bool showProjectile;
    public ItemCreator.ProjectileType projectileType;
    public ItemCreator.FiringStyle firingStyle;
    public Vector3 firingDirection;
    public Vector3 projectileCenter;
    public BoxColliderData projectileCollider;
    public Vector3 trailStartPos;
    public Vector3 trailEndPos;
    public float upperArmRDefaultRot;
    public float lowerArmRDefaultRot;
    public float upperArmLDefaultRot;
    public float lowerArmLDefaultRot;
    public float weaponDefaultRot;
    public float weaponMinRot;
    public float weaponMaxRot;

    public Weapon()
    {
    }
}

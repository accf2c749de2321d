/*
 * Serializable item statistics covering health, mass and melee and ranged values, saved through
 * Json.NET except the fields marked to be ignored. A second constructor builds a scaled copy of
 * another Stats. Current health is reset to maximum on construction and after deserialization.
 */
using UnityEngine;
using Rimply.Multithreading;
using System.Linq;
using Newtonsoft.Json;

[System.Serializable]
public class Stats
{
    public ItemCreator.ItemType itemType;

    public ItemCreator.WeaponType weaponType;
    [JsonIgnore]
    public bool isTwoHanded;
    [JsonIgnore]
    public bool isRanged;

    [JsonIgnore]
    public int curHealth;
    public int maxHealth = 50;

    public int mass = 20;

    public int meleeDamage = 20;

    public int rangedDamage = 20;
    public int firingKnockback = 40;
    public int projectileSpeed = 40;
    public float reloadTime = 2;

    public Stats()
    {
        curHealth = maxHealth;
    }

    /// <summary>
    /// curHealth is not saved, so a loaded item starts at its loaded maxHealth.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    private void onDeserialized(System.Runtime.Serialization.StreamingContext context)
    {
        curHealth = maxHealth;
    }

    /// <summary>
    /// Copies a source scaled by mult. maxHealth is multiplied by mult and projectileSpeed by
    /// max(1, mult / 2) in integer division, so mult 1 or 3 keeps the speed and mult 4 doubles it.
    /// curHealth starts full.
    /// </summary>
    public Stats(Stats statsSource, int mult)
    {
        itemType = statsSource.itemType;

        mass = statsSource.mass;
        maxHealth = statsSource.maxHealth * mult;

        meleeDamage = statsSource.meleeDamage;

        rangedDamage = statsSource.rangedDamage;
        firingKnockback = statsSource.firingKnockback;
        projectileSpeed = statsSource.projectileSpeed * Mathf.Max(1, mult / 2);
        reloadTime = statsSource.reloadTime;

        weaponType = statsSource.weaponType;
        isTwoHanded = statsSource.isTwoHanded;
        isRanged = statsSource.isRanged;

        curHealth = maxHealth;
    }

    public int GetMass()
    {
        return mass;
    }
    public void SetMass(int newMass)
    {
        mass = newMass;
    }

    public int GetMaxHealth()
    {
        return maxHealth;
    }
    public void SetMaxHealth(int newMaxHealth)
    {
        maxHealth = newMaxHealth;
    }

    public int GetCurHealth()
    {
        return curHealth;
    }
    public void SetCurHealth(int newCurHealth)
    {
        // Current health is clamped into 0..maxHealth, e.g. 70 with a maximum of 50 stores 50.
        // SetMaxHealth does not reclamp it.
        curHealth = Mathf.Clamp(newCurHealth, 0, maxHealth);
    }

    public int GetMeleeDamage()
    {
        return meleeDamage;
    }
    public void SetMeleeDamage(int newMeleeDamage)
    {
        meleeDamage = newMeleeDamage;
    }

    public ItemCreator.WeaponType GetWeaponType()
    {
        return weaponType;
    }

    public bool GetIsTwoHanded()
    {
        return isTwoHanded;
    }

    public bool GetIsRanged()
    {
        return isRanged;
    }
}

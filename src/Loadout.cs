/*
 * Serializable set of equipment names for one character: three armor slots, two hand weapons, skin
 * color and a thumbnail. The setters check each name against ItemDatabase dictionaries looked up
 * first by armatureName. An unknown armor name falls back to "No Armor" and an unknown weapon to
 * null. The weapon setters keep a two-handed weapon exclusive by clearing the other hand. Player,
 * team and size values are left out of JSON.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System;

[Serializable]
public class Loadout
{
    public string headArmor = "No Armor";
    public string upperBodyArmor = "No Armor";
    public string lowerBodyArmor = "No Armor";
    public string weaponR;
    public string weaponL;
    public string armatureName = "Human";
    public Color32 skinColor = new Color32( 255, 255, 255 , 255 );
    /// <summary>
    /// JsonIgnore keeps these runtime values out of saved data, so a deserialized loadout gets the
    /// defaults 1, 0 and 1.
    /// </summary>
    [JsonIgnore]
    public int playerNum = 1;
    [JsonIgnore]
    public int teamNum = 0;
    [JsonIgnore]
    public int sizeMult = 1;
    public string headArmorName;
    public string upperBodyArmorName;
    public string lowerBodyArmorName;
    public string weaponRName;
    public string weaponLName;
    public byte[] thumbnail;

    public Loadout() 
    {
        
    }

    /// <summary>
    /// Copies through the setters, so every item is checked again against this loadout's
    /// armatureName, which is still the default "Human" rather than the source's value. Display
    /// names, the armature, the player, team and size values, and the thumbnail are not copied.
    /// </summary>
    public Loadout( Loadout origLoadout )
    {
        SetHeadArmor( origLoadout.headArmor );
        SetUpperBodyArmor( origLoadout.upperBodyArmor );
        SetLowerBodyArmor( origLoadout.lowerBodyArmor );
        // The order matters: the right weapon is set first, so a non-null left weapon set next
        // would clear a two-handed right weapon.
        SetWeaponR( origLoadout.weaponR );
        SetWeaponL( origLoadout.weaponL );
        this.skinColor = origLoadout.skinColor; 
    }

    /// <summary>
    /// Empties every equipment slot back to the field initializer values; skin color, armature,
    /// display names and the thumbnail are kept.
    /// </summary>
    public void ClearEquipment()
    {
        headArmor = "No Armor";
        upperBodyArmor = "No Armor";
        lowerBodyArmor = "No Armor";
        weaponR = null;
        weaponL = null;
    }

    public string GetHeadArmor()
    {
        return headArmor;
    }
    public void SetHeadArmor( string headArmor )
    {
        // A null name is stored as it is; only a non-null name missing from this armature's armor
        // table becomes "No Armor".
        if( headArmor != null && !ItemDatabase.instance.armorDictionary[armatureName].ContainsKey(headArmor) )
        {
            this.headArmor = "No Armor";
        }
        else
        {
            this.headArmor = headArmor;
        }
    }

    public string GetUpperBodyArmor()
    {
        return upperBodyArmor;
    }
    public void SetUpperBodyArmor( string upperBodyArmor )
    {
        if(upperBodyArmor != null && !ItemDatabase.instance.armorDictionary[armatureName].ContainsKey(upperBodyArmor) )
        {
            this.upperBodyArmor = "No Armor";
        }
        else
        {
            this.upperBodyArmor = upperBodyArmor;
        }
    }

    public string GetLowerBodyArmor()
    {
        return lowerBodyArmor;
    }
    public void SetLowerBodyArmor( string lowerBodyArmor )
    {
        if( lowerBodyArmor != null && !ItemDatabase.instance.armorDictionary[armatureName].ContainsKey(lowerBodyArmor) )
        {
            this.lowerBodyArmor = "No Armor";
        }
        else
        {
            this.lowerBodyArmor = lowerBodyArmor;
        }
    }

    public string GetWeaponR()
    {
        return weaponR;
    }
    public void SetWeaponR( string weaponR )
    {
        // Default to null if the weapon isn't valid for this Armature.
        if( weaponR != null && !ItemDatabase.instance.weaponDictionary[armatureName].ContainsKey(weaponR) )
        {
            // Overwriting the parameter instead of the field lets the two-handed check below see
            // the corrected value.
            weaponR = null;
        }

        // If this weapon is two handed, clear the left hand slot.
        if( weaponR != null && ItemDatabase.instance.weaponDictionary[armatureName][weaponR].stats.isTwoHanded )
        {
            this.weaponL = null;
        }
        this.weaponR = weaponR;
    }

    public string GetWeaponL()
    {
        return weaponL;
    }
    public void SetWeaponL( string weaponL )
    {
        // Default to null if the weapon isn't valid for this Armature.
        if( weaponL != null && !ItemDatabase.instance.weaponDictionary[armatureName].ContainsKey(weaponL) )
        {
            weaponL = null;
        }

        // Clear right weapon if the weapon in the right slot is two handed.
        if( weaponL != null && weaponR != null && ItemDatabase.instance.weaponDictionary[armatureName][weaponR].stats.isTwoHanded )
        {
            this.weaponR = null;
        }
        
        this.weaponL = weaponL;
    }

}

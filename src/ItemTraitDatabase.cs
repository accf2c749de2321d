/*
 * Holds two lookup tables of named item traits, one for armor and one for weapons, each trait
 * carrying signed integer adjustments keyed by stat name. The first ItemTraitDatabase to wake
 * becomes the shared instance and survives scene loads; later ones destroy their own GameObject.
 * Awake does not fill the tables: they stay null until Initialize runs both loaders and then sets
 * initialized.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemTraitDatabase : MonoBehaviour {
	/// <summary>
	/// Set by the first Awake only; every later copy is destroyed, so this keeps pointing at the
	/// first one.
	/// </summary>
	public static ItemTraitDatabase instance;
	public Dictionary<string, ItemTrait> armorTraitDictionary;
	public Dictionary<string, ItemTrait> weaponTraitDictionary;
	/// <summary>
	/// False until Initialize has built both dictionaries; callers can check it before reading
	/// them.
	/// </summary>
	public bool initialized = false;
	
	void Awake() {
		// if the instance hasn't been set yet, set it to this instance
		// if it has been set, delete this instance
		if( instance == null ) {
			instance = this;
			DontDestroyOnLoad( gameObject );
		} else {
			Debug.LogWarning( "A second " + GetType() + " was instantiated. It has been destroyed." );
			// Destroying the whole GameObject also removes any other components on it.
			Destroy( gameObject );
		}
	}
	
	public void Initialize() {
		loadAllArmorTraitsToDictionary();
		loadAllWeaponTraitsToDictionary();
		
		initialized = true;
	}
	
	public void loadAllArmorTraitsToDictionary() {
		// A fresh dictionary replaces any earlier one, so calling this again rebuilds the table
		// instead of re-adding keys, which Dictionary.Add would reject with ArgumentException.
		armorTraitDictionary = new Dictionary<string, ItemTrait>();
		
		// default
		ItemTrait trait = new ItemTrait( "NoTrait" );
		armorTraitDictionary.Add( trait.name, trait );
		
		// material types
		trait = new ItemTrait( "Cloth" );
		trait.stats.Add( "Health", -40 );
		trait.stats.Add( "Mass", -40 );
		trait.stats.Add( "MeleeDamage", -40 );
		armorTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Leather" );
		trait.stats.Add( "Health", -20 );
		trait.stats.Add( "Mass", -20 );
		trait.stats.Add( "MeleeDamage", -20 );
		armorTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Steel" );
		trait.stats.Add( "Health", 40 );
		trait.stats.Add( "Mass", 40 );
		trait.stats.Add( "MeleeDamage", 40 );
		armorTraitDictionary.Add( trait.name, trait );
		
		// A trait lists only the stats it changes: Glass has no Mass key, so a lookup of Mass on
		// it finds no entry rather than zero.
		trait = new ItemTrait( "Glass" );
		trait.stats.Add( "Health", -80 );
		trait.stats.Add( "MeleeDamage", 100 );
		armorTraitDictionary.Add( trait.name, trait );
		
		// additions
		trait = new ItemTrait( "Studded" );
		trait.stats.Add( "Mass", 20 );
		trait.stats.Add( "MeleeDamage", 20 );
		armorTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Spiked" );
		trait.stats.Add( "Mass", 20 );
		trait.stats.Add( "MeleeDamage", 40 );
		armorTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Fitted" );
		trait.stats.Add( "Mass", -20 );
		armorTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Reinforced" );
		trait.stats.Add( "Health", 40 );
		trait.stats.Add( "Mass", 20 );
		armorTraitDictionary.Add( trait.name, trait );
	}
	
	public void loadAllWeaponTraitsToDictionary() {
		weaponTraitDictionary = new Dictionary<string, ItemTrait>();
	
		// default
		ItemTrait trait = new ItemTrait( "NoTrait" );
		weaponTraitDictionary.Add( trait.name, trait );
	
		// material types
		trait = new ItemTrait( "Wooden" );
		trait.stats.Add( "Mass", -40 );
		trait.stats.Add( "MeleeDamage", -40 );
		weaponTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Bronze" );
		trait.stats.Add( "Mass", 20 );
		trait.stats.Add( "MeleeDamage", 20 );
		weaponTraitDictionary.Add( trait.name, trait );
		
		// Steel, Reinforced and Glass appear in both tables with different values, which works
		// because armor and weapon traits never share a dictionary.
		trait = new ItemTrait( "Steel" );
		trait.stats.Add( "Mass", 40 );
		trait.stats.Add( "MeleeDamage", 40 );
		weaponTraitDictionary.Add( trait.name, trait );
		
		// additions
		trait = new ItemTrait( "Sharpened" );
		trait.stats.Add( "MeleeDamage", 10 );
		weaponTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Balanced" );
		trait.stats.Add( "Mass", -20 );
		weaponTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Reinforced" );
		trait.stats.Add( "Mass", 10 );
		trait.stats.Add( "MeleeDamage", 20 );
		weaponTraitDictionary.Add( trait.name, trait );
		
		// Repeating, Piercing and HeavyAmmo use RangedDamage, ReloadTime and ProjectileSpeed, stat
		// names the armor table never uses.
		trait = new ItemTrait( "Repeating" );
		trait.stats.Add( "RangedDamage", -40 );
		trait.stats.Add( "ReloadTime", -40 );
		weaponTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Concussive" );
		trait.stats.Add( "Mass", 60 );
		trait.stats.Add( "MeleeDamage", 40 );
		weaponTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Piercing" );
		trait.stats.Add( "RangedDamage", 60 );
		trait.stats.Add( "ProjectileSpeed", 40 );
		trait.stats.Add( "ReloadTime", 60 );
		weaponTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "HeavyAmmo" );
		trait.stats.Add( "RangedDamage", 100 );
		trait.stats.Add( "ReloadTime", 100 );
		weaponTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Hollow" );
		trait.stats.Add( "Mass", -20 );
		trait.stats.Add( "MeleeDamage", -20 );
		trait.stats.Add( "RangedDamage", -20 );
		weaponTraitDictionary.Add( trait.name, trait );
		
		trait = new ItemTrait( "Glass" );
		trait.stats.Add( "Mass", -20 );
		trait.stats.Add( "MeleeDamage", 20 );
		trait.stats.Add( "RangedDamage", -40 );
		weaponTraitDictionary.Add( trait.name, trait );
	}
}

/// <summary>
/// A named trait with its stat adjustments; stats starts empty, and each stat name may be added
/// once, since Dictionary.Add throws on a repeated key.
/// </summary>
public class ItemTrait {
	public string name;
	public Dictionary<string, int> stats;

	public ItemTrait( string name ) {
		this.name = name;
		stats = new Dictionary<string, int>();
	}
}

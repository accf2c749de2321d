/*
 * Saves the item being edited as an encoded JSON file, either on local disk or on the Steam
 * Workshop, and loads items, item projects and loadouts back from such files. export is a
 * coroutine. It rebuilds each bone's mesh data and fills an Armor or Weapon from the current
 * project. It captures thumbnails, reading curThumbnail after each generateThumbnail run, then
 * serializes with custom converters and passes the text through ed. Finally it either writes the
 * file and re-imports it into ItemDatabase, or stages a folder and calls uploadToSteamWorkshop.
 * The upload moves forward through Steam call results, whose handlers set workshopUploadState;
 * export polls that state every frame until it reads success or failure. The Import methods run
 * the same steps in reverse: read the text, apply ed, deserialize with matching converters, then
 * set uniqueName and the unlock flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using InControl;
using TMPro;
using Steamworks;

public partial class ItemCreator : MonoBehaviour
{
    /// <summary>
    /// Coroutine that must be started with StartCoroutine, because it waits on thumbnail coroutines
    /// and on the upload state. With exportToSteamWorkshop false it writes a local file and
    /// refreshes ItemDatabase. With it true it stages a content folder plus preview image and waits
    /// for the Workshop upload to finish.
    /// </summary>
    IEnumerator export(bool exportToSteamWorkshop = false)
    {
        // EXPORT PROCEDURE
        // -----------------
        // 1. DETERMINE ITEM TYPE: (ARMOR OR WEAPON)
        // 2. DETERMINE USER INPUT
        // 3. INSTANTIATE ARMOR, WEAPON INSTANCE
        // 4. SERIALIZE DATA AND ADD TO THE TYPE
        // 5. EXPORT TO DIRECTORY
        // -----------------

        // CREATE essential datas.
        string extension = null;
        string filePath = null;
        Item item = null;

        // The official-item toggle selects plain .json under Resources/Items, chosen by project
        // type. Otherwise the file goes under directoryCustom with an fh2a or fh2w extension,
        // chosen by curItemType. Example: armatureName "Human", filename "Helm", custom armor
        // gives directoryCustom + "Human/Armor/Helm.fh2a".
        if ((GameObject.Find("UI").transform.Find("Canvas/DebugMode_Toggle/OfficialItem_Toggle")).GetComponent<Toggle>().isOn)
        {
            // In the official branch the runtime type of itemProject picks armor or weapon; in the
            // custom branch curItemType does. If neither matches, item stays null.
            if (itemProject.GetType() == typeof(ArmorProject))
            {
                filePath = Application.dataPath + "/Resources/Items/" + armatureName + "/Armor/" + filename + ".json";
                item = new Armor();
            }
            else if (itemProject.GetType() == typeof(WeaponProject))
            {
                filePath = Application.dataPath + "/Resources/Items/" + armatureName + "/Weapon/" + filename + ".json";
                item = new Weapon();
            }
        }
        else
        {
            if (curItemType == ItemType.Armor)
            {
                extension = "fh2a";
                filePath = directoryCustom + armatureName + "/" + curItemType.ToString() + "/" + filename + "." + extension;
                item = new Armor();
            }
            else if (curItemType == ItemType.Weapon)
            {
                extension = "fh2w";
                filePath = directoryCustom + armatureName + "/" + curItemType.ToString() + "/" + filename + "." + extension;
                item = new Weapon();
            }
        }

        // metaData
        for (int i = 0; i < bones.Length; i++)
        {
            // Fills meshDatas for every bone before the array is attached to the item below, so
            // the exported mesh matches the current edit state.
            generateMesh(i, !debugMode, meshDatas, true);
        }
        item.itemName = filename;
        // When Steam is not initialized the creator ID is an empty string. A custom item exported
        // that way gets the key "name|" when imported.
        item.creatorID = (SteamManager.Initialized) ? SteamUser.GetSteamID().ToString() : "";
        item.armatureName = armatureName;
        item.meshData = meshDatas;
        item.stats = itemProject.stats;
        item.itemTraits = itemProject.itemTraits;
        // Bone names are collected in the same index order as the bones array that generateMesh
        // was driven by, so names and mesh entries share indices.
        string[] boneNames = new string[bones.Length];
        for (int i = 0; i < bones.Length; i++)
        {
            boneNames[i] = bones[i].name;
        }
        item.boneNames = boneNames;

        // Thumbnail
        item.thumbnails = new List<byte[]>();

        // ADD according to decision
        item.stats.itemType = curItemType;
        // Armor gets a second mesh array, built with the last generateMesh flag false, when debug
        // mode is off. It also gets three thumbnails in the order Head, UpperBody, LowerBody.
        // Import relies on that order for official Human armor, where isUnlocked entries map to
        // the head, upper body and lower body unlock lists.
        if (curItemType == ItemType.Armor)
        {
            if (debugMode == false) // Armor + Skin
            {
                MeshData[] newMeshDataCollection = new MeshData[bones.Length];
                for (int i = 0; i < bones.Length; i++)
                {// Update vertices before export.
                    generateMesh(i, false, newMeshDataCollection, false);
                }

                ((Armor)item).meshDataArmorWithSkin = newMeshDataCollection;
            }

            // Thumbnails
            BoneControl.BoneType boneType = BoneControl.BoneType.Head;
            // Each yield waits for the thumbnail coroutine to finish before curThumbnail is read.
            // Without the wait, the previous image would be added again.
            yield return StartCoroutine(this.generateThumbnail(boneType, false));
            item.thumbnails.Add(curThumbnail);

            boneType = BoneControl.BoneType.UpperBody;
            yield return StartCoroutine(this.generateThumbnail(boneType, false));
            item.thumbnails.Add(curThumbnail);

            boneType = BoneControl.BoneType.LowerBody;
            yield return StartCoroutine(this.generateThumbnail(boneType, false));
            item.thumbnails.Add(curThumbnail);
        }
        else if (curItemType == ItemType.Weapon)
        {
            WeaponProject curWeaponProject = (WeaponProject)itemProject;
            Weapon weapon = (Weapon)item;
            weapon.weaponType = curWeaponProject.weaponType;
            weapon.isTwoHanded = curWeaponProject.isTwoHanded;
            weapon.isRanged = curWeaponProject.isRanged;
            weapon.showWeaponTrail = curWeaponProject.showWeaponTrail;
            if (weapon.isRanged)
            {
                weapon.projectileType = curWeaponProject.projectileType;
                weapon.firingStyle = curWeaponProject.firingStyle;
                weapon.firingDirection = curWeaponProject.firingDirection;
                weapon.showProjectile = curWeaponProject.showProjectile;
                // Requires an entry in meshes named exactly "Projectile" with a
                // SkinnedMeshRenderer. Its world-space bounds center is stored.
                weapon.projectileCenter = Array.Find(meshes, x => x.name == "Projectile").GetComponent<SkinnedMeshRenderer>().bounds.center;
                weapon.projectileCollider = generateProjectileCollider(curWeaponProject);
            }
            // Trail points are stored relative to the Weapon_R bone's world position. Example:
            // trailStartPos (1, 2, 0) with Weapon_R at (0.5, 1, 0) stores (0.5, 1, 0).
            weapon.trailStartPos = curWeaponProject.trailStartPos - transform.Find("Character/Human/Armature/Chest/UpperArm_R/LowerArm_R/Weapon_R").position;
            weapon.trailEndPos = curWeaponProject.trailEndPos - transform.Find("Character/Human/Armature/Chest/UpperArm_R/LowerArm_R/Weapon_R").position;
            weapon.upperArmRDefaultRot = curWeaponProject.upperArmRDefaultRot;
            weapon.lowerArmRDefaultRot = curWeaponProject.lowerArmRDefaultRot;
            weapon.upperArmLDefaultRot = curWeaponProject.upperArmLDefaultRot;
            weapon.lowerArmLDefaultRot = curWeaponProject.lowerArmLDefaultRot;
            weapon.weaponDefaultRot = curWeaponProject.weaponDefaultRot;
            weapon.weaponMinRot = curWeaponProject.weaponMinRot;
            weapon.weaponMaxRot = curWeaponProject.weaponMaxRot;
            BoneControl.BoneType boneType = BoneControl.BoneType.Weapon;
            yield return StartCoroutine(this.generateThumbnail(boneType, false));
            item.thumbnails.Add(curThumbnail);
            // weapon is the same object as item, so this assignment keeps the reference unchanged.
            item = weapon;
        }

        // Serializing class and exporting
        JsonSerializerSettings settings = new JsonSerializerSettings();
        // Converters for the Unity value types and lists found in the item. Import and
        // ImportFromWorkshop register the same six so the file reads back with the same shapes.
        settings.Converters.Add(new Vector3JsonConverter());
        settings.Converters.Add(new Vector2ListJsonConverter());
        settings.Converters.Add(new Vector3ListJsonConverter());
        settings.Converters.Add(new Color32ListJsonConverter());
        settings.Converters.Add(new BoneWeightListJsonConverter());
        settings.Converters.Add(new BoxColliderDataListJsonConverter());
        // Members that would loop back to an object already being serialized are skipped instead
        // of raising an error.
        settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
        string output = JsonConvert.SerializeObject(item, settings);
        // The encoded text, not the raw JSON, is what gets written to disk or uploaded.
        output = ed(output);

        if (exportToSteamWorkshop)
        {
            if (SteamManager.Initialized)
            {
                // The staging folder is wiped and rebuilt so only this item's file ends up in
                // content/. One frame passes between the delete and the recreate.
                if (Directory.Exists(workshopUploadDirectory))
                {
                    Directory.Delete(workshopUploadDirectory, true);
                }
                yield return null;

                Directory.CreateDirectory(workshopUploadDirectory);
                Directory.CreateDirectory(workshopUploadDirectory + "content/");

                // The content file takes the same name and extension as a local custom export.
                filePath = workshopUploadDirectory + "content/" + filename + "." + extension;
                File.WriteAllText(filePath, output);

                // Generate preview image
                for (int i = 0; i < bones.Length; i++)
                {
                    // The meshes are regenerated with the second flag false for the preview
                    // capture. After the upload they are regenerated with it true.
                    generateMesh(i, false, meshDatas, true);
                }
                yield return null;
                if (itemProject.GetType() == typeof(ArmorProject))
                {
                    // The armor preview uses BoneType.Other with the second argument true; the
                    // weapon preview uses BoneType.Weapon.
                    yield return StartCoroutine(generateThumbnail(BoneControl.BoneType.Other, true));
                }
                else if (itemProject.GetType() == typeof(WeaponProject))
                {
                    yield return StartCoroutine(generateThumbnail(BoneControl.BoneType.Weapon, false));
                }
                // The raw bytes in curThumbnail become preview.png. updateWorkshopItem points
                // SetItemPreview at this file, so it must exist before the upload starts.
                FileStream stream = File.Open(workshopUploadDirectory + "preview.png", FileMode.Create);
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(curThumbnail);
                stream.Close();

                // Returns as soon as the Steam request is issued; progress arrives later through
                // OnCreateItemResult and OnSubmitItemUpdateResult.
                uploadToSteamWorkshop();

                // Checked once per frame. The callbacks set UploadFailed on any failure and
                // UploadSuccessful on success, and either one ends the wait.
                while (workshopUploadState != WorkshopUploadState.UploadSuccessful && workshopUploadState != WorkshopUploadState.UploadFailed)
                {
                    yield return null;
                }
                // The staging folder is removed whatever the outcome.
                Directory.Delete(workshopUploadDirectory, true);

                if (workshopUploadState == WorkshopUploadState.UploadSuccessful)
                {
                    // By this point OnSubmitItemUpdateResult has stored the published ID in
                    // itemProject.workshopID, so the saved project carries it.
                    yield return StartCoroutine(save(true)); // Save project and update
                    print("Item exported to Steam Workshop! Filename: " + item.itemName + ", CreatorID: " + item.creatorID + ", WorkshopID: " + itemProject.workshopID);
                }
                else
                {
                    Debug.LogError("Failed to export item to Steam Workshop! Filename: " + item.itemName + ", CreatorID: " + item.creatorID + ", WorkshopID: " + itemProject.workshopID);
                }

                // Regenerates the meshes with the second flag true after the preview pass.
                for (int i = 0; i < bones.Length; i++)
                {
                    generateMesh(i, true, meshDatas, true);
                }
                yield return null;
            }
            else
            {
                print("SteamManager not initialized.");
            }
        }
        else
        {
            // Creating File
            if (File.Exists(filePath)) File.Delete(filePath);
            // Any earlier file at the same path is removed first, then the encoded text is
            // written.
            File.WriteAllText(filePath, output);

            // Load Item
            if ((GameObject.Find("UI").transform.Find("Canvas/DebugMode_Toggle/OfficialItem_Toggle")).GetComponent<Toggle>().isOn)
            {
                // For official items the still-encoded output is passed in as preloaded text, so
                // Import does not read the file. Import runs ed again, and because ed is its own
                // inverse this restores the JSON. Passing preloaded text also marks the item as
                // official.
                item = Import(armatureName, filename, curItemType, output);
            }
            else
            {
                // Custom items are read back from the directoryCustom path just written.
                item = Import(armatureName, filename, curItemType);
            }
            // The key Import gave the item: the name alone for official items, otherwise name plus
            // "|" plus creatorID, even when the creatorID is empty.
            string uniqueName = item.uniqueName;
            // The armor or weapon map for armatureName must already exist, or the indexer throws.
            // An existing entry with the same uniqueName is replaced, so exporting again
            // overwrites rather than duplicates.
            if (item.GetType() == typeof(Armor))
            {
                if (ItemDatabase.instance.armorDictionary[armatureName].ContainsKey(uniqueName))
                {
                    ItemDatabase.instance.armorDictionary[armatureName][uniqueName] = (Armor)item;
                }
                else
                {
                    ItemDatabase.instance.armorDictionary[armatureName].Add(uniqueName, (Armor)item);
                }
            }
            else if (item.GetType() == typeof(Weapon))
            {
                if (ItemDatabase.instance.weaponDictionary[armatureName].ContainsKey(uniqueName))
                {
                    ItemDatabase.instance.weaponDictionary[armatureName][uniqueName] = (Weapon)item;
                }
                else
                {
                    ItemDatabase.instance.weaponDictionary[armatureName].Add(uniqueName, (Weapon)item);
                }
            }
            print("Item exported locally! Filename: " + item.itemName + ", CreatorID: " + item.creatorID);

            // One frame passes before the popup toggle is called.
            yield return null;
            ToggleExportItemPopup();
        }
    }
    /// <summary>
    /// Loads an armor (fh2a) or weapon (fh2w) from directoryCustom, or from preloadedJsonString
    /// when given. Non-null preloaded text marks the result as official. Any failure is logged and
    /// returns null, so callers must check for null.
    /// </summary>
    public static Item Import(string armatureName, string itemName, ItemType itemType, string preloadedJsonString = null)
    {
        // directoryCustom is filled in on first use, so a static call made before any ItemCreator
        // has set it up still builds a path.
        if (ItemCreator.directoryCustom == null)
        {
            InitializeDirectory();
        }

        // Decide file extension type
        string extension = (itemType == ItemType.Armor) ? "fh2a" : "fh2w";

        // With preloaded JSON no path is built and filePath stays null, so the branch below relies
        // only on preloadedJsonString.
        string filePath = preloadedJsonString == null ? ItemCreator.directoryCustom + armatureName + "/" + itemType.ToString() + "/" + itemName + "." + extension : null;
        Item outputItem = null;
        if (preloadedJsonString != null || File.Exists(filePath))
        {
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.Converters.Add(new Vector3JsonConverter());
                settings.Converters.Add(new Vector2ListJsonConverter());
                settings.Converters.Add(new Vector3ListJsonConverter());
                settings.Converters.Add(new Color32ListJsonConverter());
                settings.Converters.Add(new BoneWeightListJsonConverter());
                settings.Converters.Add(new BoxColliderDataListJsonConverter());
                settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                string jsonString = (preloadedJsonString != null) ? preloadedJsonString : File.ReadAllText(filePath);
                // Reverses the encoding applied by export.
                jsonString = ed(jsonString);

                if (extension == "fh2a")
                {
                    outputItem = JsonConvert.DeserializeObject<Armor>(jsonString, settings);
                }
                else if (extension == "fh2w")
                {
                    outputItem = JsonConvert.DeserializeObject<Weapon>(jsonString, settings);
                }

                // Files without traits get two "No Trait" entries.
                if (outputItem.itemTraits == null)
                {
                    Dictionary<string, ItemTrait> dict = (itemType == ItemType.Armor) ? ItemTraitDatabase.instance.armorTraitDictionary : ItemTraitDatabase.instance.weaponTraitDictionary;
                    outputItem.itemTraits = new List<string> { "No Trait", "No Trait" };
                }

                outputItem.isOfficialItem = (preloadedJsonString != null);
                // Example: itemName "Helm" and creatorID "123" give "Helm|123"; the official item
                // "Helm" gives "Helm". Official and custom items with the same name therefore get
                // different keys.
                outputItem.uniqueName = outputItem.itemName + ((outputItem.isOfficialItem == true) ? "" : "|" + outputItem.creatorID);

                // Weapon stats are overwritten from the weapon's own fields, so stats match the
                // type, hand count and ranged flag in the file.
                if (itemType == ItemType.Weapon)
                {
                    Weapon weapon = (Weapon)outputItem;
                    outputItem.stats.itemType = ItemType.Weapon;
                    outputItem.stats.weaponType = weapon.weaponType;
                    outputItem.stats.isTwoHanded = weapon.isTwoHanded;
                    outputItem.stats.isRanged = weapon.isRanged;
                }

                // Official Human armor gets three flags, in head, upper body, lower body order,
                // from the game progress lists. A weapon gets one flag, from the 2H or 1H list.
                // Every other item gets one true per thumbnail, which is three for armor and one
                // for a weapon, matching export. isUnlocked must already be a list after
                // deserialization for Add to work.
                if (outputItem.isOfficialItem && armatureName == "Human")
                {
                    if (itemType == ItemType.Armor)
                    {
                        outputItem.isUnlocked.Add(GameProgressControl.gameProgress.unlockedHeadArmor.Contains(itemName));
                        outputItem.isUnlocked.Add(GameProgressControl.gameProgress.unlockedUpperBodyArmor.Contains(itemName));
                        outputItem.isUnlocked.Add(GameProgressControl.gameProgress.unlockedLowerBodyArmor.Contains(itemName));
                    }
                    else if (((Weapon)outputItem).isTwoHanded == true)
                    {
                        outputItem.isUnlocked.Add(GameProgressControl.gameProgress.unlockedWeapons2H.Contains(itemName));
                    }
                    else
                    {
                        outputItem.isUnlocked.Add(GameProgressControl.gameProgress.unlockedWeapons1H.Contains(itemName));
                    }
                }
                else
                {
                    for (int i = 0; i < outputItem.thumbnails.Count; i++)
                    {
                        outputItem.isUnlocked.Add(true);
                    }
                }
            }
            catch (Exception e)
            {
                // filePath is null when preloaded text was used, so only the exception text
                // identifies the failure then.
                Debug.LogError(filePath);
                Debug.LogError(e.ToString());
                return null;
            }
        }
        else
        {
            Debug.LogError("ERROR! File not found: " + filePath);
            return null;
        }

        return outputItem; // Return Item
    }
    /// <summary>
    /// Loads a downloaded Workshop item from its folder by taking the first file whose name matches
    /// "*.fh2?". The extension picks the type: ".fh2a" gives Armor and anything else gives Weapon.
    /// </summary>
    public static Item ImportFromWorkshop(string folderPath, string workshopItemID)
    {
        if (ItemCreator.directoryCustom == null)
        {
            InitializeDirectory();
        }

        string filePath = Directory.GetFiles(folderPath, "*.fh2?", SearchOption.TopDirectoryOnly)[0];
        ItemType itemType = ((Path.GetExtension(filePath) == ".fh2a") ? ItemType.Armor : ItemType.Weapon);

        Item outputItem = null;
        if (File.Exists(filePath))
        {
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.Converters.Add(new Vector3JsonConverter());
                settings.Converters.Add(new Vector2ListJsonConverter());
                settings.Converters.Add(new Vector3ListJsonConverter());
                settings.Converters.Add(new Color32ListJsonConverter());
                settings.Converters.Add(new BoneWeightListJsonConverter());
                settings.Converters.Add(new BoxColliderDataListJsonConverter());
                settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                string jsonString = File.ReadAllText(filePath);
                jsonString = ed(jsonString);

                if (itemType == ItemType.Armor)
                {
                    outputItem = JsonConvert.DeserializeObject<Armor>(jsonString, settings);
                }
                else if (itemType == ItemType.Weapon)
                {
                    outputItem = JsonConvert.DeserializeObject<Weapon>(jsonString, settings);
                }

                if (outputItem.itemTraits == null)
                {
                    Dictionary<string, ItemTrait> dict = (itemType == ItemType.Armor) ? ItemTraitDatabase.instance.armorTraitDictionary : ItemTraitDatabase.instance.weaponTraitDictionary;
                    outputItem.itemTraits = new List<string> { "No Trait", "No Trait" };
                }

                outputItem.isOfficialItem = false;
                outputItem.isWorkshopItem = true;
                outputItem.workshopID = workshopItemID;
                // Workshop items are keyed by the Workshop ID alone, apart from local
                // "name|creator" keys. They are always custom and fully unlocked.
                outputItem.uniqueName = workshopItemID;

                if (itemType == ItemType.Weapon)
                {
                    Weapon weapon = (Weapon)outputItem;
                    outputItem.stats.itemType = ItemType.Weapon;
                    outputItem.stats.weaponType = weapon.weaponType;
                    outputItem.stats.isTwoHanded = weapon.isTwoHanded;
                    outputItem.stats.isRanged = weapon.isRanged;
                }

                // One true per thumbnail, the same count as for local custom items.
                for (int i = 0; i < outputItem.thumbnails.Count; i++)
                {
                    outputItem.isUnlocked.Add(true);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(filePath);
                Debug.LogError(e.ToString());
                return null;
            }
        }
        else
        {
            Debug.LogError("ERROR! File not found: " + filePath);
            return null;
        }

        return outputItem; // Return Item
    }
    /// <summary>
    /// Loads an armor (fh2ap) or weapon (fh2wp) project with itemProjectSerializerSettings. Unlike
    /// Import it does not set up directoryCustom, so that must already be set when no preloaded
    /// text is given.
    /// </summary>
    public static ItemProject ImportItemProject(string armatureName, string itemProjectName, ItemType itemType, string preloadedJsonString = null)
    {
        // Decide file extension type
        string extension = (itemType == ItemType.Armor) ? "fh2ap" : "fh2wp";
        string filePath = preloadedJsonString == null ? ItemCreator.directoryCustom + armatureName + "/" + itemType.ToString() + "/" + itemProjectName + "." + extension : null;
        ItemProject outputItemProject = null;
        if (preloadedJsonString != null || File.Exists(filePath))
        {
            try
            {
                JsonSerializerSettings settings = itemProjectSerializerSettings();
                string jsonString = (preloadedJsonString == null) ? File.ReadAllText(filePath) : preloadedJsonString;
                jsonString = ed(jsonString);

                if (extension == "fh2ap")
                {
                    outputItemProject = JsonConvert.DeserializeObject<ArmorProject>(jsonString, settings);
                }
                else if (extension == "fh2wp")
                {
                    outputItemProject = JsonConvert.DeserializeObject<WeaponProject>(jsonString, settings);
                }

                outputItemProject.isOfficialItemProject = (preloadedJsonString != null);
                // Uses the same key rule as Import: the name alone for official projects,
                // otherwise name, "|" and creatorID.
                outputItemProject.uniqueName = outputItemProject.itemName + ((outputItemProject.isOfficialItemProject == true) ? "" : "|" + outputItemProject.creatorID);

                // Projects hold one unlock flag. For official Human armor it is true only when all
                // three part lists contain the name. This test reads armatureName from the file,
                // where Import uses its parameter.
                if (outputItemProject.isOfficialItemProject && outputItemProject.armatureName == "Human")
                {
                    if (itemType == ItemType.Armor)
                    {
                        outputItemProject.isUnlocked = GameProgressControl.gameProgress.unlockedHeadArmor.Contains(itemProjectName) && GameProgressControl.gameProgress.unlockedUpperBodyArmor.Contains(itemProjectName) && GameProgressControl.gameProgress.unlockedLowerBodyArmor.Contains(itemProjectName);
                    }
                    else if (((WeaponProject)outputItemProject).isTwoHanded == true)
                    {
                        outputItemProject.isUnlocked = GameProgressControl.gameProgress.unlockedWeapons2H.Contains(itemProjectName);
                    }
                    else
                    {
                        outputItemProject.isUnlocked = GameProgressControl.gameProgress.unlockedWeapons1H.Contains(itemProjectName);
                    }
                }
                else
                {
                    outputItemProject.isUnlocked = true;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Failed loading item project: " + armatureName + "/" + itemProjectName + "." + extension);
                Debug.LogError(e.ToString());
                return null;
            }
        }
        else
        {
            Debug.LogError("ERROR! File not found: " + filePath);
            return null;
        }

        return outputItemProject; // Return Item
    }
    /// <summary>
    /// XORs every character with the key character at the same index modulo the key length.
    /// Example: with a four-character key, index 5 uses k[1]. Applying it twice returns the input,
    /// so the same method encodes on export and decodes on import. Output length equals input
    /// length.
    /// </summary>
    public static string ed(string input)
    {
        char[] output = new char[input.Length];
        for (int i = 0; i < output.Length; i++)
        {
            output[i] = (char)(input[i] ^ k[i % k.Length]);
        }
        return new string(output);
    }
    /// <summary>
    /// Reads a loadout from loadoutDirectory with a caller-given extension, decodes it with ed, and
    /// deserializes it without the item converters. Missing or unreadable files are logged and
    /// return null.
    /// </summary>
    public static Loadout ImportLoadout(string armatureName, string loadoutName, string extension)
    {
        string filePath = ItemDatabase.loadoutDirectory + armatureName + "/" + loadoutName + "." + extension;
        Loadout outputLoadout = null;
        if (File.Exists(filePath))
        {
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                outputLoadout = JsonConvert.DeserializeObject<Loadout>((ed(File.ReadAllText(filePath))), settings);
            }
            catch (Exception e)
            {
                Debug.LogError(filePath);
                Debug.LogError(e.ToString());
                return null;
            }
        }
        else
        {
            Debug.LogError("ERROR! File not found: " + filePath);
            return null;
        }

        return outputLoadout; // Return Loadout
    }
    public void OpenWorkshopTermsOfService()
    {
        // Does nothing when Steam is not initialized.
        if (SteamManager.Initialized)
        {
            SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/workshoplegalagreement");
        }
    }
    /// <summary>
    /// Sets the upload popup's title, message and close button from workshopUploadState. During
    /// creating or uploading the close button is disabled. On failure errorCode fills the message.
    /// States not listed leave the popup as it was.
    /// </summary>
    void updateUploadProgressPopup(string errorCode = null)
    {
        GameObject uploadProgressPopup = GameObject.Find("UI/Canvas/UploadProgress_Popup");
        if (workshopUploadState == WorkshopUploadState.CreatingItem || workshopUploadState == WorkshopUploadState.UploadingItem)
        {
            toggleCanvasGroup((uploadProgressPopup.transform.Find("Title/Message/Close_Button")).GetComponent<CanvasGroup>(), false);
            (uploadProgressPopup.transform.Find("Title/Text")).GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Title_Uploading>");
            (uploadProgressPopup.transform.Find("Title/Message/Text")).GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Message_Uploading>");
        }
        else if (workshopUploadState == WorkshopUploadState.CreationFailed || workshopUploadState == WorkshopUploadState.UploadFailed)
        {
            toggleCanvasGroup((uploadProgressPopup.transform.Find("Title/Message/Close_Button")).GetComponent<CanvasGroup>(), true);
            (uploadProgressPopup.transform.Find("Title/Text")).GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Title_UploadFailed>");
            (uploadProgressPopup.transform.Find("Title/Message/Text")).GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Message_UploadFailed>", new string[] { errorCode });
        }
        else if (workshopUploadState == WorkshopUploadState.UploadSuccessful)
        {
            toggleCanvasGroup((uploadProgressPopup.transform.Find("Title/Message/Close_Button")).GetComponent<CanvasGroup>(), true);
            (uploadProgressPopup.transform.Find("Title/Text")).GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Title_UploadSuccessful>");
            (uploadProgressPopup.transform.Find("Title/Message/Text")).GetComponent<UIObjectData>().SetLabelKey("<ItemCreator_UploadProgressPopup_Message_UploadSuccessful>");
        }
    }
    /// <summary>
    /// A workshopID of 0 means the project has no Workshop item yet, so one is created first and
    /// its result is awaited through m_CreateItemResult. Otherwise the existing item is updated
    /// directly.
    /// </summary>
    void uploadToSteamWorkshop()
    {
        if (SteamManager.Initialized)
        {
            workshopUploadState = WorkshopUploadState.CreatingItem;
            updateUploadProgressPopup();
            if (itemProject.workshopID == 0UL)
            {
                SteamAPICall_t m_SteamAPICall = SteamUGC.CreateItem(SteamManager.appID, EWorkshopFileType.k_EWorkshopFileTypeFirst);
                m_CreateItemResult.Set(m_SteamAPICall);
            }
            else
            {
                updateWorkshopItem(new PublishedFileId_t(itemProject.workshopID));
            }
        }
        else
        {
            Debug.LogError("Could not export item to Steam Workshop because SteamManager is not initialized.");
        }
    }
    /// <summary>
    /// Fills an update with the title, public visibility, a tag from curItemType, and the staged
    /// preview and content folder. It sets UploadingItem and submits, and the result is awaited
    /// through m_SubmitItemUpdateResult. The staging files must stay in place until that result
    /// arrives.
    /// </summary>
    void updateWorkshopItem(PublishedFileId_t publishedFileID)
    {
        UGCUpdateHandle_t updateHandle = SteamUGC.StartItemUpdate(SteamManager.appID, publishedFileID);
        SteamUGC.SetItemUpdateLanguage(updateHandle, "english");
        SteamUGC.SetItemTitle(updateHandle, filename);
        SteamUGC.SetItemVisibility(updateHandle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
        SteamUGC.SetItemTags(updateHandle, new string[1] { curItemType.ToString() });
        SteamUGC.SetItemPreview(updateHandle, workshopUploadDirectory + "preview.png");
        SteamUGC.SetItemContent(updateHandle, workshopUploadDirectory + "content/");
        workshopUploadState = WorkshopUploadState.UploadingItem;
        SteamAPICall_t m_SteamAPICall = SteamUGC.SubmitItemUpdate(updateHandle, null);
        m_SubmitItemUpdateResult.Set(m_SteamAPICall);
    }
    void OnCreateItemResult(CreateItemResult_t pCallback, bool bIOFailure)
    {
        // A required legal agreement or a failed result sets UploadFailed, which ends the wait
        // loop in export. On success the new ID goes straight into an update, and nothing is
        // stored in workshopID until the submit succeeds.
        if (pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement)
        {
            workshopUploadState = WorkshopUploadState.UploadFailed;
            updateUploadProgressPopup(pCallback.m_eResult.ToString());
            Debug.LogWarning("User needs to accept Steam Workshop legal agreement before creating item!");
        }
        else if (pCallback.m_eResult != EResult.k_EResultOK || bIOFailure)
        {
            workshopUploadState = WorkshopUploadState.UploadFailed;
            updateUploadProgressPopup(pCallback.m_eResult.ToString());
            Debug.LogError("Create Steam Workshop item failed! Result: " + pCallback.m_eResult.ToString());
        }
        else
        {
            updateWorkshopItem(pCallback.m_nPublishedFileId);
        }
    }
    void OnSubmitItemUpdateResult(SubmitItemUpdateResult_t pCallback, bool bIOFailure)
    {
        if (pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement)
        {
            workshopUploadState = WorkshopUploadState.UploadFailed;
            updateUploadProgressPopup(pCallback.m_eResult.ToString());
            Debug.LogWarning("User needs to accept Steam Workshop legal agreement before updating item!");
        }
        else if (pCallback.m_eResult != EResult.k_EResultOK || bIOFailure)
        {
            // File-not-found resets workshopID to 0, so the next upload creates a new Workshop
            // item instead of updating the missing one.
            if (pCallback.m_eResult == EResult.k_EResultFileNotFound)
            {
                itemProject.workshopID = 0UL; // Cannot find file, create new item
            }
            workshopUploadState = WorkshopUploadState.UploadFailed;
            updateUploadProgressPopup(pCallback.m_eResult.ToString());
            Debug.LogError("Uploading item to Steam Workshop failed! Result: " + pCallback.m_eResult.ToString());
        }
        else
        {
            print("Item successfully uploaded to Steam Workshop!");
            // The published ID is stored before the state becomes UploadSuccessful, so export's
            // save sees it. The overlay then opens on the item's community page.
            itemProject.workshopID = pCallback.m_nPublishedFileId.m_PublishedFileId;
            workshopUploadState = WorkshopUploadState.UploadSuccessful;
            updateUploadProgressPopup();
            SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + pCallback.m_nPublishedFileId.m_PublishedFileId.ToString());
        }
    }
}

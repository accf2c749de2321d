/*
 * Checks that booting the game with a custom armor folder holding one readable and one unreadable
 * file finds both and reports both as loaded, but adds only the readable helm to the armor
 * dictionary. WriteCustomItem serializes an item and writes it under the test's data folder. Boot
 * starts the game through GameTest. The counts are then compared against the official items,
 * counted from the TextAssets under Resources/Items.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    /// <summary>
    /// Writes an item as the game's export does: JSON with the converters Import reads with,
    /// encoded by ItemCreator.ed, at Addons/Human/<Armor|Weapon>/<name>.fh2a|.fh2w.
    /// </summary>
    internal static void WriteCustomItem(string dataFolder, Item item)
    {
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.Converters.Add(new Vector3JsonConverter());
        settings.Converters.Add(new Vector2ListJsonConverter());
        settings.Converters.Add(new Vector3ListJsonConverter());
        settings.Converters.Add(new Color32ListJsonConverter());
        settings.Converters.Add(new BoneWeightListJsonConverter());
        settings.Converters.Add(new BoxColliderDataListJsonConverter());
        // Newtonsoft skips a property that would lead back to an object already being written,
        // instead of throwing on the loop.
        settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
        string type = item is Armor ? "Armor" : "Weapon";
        // The folder comes from the item's armatureName, so the Human helm lands in
        // Addons/Human/Armor beside the broken file.
        string folder = Path.Combine(dataFolder, "Addons", item.armatureName, type);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, item.itemName + (item is Armor ? ".fh2a" : ".fh2w")), ItemCreator.ed(JsonConvert.SerializeObject(item, settings)));
    }

    /// <summary>
    /// Sums the TextAssets in the four official item folders, so the expected totals follow
    /// whatever official items the build holds.
    /// </summary>
    private static int officialItemCount()
    {
        int count = 0;
        foreach (string folder in new[] { "Human/Armor", "Human/Weapon", "Dragon/Armor", "Dragon/Weapon" })
        {
            count += Resources.LoadAll("Items/" + folder, typeof(TextAsset)).Length;
        }
        return count;
    }

    [Fact]
    public void OneBrokenItemFileIsFoundAndCountedButNotAdded()
    {
        // The dictionary key checked below is built as itemName|creatorID, here "Helm|7".
        Armor helm = new Armor { itemName = "Helm", creatorID = "7", armatureName = "Human", meshData = new[] { new MeshData { boneName = "Head" } } };
        helm.thumbnails = new List<byte[]> { new byte[0], new byte[0], new byte[0] };
        WriteCustomItem(dataFolder, helm);
        // Encoded the same way as a real item, so only the JSON inside it fails to read.
        File.WriteAllText(Path.Combine(dataFolder, "Addons", "Human", "Armor", "Broken.fh2a"), ItemCreator.ed("{ not json"));

        Boot();

        ItemDatabase database = ItemDatabase.instance;
        // With N official items, the two written files make the found total N + 2.
        Assert.Equal(officialItemCount() + 2, database.itemsFound);
        Assert.Equal(database.itemsFound, database.itemsLoaded);
        Assert.True(database.armorDictionary["Human"].ContainsKey("Helm|7"));
        Assert.DoesNotContain(database.armorDictionary["Human"].Values, a => a.itemName == "Broken");
        // The helm is written without traits; after loading it holds two "No Trait" entries.
        Assert.Equal(new List<string> { "No Trait", "No Trait" }, database.armorDictionary["Human"]["Helm|7"].itemTraits);
    }
}

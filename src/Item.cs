using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// An exported item as saved in .fh2a/.fh2w files. The JsonIgnore fields are set on import and
/// are not saved.
/// </summary>
[System.Serializable]
public class Item
{
    public string itemName;
    public string creatorID;
    public string armatureName;
    public MeshData[] meshData;
    public Stats stats = new Stats();
    /// <summary>
    /// Left null when absent from the file, so the importers can give it the default traits.
    /// </summary>
    public List<string> itemTraits;
    public string[] boneNames;
    public List<byte[]> thumbnails = new List<byte[]>();

    /// <summary>
    /// One unlock flag per thumbnail; never null.
    /// </summary>
    [JsonIgnore]
    public List<bool> isUnlocked = new List<bool>();
    [JsonIgnore]
    public bool isOfficialItem;
    [JsonIgnore]
    public bool isWorkshopItem;
    [JsonIgnore]
    public string workshopID;
    [JsonIgnore]
    public string uniqueName;

    public Item()
    {
    }
}

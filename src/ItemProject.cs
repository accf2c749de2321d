using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// An item creator project as saved in .fh2ap/.fh2wp files. In JSON the voxels are carried only by
/// voxelClusters: per bone name, one cluster list per layer.
/// </summary>
[System.Serializable]
public class ItemProject
{
    public string itemName;
    public string creatorID;
    public string armatureName;
    /// <summary>
    /// 0 until the project is first uploaded to the Steam Workshop.
    /// </summary>
    public ulong workshopID;
    public Stats stats = new Stats();
    public List<string> itemTraits = new List<string>();
    public byte[] thumbnail;
    public Dictionary<string, List<List<VoxelCluster>>> voxelClusters = new Dictionary<string, List<List<VoxelCluster>>>();

    /// <summary>
    /// Newtonsoft.Json skips this dictionary; it is filled from voxelClusters on load.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, List<Dictionary<Vector3Int, VoxelData>>> voxelDictionaries = new Dictionary<string, List<Dictionary<Vector3Int, VoxelData>>>();
    [JsonIgnore]
    public string uniqueName;
    [JsonIgnore]
    public bool isOfficialItemProject;
    [JsonIgnore]
    public bool isUnlocked;

    public ItemProject()
    {
    }
}

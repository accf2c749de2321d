/// <summary>
/// meshDataArmorWithSkin holds the same bones with the default skin voxels kept.
/// </summary>
[System.Serializable]
public class Armor : Item
{
    public MeshData[] meshDataArmorWithSkin;

    public Armor()
    {
    }
}

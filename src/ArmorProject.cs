/// <summary>
/// Adds nothing to ItemProject; the type alone marks a project as armour, and Load's JSON copy
/// keeps it through GetType.
/// </summary>
[System.Serializable]
public class ArmorProject : ItemProject
{
    public ArmorProject()
    {
    }
}

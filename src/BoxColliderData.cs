using UnityEngine;

/// <summary>
/// One box collider of an item mesh, in the mesh's local space.
/// </summary>
[System.Serializable]
public class BoxColliderData
{
    public Vector3 center;
    public Vector3 size;
    public bool isTrigger;

    public BoxColliderData()
    {
    }

    public BoxColliderData(Vector3 center, Vector3 size, bool isTrigger)
    {
        this.center = center;
        this.size = size;
        this.isTrigger = isTrigger;
    }
}

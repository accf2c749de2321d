using UnityEngine;

/// <summary>
/// A voxel's paint. Compared by value: every painted voxel gets its own instance, and == tells
/// whether two of them show the same paint.
/// </summary>
[System.Serializable]
public class ColorData
{
    public Color32 color;
    public byte smoothness;
    public byte glow;

    public ColorData()
    {
    }

    public ColorData(Color32 color, byte smoothness, byte glow)
    {
        this.color = color;
        this.smoothness = smoothness;
        this.glow = glow;
    }

    public static bool operator ==(ColorData a, ColorData b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        {
            return false;
        }
        return a.color.r == b.color.r && a.color.g == b.color.g && a.color.b == b.color.b && a.color.a == b.color.a
            && a.smoothness == b.smoothness && a.glow == b.glow;
    }

    public static bool operator !=(ColorData a, ColorData b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return this == (obj as ColorData);
    }

    public override int GetHashCode()
    {
        return (color.r << 24) ^ (color.g << 16) ^ (color.b << 8) ^ color.a ^ (smoothness << 12) ^ (glow << 4);
    }
}

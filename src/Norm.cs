/// <summary>
/// Axis of a face normal; used as the index of the per-axis UV scales.
/// </summary>
public enum Norm
{
    X,
    Y,
    Z
}

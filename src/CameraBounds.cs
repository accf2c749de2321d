using UnityEngine;

/// <summary>
/// Limits for the camera centre on a stage's CameraBounds child. Each array holds one bound at
/// increasing camera distances from the z = 0 plane: entry i applies to a camera at distance
/// i * distanceStep (times the stage size multiplier, since StageControl scales the bounds but not
/// the step). Between entries the bound is interpolated, and past the last entry it stays at the
/// last value, so a stage can narrow the bounds as the camera pulls back.
/// </summary>
public class CameraBounds : MonoBehaviour
{
    public float[] left;
    public float[] right;
    public float[] top;
    public float[] bottom;
    public float distanceStep = 10f;

    /// <summary>
    /// Returns (right, top) when max is true and (left, bottom) otherwise, for a camera at
    /// cameraPosition.
    /// </summary>
    public Vector2 CalculateCamBounds(Vector3 cameraPosition, bool max)
    {
        float index = Mathf.Abs(cameraPosition.z) / (distanceStep * StageControl.GetCurSizeMult());
        if (max)
        {
            return new Vector2(sampleBound(right, index), sampleBound(top, index));
        }
        return new Vector2(sampleBound(left, index), sampleBound(bottom, index));
    }

    private float sampleBound(float[] bounds, float index)
    {
        int lowerIndex = Mathf.Min(Mathf.FloorToInt(index), bounds.Length - 1);
        int upperIndex = Mathf.Min(lowerIndex + 1, bounds.Length - 1);
        return Mathf.Lerp(bounds[lowerIndex], bounds[upperIndex], index - lowerIndex);
    }
}

using UnityEngine;

public class WaterDisplay : MonoBehaviour
{
    /// <summary>
    /// Atlas tile of the water texture, counted row by row in a 4 x 4 grid.
    /// </summary>
    public int faceTile;
    public float speedX;
    public float speedZ;
}

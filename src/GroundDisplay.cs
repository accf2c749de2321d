/*
 * Holds six per-face values each: visibility (default on), tile numbers and shore flags.
 */
using UnityEngine;

public class GroundDisplay : MonoBehaviour
{
    public bool[] showFaces = new bool[6] { true, true, true, true, true, true };
    public int[] faceTiles = new int[6];
    public bool[] generateShore = new bool[6];
}

using UnityEngine;

/// <summary>
/// Shared state of the gamepad cursor: the open dropdown list it must raycast against and whether
/// the Steam overlay is showing.
/// </summary>
public class GamepadCursorControl : MonoBehaviour
{
    public static GameObject dropdownRaycaster;
    public static bool steamOverlayActive;
}

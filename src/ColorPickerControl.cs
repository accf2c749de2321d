using UnityEngine;

/// <summary>
/// The colour picker of the item editor's Draw panel (ColorGradientBox). The editor tells it the
/// current colour, and a colour picked here is reported back to the editor.
/// </summary>
public class ColorPickerControl : MonoBehaviour
{
    public ItemCreator itemCreator;
    private Color32 curColor;

    /// <summary>
    /// Shows the editor's current colour, for example after the eyedropper picked one.
    /// </summary>
    public void UpdateColorPickerColor(Color32 newColor)
    {
        curColor = newColor;
    }

    public void PickColor(Color newColor)
    {
        curColor = newColor;
        // The editor keeps the opacity the user already chose.
        itemCreator.SetColor(newColor, false);
    }
}

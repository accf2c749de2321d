using TMPro;
using UnityEngine;

public class ProgressBarControl : MonoBehaviour
{
    float fillMaxSize;

    RectTransform fill;
    TextMeshProUGUI textBox;
    TextMeshProUGUI textBoxOverlap;

    // Start is called before the first frame update
    void Start()
    {
        fillMaxSize = transform.Find("Frame").GetComponent<RectTransform>().sizeDelta.x;
        fill = transform.Find("Fill").GetComponent<RectTransform>();

        textBox = transform.Find("Text").GetComponent<TextMeshProUGUI>();
        textBoxOverlap = transform.Find("Fill/Anchor/TextOverlap").GetComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// Fields are filled lazily here too, because this can be called before Start.
    /// </summary>
    public void SetFillPercent(float value)
    {
        //this is here but Start seems to not be called before this is, so if we can't get the fill he try again
        if (fill == null)
        {
           fillMaxSize = transform.Find("Frame").GetComponent<RectTransform>().sizeDelta.x;
           fill = transform.Find("Fill").GetComponent<RectTransform>();
        }

        // The value is a fraction, not a percent: 0.5 with a 200-wide frame gives a fill 100 wide;
        // values outside 0 to 1 are not clamped.
        fill.sizeDelta = new Vector2(value * fillMaxSize, fill.sizeDelta.y);
    }

    public void SetText(string text)
    {
        //this is here but Start seems to not be called before this is, so if we can't get the fill he try again
        if (textBox == null)
        {
            textBox = transform.Find("Text").GetComponent<TextMeshProUGUI>();
            textBoxOverlap = transform.Find("Fill/Anchor/TextOverlap").GetComponent<TextMeshProUGUI>();
        }

        // The same text goes to both boxes, the overlap copy under the fill so the text stays
        // readable over it.
        textBox.text = text;
        textBoxOverlap.text = text;
    }
}

/*
 * Keeps the label on a UI slider's handle showing the slider's value, looking up the child text
 * and slider on Start or on the first label update, whichever comes first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SliderControl : MonoBehaviour
{
    private TextMeshProUGUI handleText;
    private Slider slider;

    private bool initialized;

    private void Start()
    {
        if (!initialized)
        {
            Initialize();
        }
    }

    private void Initialize()
    {
        handleText = transform.Find("Handle Slide Area/Handle/Text").GetComponent<TextMeshProUGUI>();
        slider = GetComponent<Slider>();
        initialized = true;

        SetSliderHandleText();
    }

    public void SetSliderHandleText()
    {
        if (!initialized)
        {
            Initialize();
        }

        // Whole-number sliders show the plain value, and others show one decimal place, e.g. 2 is
        // shown as 2.0.
        if (slider.wholeNumbers)
        {
            handleText.text = slider.value.ToString();
        }
        else
        {
            handleText.text = string.Format("{0:0.0}", slider.value);
        }
    }
}

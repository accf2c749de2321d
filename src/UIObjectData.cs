using TMPro;
using UnityEngine;

/// <summary>
/// Keeps a UI object's label and tooltip as language keys and shows them in the current language.
/// Args that are keys themselves ("<...>") are translated too, then put into the {0}, {1}, ...
/// places of the translated string. Both are applied again whenever the language changes.
/// </summary>
public class UIObjectData : MonoBehaviour
{
    public string labelKey;
    public string[] labelArgs;
    public string tooltipKey;
    public string[] tooltipArgs;

    /// <summary>
    /// The translated tooltip, for whatever shows tooltips.
    /// </summary>
    public string tooltip;

    private void OnEnable()
    {
        LanguageDatabase.OnLanguageChanged += applyLanguage;
        applyLanguage();
    }

    private void OnDisable()
    {
        LanguageDatabase.OnLanguageChanged -= applyLanguage;
    }

    /// <summary>
    /// Writes the translated label into this object's TextMeshProUGUI.
    /// </summary>
    public void SetLabelKey(string key, string[] args = null)
    {
        labelKey = key;
        labelArgs = args;
        applyLabel();
    }

    public void SetTooltipKey(string key, string[] args = null)
    {
        tooltipKey = key;
        tooltipArgs = args;
        applyTooltip();
    }

    private void applyLanguage()
    {
        applyLabel();
        applyTooltip();
    }

    private void applyLabel()
    {
        if (labelKey == null || LanguageDatabase.instance == null)
        {
            return;
        }

        TextMeshProUGUI label = GetComponent<TextMeshProUGUI>();
        if (label != null)
        {
            label.text = getString(labelKey, labelArgs);
        }
    }

    private void applyTooltip()
    {
        if (tooltipKey == null || LanguageDatabase.instance == null)
        {
            return;
        }

        tooltip = getString(tooltipKey, tooltipArgs);
    }

    private string getString(string key, string[] args)
    {
        string text = LanguageDatabase.instance.GetStringFromKey(key);
        if (args == null || args.Length == 0)
        {
            return text;
        }

        object[] values = new object[args.Length];
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] != null && args[i].StartsWith("<") && args[i].EndsWith(">"))
            {
                values[i] = LanguageDatabase.instance.GetStringFromKey(args[i]);
            }
            else
            {
                values[i] = args[i];
            }
        }
        return string.Format(text, values);
    }
}

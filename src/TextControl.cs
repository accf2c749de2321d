/*
 * Loads a JSON localization file named after the static language field from Resources/Text at
 * Start and copies its key-value pairs into a dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextControl : MonoBehaviour
{
    public static string language = "english";

    private Dictionary<string, string> items;

    void Start()
    {
        TextAsset textAsset = (TextAsset)Resources.Load("Text/" + language);

        if (textAsset != null)
        {
            LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(textAsset.text);

            // A duplicate key makes Dictionary.Add throw. When the file is missing, the dictionary
            // stays null and only an error is logged.
            items = new Dictionary<string, string>(loadedData.items.Length);
            for (int i = 0; i < loadedData.items.Length; i++)
            {
                items.Add(loadedData.items[i].key, loadedData.items[i].value);
            }
        }
        else
        {
            Debug.LogError("Error loading language XML file: Language \"" + language + "\" not found.");
        }
    }

    [System.Serializable]
    private class LocalizationData
    {
        public LocalizationItem[] items;
    }

    [System.Serializable]
    private class LocalizationItem
    {
        public string key = "";
        public string value = "";
    }
}

// Stand-in for UnityEngine (the Unity engine): clipboard (GUIUtility, TextEditor) and JsonUtility.
using System.Text.Json;

namespace UnityEngine
{
    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class TextEditor
    {
        public string text = "";

        /// <summary>
        /// Empty here; Copy below takes the whole text, whereas Unity copies only the selection.
        /// </summary>
        public void SelectAll()
        {
        }

        public void Copy()
        {
            GUIUtility.systemCopyBuffer = text;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }
}

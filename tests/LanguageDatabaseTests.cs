/*
 * Tests LanguageDatabase by writing translation and settings files into the test data folder
 * before Boot, then checking which language boot picks, the names it lists, how keys are looked
 * up, and that labels bound to a key through UIObjectData follow each ChangeLanguage.
 */
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

public class LanguageDatabaseTests : GameTest
{
    private const string german = "{ \"languageName\": \"Deutsch\", \"author\": \"Max\", \"dictionary\": { \"<Loading>\": \"Laden\" } }";

    [Fact]
    public void TranslationsAreListedChosenAtBootAndReappliedToLabels()
    {
        Directory.CreateDirectory(Path.Combine(dataFolder, "Languages"));
        File.WriteAllText(Path.Combine(dataFolder, "Languages", "Deutsch.json"), german);
        // The setting names a language as its languageName followed by its author in brackets, the
        // same form GetLanguageList returns.
        File.WriteAllText(Path.Combine(dataFolder, "Settings.json"), "{ \"language\": \"Deutsch (Max)\" }");
        Boot();
        LanguageDatabase languages = LanguageDatabase.instance;
        Assert.Equal("Deutsch", languages.languageData.languageName);

        // Adding the same language again with one changed value gives a second entry marked "
        // [Workshop]" instead of replacing the file-loaded one.
        languages.AddLanguageToDictionary(german.Replace("Laden", "Lade"));
        string[] list = languages.GetLanguageList();
        // Sorted ordinally because the list's own order is not what this test checks.
        System.Array.Sort(list, System.StringComparer.Ordinal);
        Assert.Equal(new[] { "Deutsch (Max)", "Deutsch (Max) [Workshop]", "English", "Translation Template (Example)" }, list);

        GameObject label = new GameObject("Label");
        TextMeshProUGUI text = label.AddComponent<TextMeshProUGUI>();
        // Binding the key fills the label at once from the language chosen at boot.
        label.AddComponent<UIObjectData>().SetLabelKey("<Loading>");
        Assert.Equal("Laden", text.text);
        languages.LoadLanguage("Deutsch (Max) [Workshop]");
        // The label text changes only after ChangeLanguage, as the next assertion checks.
        languages.ChangeLanguage();
        Assert.Equal("Lade", text.text);
        languages.LoadLanguage("English");
        languages.ChangeLanguage();
        Assert.Equal("Loading", text.text);
        label.SetActive(false);
    }

    [Fact]
    public void AnUnknownLanguageFallsBackToEnglishAndIsSavedSo()
    {
        // A setting that matches no known language must not leave the game without one.
        File.WriteAllText(Path.Combine(dataFolder, "Settings.json"), "{ \"language\": \"Klingon (Worf)\" }");

        Boot();

        Assert.Equal("English", LanguageDatabase.instance.languageData.languageName);
        Assert.Equal("English", SettingsControl.gameSettings.language);
        Assert.Contains("\"language\": \"English\"", File.ReadAllText(Path.Combine(dataFolder, "Settings.json")));
    }

    [Fact]
    public void AMissingKeyGivesTheKeyItself()
    {
        Boot();

        // A missing key comes back unchanged, angle brackets included, and a null key gives null.
        Assert.Equal("<No_Such_Key>", LanguageDatabase.instance.GetStringFromKey("<No_Such_Key>"));
        Assert.Null(LanguageDatabase.instance.GetStringFromKey(null));
    }
}

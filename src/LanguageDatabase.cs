/*
 * Loads translations into a table keyed by display label and selects the active one used for key
 * lookups. Initialize must run first: it sets the Languages folder beside the data folder, loads
 * the bundled English from Resources, writes a template copy to that folder, reads every JSON file
 * there, then selects English. Workshop language files arrive through AddLanguageToDictionary, so
 * they need the table LoadAllLanguages builds. ChangeLanguage only raises OnLanguageChanged, while
 * LoadLanguage swaps the active data.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

// Class that stores language information using a Dictionary and changes language when selected
public class LanguageDatabase : MonoBehaviour
{
	public static LanguageDatabase instance;

	private void Awake()
	{
		if ( instance == null )
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Debug.LogWarning("A second " + GetType() + " was instantiated. It has been destroyed.");
			Destroy(gameObject);
		}
	}

	public delegate void LanguageAction();
	/// <summary>
	/// Static, so subscribers stay attached across instances; within this class only ChangeLanguage
	/// raises it.
	/// </summary>
	public static event LanguageAction OnLanguageChanged;

	/// <summary>
	/// Keys are display labels: "English", "Name (Author)" for folder files and "Name (Author)
	/// [Workshop]" for workshop files.
	/// </summary>
	public Dictionary<string, LanguageData> languageDictionary;
	/// <summary>
	/// The active language; GetStringFromKey reads from it, so a language must be loaded before
	/// lookups.
	/// </summary>
	public LanguageData languageData;
	public string directory;

	public class LanguageData
	{
		/// <summary>
		/// Parameterless constructor for JSON deserialization, which fills the public fields.
		/// </summary>
		public LanguageData()
		{}

		public LanguageData(string languageName)
		{
			this.languageName = languageName;
			this.author = null;
			this.dictionary = new Dictionary<string, string>();
		}

		public string languageName;
		public string author;
		public Dictionary<string, string> dictionary;
	}

	public void Initialize()
	{
		directory = Application.dataPath + "/../Languages/";
		LoadAllLanguages();
		LoadLanguage("English");
	}

	public void ChangeLanguage()
	{
		if ( OnLanguageChanged != null )
			OnLanguageChanged();
	}

	// Get string from key in dictionary
	public string GetStringFromKey(string key)
	{
		// A null key returns null at once, since Dictionary.TryGetValue throws on a null key.
		string result = null;
		if ( key == null )
			return result;

		// A missing key or null value falls back to the key itself with a warning; for example, an
		// absent "menu.play" returns "menu.play".
		languageData.dictionary.TryGetValue(key, out result);
		if ( result == null )
		{
			result = key;
			Debug.LogWarning("Language key not found: " + key);
		}
		return result;
	}

	// Load all languages into database
	public void LoadAllLanguages()
	{
		// Indented formatting only affects the template file written below.
		JsonSerializerSettings jsonSettings = new JsonSerializerSettings
		{
			Formatting = Formatting.Indented,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore
		};
		
		languageDictionary = new Dictionary<string, LanguageData>();

		// Add English translation that is distributed with the game
		string jsonString = ((TextAsset)Resources.Load("Languages/English", typeof(TextAsset))).text;
		// Bundled English is keyed plainly as "English", so a folder file of the same name still
		// gets a separate "(author)" key.
		LanguageData curLanguage = JsonConvert.DeserializeObject<LanguageData>(jsonString, jsonSettings);
		languageDictionary.Add("English", curLanguage);

		// Write translation template file
		LanguageData translationTemplate = JsonConvert.DeserializeObject<LanguageData>(jsonString, jsonSettings);
		translationTemplate.languageName = "Translation Template";
		translationTemplate.author = "Example";
		jsonString = JsonConvert.SerializeObject(translationTemplate, jsonSettings);
		Directory.CreateDirectory(directory);
		// Written before the folder scan, so the template is read back and listed as "Translation
		// Template (Example)"; it is overwritten on each call.
		File.WriteAllText(directory + "/" + translationTemplate.languageName + ".json", jsonString);

		// Add downloaded translations
		string[] languageFiles = Directory.GetFiles(directory, "*.json");
		for ( int i = 0; i < languageFiles.Length; i++ )
		{
			try
			{
				jsonString = File.ReadAllText(languageFiles[i]);

				// Files lacking a name or author are skipped. A duplicate key or bad file throws,
				// which is logged and skips only that file.
				curLanguage = JsonConvert.DeserializeObject<LanguageData>(jsonString, jsonSettings);
				if ( curLanguage.languageName != null && curLanguage.author != null )
					languageDictionary.Add(curLanguage.languageName + " (" + curLanguage.author + ")", curLanguage);
			}
			catch ( System.Exception e )
			{
				Debug.LogError(e);
			}
		}
	}

	// Add given language to language database
	public void AddLanguageToDictionary(string jsonString)
	{
		// One bad workshop file is logged and skipped here; a repeated name-and-author pair throws
		// on Add and is dropped the same way.
		try
		{
			JsonSerializerSettings jsonSettings = new JsonSerializerSettings
			{
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore
			};

			LanguageData curLanguage = JsonConvert.DeserializeObject<LanguageData>(jsonString, jsonSettings);
			if ( curLanguage.languageName != null && curLanguage.author != null )
				languageDictionary.Add(curLanguage.languageName + " (" + curLanguage.author + ") [Workshop]", curLanguage);
		}
		catch ( System.Exception e )
		{
			Debug.LogError(e);
		}
	}

	// Load language data from database
	public void LoadLanguage(string languageName)
	{
		// When the name is missing, the saved setting is reset to English and the lookup retried;
		// the retry finds the English entry that LoadAllLanguages added.
		if ( !languageDictionary.TryGetValue(languageName, out languageData) )
		{
			Debug.LogError("Language file not found: " + languageName);
			SettingsControl.gameSettings.language = "English";
			SettingsControl.SaveSettings();
			LoadLanguage(SettingsControl.gameSettings.language);
			return;
		}
	}

	// Get language names
	public string[] GetLanguageList()
	{
		// Order follows the dictionary's enumeration; nothing here sorts it.
		return languageDictionary.Keys.ToArray();
	}
}

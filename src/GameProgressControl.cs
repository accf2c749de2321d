/*
 * Keeps one persistent instance that holds the player's progress in a static GameProgress, stored
 * as JSON in a file under persistentDataPath. SaveProgress serializes the progress and XORs it
 * with a repeating key. It then writes the result to a temporary file and swaps that file in.
 * LoadProgress reverses those steps. On any failure it deletes the file and calls itself, which
 * then builds and saves the default progress. filePath is set only in Awake, so Awake must run
 * before either static method is called.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using IO = System.IO;

using UnityEngine;

public class GameProgressControl : MonoBehaviour {
    /// <summary>
    /// The first instance to wake claims this, and later ones destroy themselves in Awake.
    /// </summary>
    public static GameProgressControl instance = null;
    public static GameProgress gameProgress = null;

    private static string filePath;

    void Awake() {
        if(instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
            filePath = Application.persistentDataPath + "/save.fh2";
            LoadProgress();

            if(Application.isEditor) {
                // In the editor the loaded key count is replaced with 99, and any later
                // SaveProgress writes that value into the file.
                gameProgress.keyCount = 99;
            }
        }else{
            Debug.LogWarning("A second " + GetType() + " was instantiated. It has been destroyed.");
            Destroy(gameObject);
        }
    }

    public static void SaveProgress() {
        try {
            JsonSerializerSettings settings = new JsonSerializerSettings {
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize
            };
            var contents = JsonConvert.SerializeObject(gameProgress, settings);
            // XOR with the same key is its own inverse, so LoadProgress decodes with this same
            // function.
            contents = encodeDecode(contents);

            // Written beside the save first, so a failed write leaves the old save in place.
            IO.File.WriteAllText(filePath + ".tmp", contents);
            if(IO.File.Exists(filePath)) {
                // A null backup path means Replace keeps no copy of the previous save.
                IO.File.Replace(filePath + ".tmp", filePath, null);
            }else{
                IO.File.Move(filePath + ".tmp", filePath);
            }

            Debug.Log("Game progress saved!");
        }catch(Exception e){
            Debug.LogError("Failed to save game progress!");
            Debug.LogError(e.ToString());
        }
    }

    public static void LoadProgress() {
        if(IO.File.Exists(filePath)) {
            try {
                var contents = encodeDecode(IO.File.ReadAllText(filePath));

                JsonSerializerSettings settings = new JsonSerializerSettings {
                    ReferenceLoopHandling = ReferenceLoopHandling.Serialize
                };
                // An empty file, or one whose text is "null", deserializes to null without
                // throwing, so it is treated as unreadable.
                gameProgress = JsonConvert.DeserializeObject<GameProgress>(contents, settings);
                if(gameProgress == null) {
                    throw new Exception("The save holds no game progress.");
                }

                Debug.Log("Game progress loaded!");
            }catch(Exception e){
                Debug.LogError("Failed to load game progress!");
                Debug.LogError(e.ToString());
                // After the delete, the nested call finds no file and takes the default branch. An
                // unreadable save is therefore replaced by fresh progress, and its contents are
                // lost.
                if(IO.File.Exists(filePath)) {
                    IO.File.Delete(filePath);
                }
                LoadProgress();
            }
        }else{
            // Default progress unlocks five armor choices for each of the three slots and four
            // one-handed and four two-handed weapons, with 10 keys and empty loadouts.
            gameProgress = new GameProgress {
                unlockedHeadArmor = new List<string> {
                    "No Armor",
                    "Mage's Armor",
                    "Paladin's Armor",
                    "Ranger's Armor",
                    "Assassin's Armor"
                },
                unlockedUpperBodyArmor = new List<string> {
                    "No Armor",
                    "Mage's Armor",
                    "Paladin's Armor",
                    "Ranger's Armor",
                    "Assassin's Armor"
                },
                unlockedLowerBodyArmor = new List<string> {
                    "No Armor",
                    "Mage's Armor",
                    "Paladin's Armor",
                    "Ranger's Armor",
                    "Assassin's Armor"
                },
                unlockedWeapons1H = new List<string> {
                    "Paladin's Sword",
                    "Paladin's Shield",
                    "Hunter's Axe",
                    "Assassin's Dagger"
                },
                unlockedWeapons2H = new List<string> {
                    "Paladin's Claymore",
                    "Mage's Staff",
                    "Hunter's Bow",
                    "Assassin's Glaive"
                },
                keyCount = 10,
                keyProgress = 0,
                singleplayerLoadout = new Loadout(),
                coopPartnerLoadout = new Loadout()
            };
            // The defaults are saved right away, so the next load reads a file instead of
            // rebuilding them.
            SaveProgress();
        }
    }

    private static string cipherKey = "Loremipsumdolorsitamet,consecteturadipiscingelit.Sedauctor,mieurhoncusbibendum,diamarcuelementumante,utsuscipitpurusvelitnonorci.Vivamusjustonisl,sollicitudinvitaeornareac,mattisvitaelacus.Phasellusvitaecondimentumsapien.Nullagravidaerosvitaemaximusvehicula.Pellentesqueetelitimperdiet,ullamcorpertellusa,pretiumsem.Suspendissesedmagnainmetusornareposuere.Etiamlacusest,dapibusatdapibuseu,commodoetneque.Nullafacilisi.Curabiturutantecongue,feugiatelitsitamet,viverranibh.Fuscepharetratinciduntfacilisis.Suspendissesedipsumtempus,lobortisestac,tinciduntsapien.Donecvelfaucibuspurus.Duisrutrum,duisitametconsecteturpretium,leoexposuererisus,atmollisnuncturpisegetdui.Vestibulumnislpurus,dictumacsempernec,euismodsedsem.Quisquealoremfeugiat,placeratnullanec,malesuadalorem.Maecenassollicitudinerataviverrafacilisis.Morbiimperdietquamnecorcifacilisisposuere.";
    /// <summary>
    /// Each character is XORed with the key character at i modulo the key length, so the key
    /// repeats across long input. Output has the same length as input, and applying the function
    /// twice returns the original text.
    /// </summary>
    private static string encodeDecode(string input) {
        char[] result = new char[input.Length];
        for(int i = 0; i < result.Length; i++) {
            result[i] = (char)(input[i] ^ cipherKey[i % cipherKey.Length]);
        }
        return new string(result);
    }
}

/// <summary>
/// Plain data that Json.NET serializes and deserializes by its public fields.
/// </summary>
[Serializable]
public class GameProgress {
    public List<string> unlockedHeadArmor;
    public List<string> unlockedUpperBodyArmor;
    public List<string> unlockedLowerBodyArmor;
    public List<string> unlockedWeapons1H;
    public List<string> unlockedWeapons2H;
    public int keyCount;
    public int keyProgress;
    public Loadout singleplayerLoadout;
    public Loadout coopPartnerLoadout;
}

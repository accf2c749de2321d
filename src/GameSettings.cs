/*
 * Serializable container for display, graphics quality, volume and multiplayer match settings,
 * each starting at the default shown here.
 */
using UnityEngine;

[System.Serializable]
public class GameSettings
{
    public bool fullscreen;
    public bool showCursor;
    /// <summary>
    /// StartupControl passes this name to LanguageDatabase.LoadLanguage once the data loading
    /// phases end.
    /// </summary>
    public string language = "English";

    public int antiAliasing = 2;
    public int shadows = 2;
    public int ssao = 2;
    public int slowmoBlur = 2;

    public int width = 1600;
    public int height = 900;
    public int refreshRate = 60;
    public bool vSync = true;

    public int masterVolume = 100;
    public int musicVolume = 100;
    public int sfxVolume = 100;

    public int multiplayerTimeLimit = 3;
    public int multiplayerSlowmoMeter = 5;
    public int multiplayerFreezeWeaponMeter = 5;
}

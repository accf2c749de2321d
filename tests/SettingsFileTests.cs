/*
 * Checks Settings.json in the test data folder. A first boot writes the defaults, indented. A
 * saved file is read back and applied to QualitySettings and the mixer, an empty file gives
 * defaults, and an unsupported resolution is replaced on load.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class SettingsFileTests : GameTest
{
    private string settingsFile
    {
        get { return Path.Combine(dataFolder, "Settings.json"); }
    }

    [Fact]
    public void FirstRunWritesTheDefaultsAndASavedFileIsReadBack()
    {
        Boot();
        // The first run's file must match a default GameSettings serialized with indentation.
        Assert.Equal(JsonConvert.SerializeObject(new GameSettings(), Formatting.Indented), File.ReadAllText(settingsFile));

        SettingsControl.gameSettings.language = "Translation Template (Example)";
        SettingsControl.gameSettings.musicVolume = 30;
        SettingsControl.gameSettings.shadows = 0;
        SettingsControl.SaveSettings();
        SettingsControl.gameSettings = null;
        SettingsControl.LoadSettings();

        Assert.Equal("Translation Template (Example)", SettingsControl.gameSettings.language);
        Assert.Equal(30, SettingsControl.gameSettings.musicVolume);
        Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
        float musicVolume;
        AudioControl.instance.audioMixer.GetFloat("MusicVolume", out musicVolume);
        // Music at 30 gives 20 × log10(0.3) ≈ -10.46 dB.
        Assert.Equal(Mathf.Log10(0.3f) * 20f, musicVolume, 3);

        // An empty file, as an interrupted write leaves it, gives the defaults.
        File.WriteAllText(settingsFile, "");
        SettingsControl.LoadSettings();
        Assert.Equal(100, SettingsControl.gameSettings.musicVolume);
    }

    /// <summary>
    /// Each row gives the stored width, height and rate, then the values expected after loading;
    /// 1920x1080 at 30 Hz is expected to fall to 1280x720 at 60, so all three are checked together.
    /// </summary>
    [Theory]
    [InlineData(2560, 1440, 144, 1920, 1080, 60)]
    [InlineData(1600, 900, 60, 1600, 900, 60)]
    [InlineData(1920, 1080, 30, 1280, 720, 60)]
    public void ResolutionIsClampedToTheLargestSupportedOneOnLoad(int width, int height, int refreshRate, int expectedWidth, int expectedHeight, int expectedRate)
    {
        Boot();
        File.WriteAllText(settingsFile, "{ \"width\": " + width + ", \"height\": " + height + ", \"refreshRate\": " + refreshRate + ", \"antiAliasing\": 1 }");

        SettingsControl.LoadSettings();
        // One frame lets the screen take the new size before Screen.width is read.
        EngineLoop.Frame();

        Assert.Equal(expectedWidth, SettingsControl.gameSettings.width);
        Assert.Equal(expectedHeight, SettingsControl.gameSettings.height);
        Assert.Equal(expectedRate, SettingsControl.gameSettings.refreshRate);
        Assert.Equal(expectedWidth, Screen.width);
        // Stored anti-aliasing 1 is expected to give 2 samples.
        Assert.Equal(2, QualitySettings.antiAliasing);
        // Fields the file lacks keep their defaults.
        Assert.Equal("English", SettingsControl.gameSettings.language);
        Assert.Equal(100, SettingsControl.gameSettings.masterVolume);
    }
}

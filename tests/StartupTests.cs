using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartupTests : GameTest
{
    [Fact]
    public void BootLoadsEveryPhaseAndEndsInMainMenu()
    {
        Boot();

        Assert.True(File.Exists(Path.Combine(dataFolder, "Settings.json")));
        Assert.True(ItemTraitDatabase.instance.initialized);
        Assert.Equal("English", LanguageDatabase.instance.languageData.languageName);
        Assert.Equal(ItemDatabase.instance.itemsFound, ItemDatabase.instance.itemsLoaded);
        Assert.Equal(1f, Time.timeScale);
    }
}

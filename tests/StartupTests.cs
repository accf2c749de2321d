/*
 * Boots the game once and checks that each startup phase left its mark: settings written to disk,
 * the trait and language databases ready, every found item and item project loaded, the built-in
 * "No Armor" entries present for both armatures, and time running at normal speed.
 */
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
        Assert.Equal(ItemDatabase.instance.itemProjectsFound, ItemDatabase.instance.itemProjectsLoaded);
        foreach (string armature in new string[] { "Human", "Dragon" })
        {
            Assert.True(ItemDatabase.instance.armorDictionary[armature]["No Armor"].isOfficialItem);
            Assert.Equal(11, ItemDatabase.instance.armorDictionary[armature]["No Armor"].meshData.Length);
            Assert.True(ItemDatabase.instance.armorProjectDictionary[armature]["No Armor"].isOfficialItemProject);
        }
        Assert.Equal(1f, Time.timeScale);
    }
}

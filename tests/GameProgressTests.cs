/*
 * Boots the game against its own save file and checks the progress profile GameProgressControl
 * holds. A first run writes save.fh2 with the default profile (10 keys). Changed progress survives
 * a save and a reload. A save that can't be read, or is empty, is replaced by the default profile.
 */
using System.IO;
using Xunit;

public class GameProgressTests : GameTest
{
    [Fact]
    public void FirstRunSavesTheDefaultProfileAndSavedProgressIsReadBack()
    {
        Boot();
        string saveFile = Path.Combine(dataFolder, "save.fh2");
        Assert.True(File.Exists(saveFile));
        Assert.Equal(10, GameProgressControl.gameProgress.keyCount);

        GameProgressControl.gameProgress.keyCount = 3;
        GameProgressControl.gameProgress.unlockedWeapons2H.Add("Dragon's Halberd");
        GameProgressControl.SaveProgress();
        // The saved file does not hold the field name as plain text, yet the value is read back
        // below.
        Assert.DoesNotContain("keyCount", File.ReadAllText(saveFile));
        // Clearing the profile makes LoadProgress rebuild it from the file alone.
        GameProgressControl.gameProgress = null;
        GameProgressControl.LoadProgress();

        Assert.Equal(3, GameProgressControl.gameProgress.keyCount);
        Assert.Contains("Dragon's Halberd", GameProgressControl.gameProgress.unlockedWeapons2H);
    }

    [Theory]
    [InlineData("not a save")]
    [InlineData("")]
    public void AnUnreadableOrEmptySaveIsReplacedByTheDefaultProfile(string save)
    {
        Directory.CreateDirectory(dataFolder);
        File.WriteAllText(Path.Combine(dataFolder, "save.fh2"), save);

        Boot();

        Assert.Equal(10, GameProgressControl.gameProgress.keyCount);
        Assert.Contains("No Armor", GameProgressControl.gameProgress.unlockedHeadArmor);
        // The bad file is overwritten on boot, not just ignored.
        Assert.NotEqual(save, File.ReadAllText(Path.Combine(dataFolder, "save.fh2")));
    }
}

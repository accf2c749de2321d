/*
 * Drives the game's Workshop paths against a local Workshop folder: the Language page's upload
 * flow and its popup states, subscribed translations and armour loaded during boot, and the Steam
 * overlay callback setting the gamepad flag and pausing a running battle. Each test collects Error
 * and Exception log messages through a handler added in the constructor and removed in Dispose, so
 * it can assert on exact error text or on none at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 43-45: publishing a translation, the subscribed Workshop items loaded at boot, and the
/// Steam overlay pausing a battle.
/// </summary>
public class WorkshopTests : GameTest, IDisposable
{
    /// <summary>
    /// Filled by onLog; there is one list per test, because xUnit builds a new instance for every
    /// test.
    /// </summary>
    private readonly List<string> errors = new List<string>();

    public WorkshopTests()
    {
        // The overlay flag is static, so it is reset here rather than carried over from an earlier
        // test.
        GamepadCursorControl.steamOverlayActive = false;
        Application.logMessageReceived += onLog;
    }

    /// <summary>
    /// Because the class lists IDisposable again, this hiding method is the one called on disposal;
    /// it unhooks the log handler before tearing down the menus and then the base fixture.
    /// </summary>
    public new void Dispose()
    {
        Application.logMessageReceived -= onLog;
        MenuScene.DestroyAll();
        base.Dispose();
    }

    private void onLog(string condition, string stackTrace, LogType type)
    {
        // Warnings and plain logs are dropped, so only Error and Exception messages can fail an
        // Assert.Empty(errors).
        if (type == LogType.Error || type == LogType.Exception)
        {
            errors.Add(condition);
        }
    }

    // Job 43: the Language page's upload button, then the popup's confirm button.

    private SettingsControl openLanguagePage()
    {
        SettingsControl settings = MenuScene.BuildSettingsMenu();
        EngineLoop.Frame();
        // One frame runs before the switch to the Language tab, and the upload popup is then
        // opened as the page's button would open it.
        settings.SwitchSettingsMenu(settings.transform.Find("Tabs/Language").gameObject);
        settings.ToggleUploadTranslationToWorkshopPopup();
        return settings;
    }

    private string popupText(SettingsControl settings, string path)
    {
        return settings.transform.Find("Menus/Language/UploadProgress_Popup/" + path).GetComponent<TextMeshProUGUI>().text;
    }

    private string exportFolder
    {
        // Temporary export folder; the waits below treat its removal as the end of the upload.
        get { return Path.Combine(dataFolder, "export_temp"); }
    }

    [Fact]
    public void UploadTranslationPublishesTheCurrentLanguageTaggedTranslation()
    {
        Boot();
        SettingsControl settings = openLanguagePage();
        Transform language = settings.transform.Find("Menus/Language");

        settings.UploadTranslationToWorkshop();

        Assert.False(language.Find("ExportTranslationToWorkshop_Popup").gameObject.activeSelf);
        Assert.True(language.Find("UploadProgress_Popup").gameObject.activeSelf);
        Assert.Equal("Uploading", popupText(settings, "Title/Text"));
        // While uploading, the close button is not interactable; RunUntil steps frames until the
        // heading changes and the export folder is gone, and returns false if its limit passes
        // first.
        Assert.False(language.Find("UploadProgress_Popup/Title/Message/Close_Button").GetComponent<CanvasGroup>().interactable);
        Assert.True(EngineLoop.RunUntil(() => popupText(settings, "Title/Text") != "Uploading" && !Directory.Exists(exportFolder), 100));

        Assert.Equal("Upload successful", popupText(settings, "Title/Text"));
        Assert.True(language.Find("UploadProgress_Popup/Title/Message/Close_Button").GetComponent<CanvasGroup>().interactable);
        // The first published item gets id 1, so its folder holds the uploaded content and its
        // item.txt.
        string item = Path.Combine(WorkshopScene.WorkshopFolder, "1");
        LanguageDatabase.LanguageData uploaded = JsonConvert.DeserializeObject<LanguageDatabase.LanguageData>(File.ReadAllText(Path.Combine(item, "content", "English.json")));
        Assert.Equal(LanguageDatabase.instance.languageData.dictionary, uploaded.dictionary);
        Assert.Contains("tags=Translation", File.ReadAllLines(Path.Combine(item, "item.txt")));
        // On success the new item's page opens in the overlay, which is recorded as the last
        // overlay page.
        Assert.Equal("steam://url/CommunityFilePage/1", SteamFriends.lastOverlayPage);
        Assert.Empty(errors);

        settings.ToggleUploadProgressPopup();
        Assert.False(language.Find("UploadProgress_Popup").gameObject.activeSelf);
        settings.OpenTranslationGuide();
        Assert.Equal("https://steamcommunity.com/sharedfiles/filedetails/?id=2063591671", SteamFriends.lastOverlayPage);
        settings.OpenWorkshopTermsOfService();
        Assert.Equal("https://steamcommunity.com/sharedfiles/workshoplegalagreement", SteamFriends.lastOverlayPage);
    }

    [Fact]
    public void UploadWithoutTheLegalAgreementFailsAndPublishesNothing()
    {
        Boot();
        Directory.CreateDirectory(WorkshopScene.WorkshopFolder);
        // A legal_agreement file in the Workshop folder makes this upload fail.
        File.WriteAllText(Path.Combine(WorkshopScene.WorkshopFolder, "legal_agreement"), "");
        SettingsControl settings = openLanguagePage();

        settings.UploadTranslationToWorkshop();
        Assert.True(EngineLoop.RunUntil(() => popupText(settings, "Title/Text") != "Uploading" && !Directory.Exists(exportFolder), 100));

        Assert.Equal("Upload failed", popupText(settings, "Title/Text"));
        Assert.Equal("The upload failed. Error: k_EResultOK", popupText(settings, "Title/Message/Text"));
        Assert.False(Directory.Exists(Path.Combine(WorkshopScene.WorkshopFolder, "1", "content")));
        Assert.Equal(0u, SteamUGC.GetNumSubscribedItems());
        Assert.Contains("Failed to export item to Steam Workshop!", errors);
    }

    [Fact]
    public void SubmitFailureShowsItsResultCode()
    {
        Boot();
        SettingsControl settings = openLanguagePage();
        string item = Path.Combine(WorkshopScene.WorkshopFolder, "1");

        settings.UploadTranslationToWorkshop();
        // The item is removed on the Workshop between its creation and the content upload.
        Assert.True(EngineLoop.RunUntil(() => Directory.Exists(item), 10));
        // The folder is deleted once it appears and before the content is written, so the submit
        // step returns k_EResultFileNotFound, which both the popup and the error log show.
        Directory.Delete(item, true);
        Assert.True(EngineLoop.RunUntil(() => popupText(settings, "Title/Text") != "Uploading" && !Directory.Exists(exportFolder), 100));

        Assert.Equal("The upload failed. Error: k_EResultFileNotFound", popupText(settings, "Title/Message/Text"));
        Assert.Contains("Uploading item to Steam Workshop failed! Result: k_EResultFileNotFound", errors);
    }

    // Job 44: subscribed items at boot.

    private static string translation(string languageName, string author)
    {
        // The translation carries one "<Loading_Workshop>" entry, whose value the boot test looks
        // up.
        LanguageDatabase.LanguageData data = new LanguageDatabase.LanguageData(languageName);
        data.author = author;
        data.dictionary.Add("<Loading_Workshop>", "Werkstatt");
        return JsonConvert.SerializeObject(data);
    }

    [Fact]
    public void BootLoadsInstalledTranslationsAndItems()
    {
        // Both subscriptions exist before Boot, so boot's Workshop pass finds them already
        // installed.
        WorkshopScene.Subscribe(1, "Deutsch.json", translation("Deutsch", "Hans"));
        WorkshopScene.Subscribe(2, "Helm.fh2a", WorkshopScene.ArmorFile("Helm"));

        Boot();

        // Workshop translations are keyed by language name, then the author in parentheses, then a
        // [Workshop] suffix.
        Assert.Equal("Werkstatt", LanguageDatabase.instance.languageDictionary["Deutsch (Hans) [Workshop]"].dictionary["<Loading_Workshop>"]);
        // Workshop armour is keyed by its published id, not by its item name.
        Armor helm = ItemDatabase.instance.armorDictionary["Human"]["2"];
        Assert.Equal("Helm", helm.itemName);
        Assert.True(helm.isWorkshopItem);
        Assert.Equal(2, ItemDatabase.instance.workshopItemsFound);
        Assert.Equal(2, ItemDatabase.instance.workshopItemsLoaded);
        Assert.Empty(errors);
    }

    [Fact]
    public void ItemNeedingAnUpdateIsDownloadedBeforeLoading()
    {
        // The needs_update marker makes the item require a download; its removal shows the
        // download ran before the armour was read.
        string folder = WorkshopScene.Subscribe(1, "Helm.fh2a", WorkshopScene.ArmorFile("Helm"), true);

        Boot();

        Assert.False(File.Exists(Path.Combine(folder, "needs_update")));
        Assert.Equal("Helm", ItemDatabase.instance.armorDictionary["Human"]["1"].itemName);
    }

    [Fact]
    public void ItemNotInstalledOrEmptyIsCountedSoTheLoadingBarEnds()
    {
        WorkshopScene.Subscribe(1, null, null);
        Directory.CreateDirectory(Path.Combine(WorkshopScene.Subscribe(3, null, null), "content"));
        WorkshopScene.Subscribe(2, "Helm.fh2a", WorkshopScene.ArmorFile("Helm"));

        Boot();

        // Three subscriptions, one loadable: the count still reaches 3 because failed items are
        // counted too, which keeps loaded level with found.
        Assert.Equal(3, ItemDatabase.instance.workshopItemsLoaded);
        Assert.Contains("Failed to install/update workshop item: 1", errors);
        Assert.Contains("Failed to install/update workshop item: 3", errors);
        Assert.True(ItemDatabase.instance.armorDictionary["Human"].ContainsKey("2"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ItemAlreadyDownloadingIsWaitedFor(bool downloadSucceeds)
    {
        Boot();
        WorkshopScene.Subscribe(1, "Helm.fh2a", downloadSucceeds ? WorkshopScene.ArmorFile("Helm") : null);
        // Starting the download before the Workshop pass leaves the item downloading, so the
        // loader must wait; with null content the download fails with k_EResultFileNotFound.
        SteamUGC.DownloadItem(new PublishedFileId_t(1), false);

        ItemDatabase.instance.StartCoroutine(ItemDatabase.instance.InitializeWorkshopItems());
        // Nothing is counted when the coroutine starts; the count reaches 1 only after the
        // download ends, whether it succeeded or not.
        Assert.Equal(0, ItemDatabase.instance.workshopItemsLoaded);
        Assert.True(EngineLoop.RunUntil(() => ItemDatabase.instance.workshopItemsLoaded == 1, 100000));

        Assert.Equal(downloadSucceeds, ItemDatabase.instance.armorDictionary["Human"].ContainsKey("1"));
        Assert.Equal(downloadSucceeds, !errors.Contains("Download Steam Workshop item failed! Result: k_EResultFileNotFound"));
    }

    // Job 45: the Steam overlay during a battle.

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OverlayLeavesTheBattlePausedAndClosingClearsTheFlag(bool pausedBefore)
    {
        Boot();
        MenuScene.BuildBattle();
        BattleControl battle = BattleControl.instance;
        WorkshopScene.BuildSteamController();
        // With the battle already paused, opening the overlay must not toggle it back; either way
        // the battle ends paused with the pause menu shown.
        if (pausedBefore)
        {
            battle.TogglePause();
        }

        WorkshopScene.Overlay(true);

        Assert.True(battle.paused);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(UIControl.instance.transform.Find("Canvas/PauseMenuControl/Pause_Menu").gameObject.activeSelf);
        Assert.True(GamepadCursorControl.steamOverlayActive);

        WorkshopScene.Overlay(false);

        // Closing the overlay clears the flag but leaves the battle paused.
        Assert.False(GamepadCursorControl.steamOverlayActive);
        Assert.True(battle.paused);
    }

    [Fact]
    public void OverlayOutsideABattleOnlySetsTheFlag()
    {
        Boot();
        WorkshopScene.BuildSteamController();

        WorkshopScene.Overlay(true);

        Assert.True(GamepadCursorControl.steamOverlayActive);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(errors);
    }
}

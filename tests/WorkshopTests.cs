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
    private readonly List<string> errors = new List<string>();

    public WorkshopTests()
    {
        GamepadCursorControl.steamOverlayActive = false;
        Application.logMessageReceived += onLog;
    }

    public new void Dispose()
    {
        Application.logMessageReceived -= onLog;
        WorkshopScene.DestroyAll();
        base.Dispose();
    }

    private void onLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
        {
            errors.Add(condition);
        }
    }

    // Job 43: the Language page's upload button, then the popup's confirm button.

    private SettingsControl openLanguagePage()
    {
        SettingsControl settings = WorkshopScene.BuildSettingsMenu();
        EngineLoop.Frame();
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
        Assert.False(language.Find("UploadProgress_Popup/Title/Message/Close_Button").GetComponent<CanvasGroup>().interactable);
        Assert.True(EngineLoop.RunUntil(() => popupText(settings, "Title/Text") != "Uploading" && !Directory.Exists(exportFolder), 100));

        Assert.Equal("Upload successful", popupText(settings, "Title/Text"));
        Assert.True(language.Find("UploadProgress_Popup/Title/Message/Close_Button").GetComponent<CanvasGroup>().interactable);
        string item = Path.Combine(WorkshopScene.WorkshopFolder, "1");
        LanguageDatabase.LanguageData uploaded = JsonConvert.DeserializeObject<LanguageDatabase.LanguageData>(File.ReadAllText(Path.Combine(item, "content", "English.json")));
        Assert.Equal(LanguageDatabase.instance.languageData.dictionary, uploaded.dictionary);
        Assert.Contains("tags=Translation", File.ReadAllLines(Path.Combine(item, "item.txt")));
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
        Directory.Delete(item, true);
        Assert.True(EngineLoop.RunUntil(() => popupText(settings, "Title/Text") != "Uploading" && !Directory.Exists(exportFolder), 100));

        Assert.Equal("The upload failed. Error: k_EResultFileNotFound", popupText(settings, "Title/Message/Text"));
        Assert.Contains("Uploading item to Steam Workshop failed! Result: k_EResultFileNotFound", errors);
    }

    // Item publishing (job 26's export(true)): the editor's upload button on an open project.

    private ItemCreator openPlate()
    {
        ArmorProject plate = ItemCreatorScene.Project<ArmorProject>("Plate", "Chest", new Vector3Int(-3, 24, -2), new Vector3Int(2, 35, 1), ItemCreatorScene.Voxel(new Color32(200, 0, 0, 255)));
        ItemCreatorScene.WriteProject(plate, "Plate");
        Boot();
        ItemCreator editor = ItemCreatorScene.Open();
        editor.EditItem(ItemCreatorScene.Icon("Human", "Armor", "Plate|7"));
        EngineLoop.Frame();
        return editor;
    }

    private string editorPopupText(string path)
    {
        return ItemCreatorScene.UI("UploadProgress_Popup/" + path).GetComponent<TextMeshProUGUI>().text;
    }

    [Fact]
    public void ReuploadToARemovedItemFailsAndForgetsItsId()
    {
        ItemCreator editor = openPlate();
        editor.UploadItemToWorkshop();
        Assert.True(EngineLoop.RunUntil(() => ItemDatabase.instance.armorProjectDictionary["Human"].ContainsKey("Plate|" + SteamUser.GetSteamID()) && !Directory.Exists(exportFolder), 1000));
        Directory.Delete(Path.Combine(WorkshopScene.WorkshopFolder, "1"), true);

        editor.UploadItemToWorkshop();
        Assert.True(EngineLoop.RunUntil(() => editorPopupText("Title/Text") == "Upload failed" && !Directory.Exists(exportFolder), 1000));

        Assert.Equal("The upload failed. Error: k_EResultFileNotFound", editorPopupText("Title/Message/Text"));
        Assert.Equal(0UL, ItemCreatorScene.Field<ItemProject>(editor, "itemProject").workshopID);
        Assert.False(Directory.Exists(Path.Combine(WorkshopScene.WorkshopFolder, "2")));
    }

    // Job 44: subscribed items at boot.

    private static string translation(string languageName, string author)
    {
        LanguageDatabase.LanguageData data = new LanguageDatabase.LanguageData(languageName);
        data.author = author;
        data.dictionary.Add("<Loading_Workshop>", "Werkstatt");
        return JsonConvert.SerializeObject(data);
    }

    [Fact]
    public void BootLoadsInstalledTranslationsAndItems()
    {
        WorkshopScene.Subscribe(1, "Deutsch.json", translation("Deutsch", "Hans"));
        WorkshopScene.Subscribe(2, "Helm.fh2a", WorkshopScene.ArmorFile("Helm"));

        Boot();

        Assert.Equal("Werkstatt", LanguageDatabase.instance.languageDictionary["Deutsch (Hans) [Workshop]"].dictionary["<Loading_Workshop>"]);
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
        string folder = WorkshopScene.Subscribe(1, "Helm.fh2a", WorkshopScene.ArmorFile("Helm"), true);

        Boot();

        Assert.False(File.Exists(Path.Combine(folder, "needs_update")));
        Assert.Equal("Helm", ItemDatabase.instance.armorDictionary["Human"]["1"].itemName);
    }

    [Fact]
    public void ItemNotInstalledIsCountedSoTheLoadingBarEnds()
    {
        WorkshopScene.Subscribe(1, null, null);
        WorkshopScene.Subscribe(2, "Helm.fh2a", WorkshopScene.ArmorFile("Helm"));

        Boot();

        Assert.Equal(2, ItemDatabase.instance.workshopItemsLoaded);
        Assert.Contains("Failed to install/update workshop item: 1", errors);
        Assert.True(ItemDatabase.instance.armorDictionary["Human"].ContainsKey("2"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ItemAlreadyDownloadingIsWaitedFor(bool downloadSucceeds)
    {
        Boot();
        WorkshopScene.Subscribe(1, "Helm.fh2a", downloadSucceeds ? WorkshopScene.ArmorFile("Helm") : null);
        SteamUGC.DownloadItem(new PublishedFileId_t(1), false);

        ItemDatabase.instance.StartCoroutine(ItemDatabase.instance.InitializeWorkshopItems());
        Assert.Equal(0, ItemDatabase.instance.workshopItemsLoaded);
        Assert.True(EngineLoop.RunUntil(() => ItemDatabase.instance.workshopItemsLoaded == 1, 100000));

        Assert.Equal(downloadSucceeds, ItemDatabase.instance.armorDictionary["Human"].ContainsKey("1"));
        Assert.Equal(downloadSucceeds, !errors.Contains("Download Steam Workshop item failed! Result: k_EResultFileNotFound"));
    }

    // Job 45: the Steam overlay during a battle.

    [Fact]
    public void OverlayPausesARunningBattleAndClosingClearsTheFlag()
    {
        Boot();
        BattleControl battle = WorkshopScene.BuildBattle();
        WorkshopScene.BuildSteamController();

        WorkshopScene.Overlay(true);

        Assert.True(battle.paused);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(UIControl.instance.transform.Find("Canvas/PauseMenuControl/Pause_Menu").gameObject.activeSelf);
        Assert.True(GamepadCursorControl.steamOverlayActive);

        WorkshopScene.Overlay(false);

        Assert.False(GamepadCursorControl.steamOverlayActive);
        Assert.True(battle.paused);
    }

    [Fact]
    public void OverlayLeavesAPausedBattlePaused()
    {
        Boot();
        BattleControl battle = WorkshopScene.BuildBattle();
        WorkshopScene.BuildSteamController();
        battle.TogglePause();

        WorkshopScene.Overlay(true);

        Assert.True(battle.paused);
        Assert.True(GamepadCursorControl.steamOverlayActive);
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

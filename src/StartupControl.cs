/*
 * Drives game startup. It resets time scale, sets up the thread pool and runs one coroutine that
 * loads settings and core databases, then item, item project and loadout data, plus workshop data
 * when Steam is running, showing each phase on a loading bar. Each phase starts an ItemDatabase
 * coroutine and polls its found and loaded counters every frame until their ratio reaches one.
 * Afterwards it applies the chosen language and switches asynchronously to the MainMenu scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rimply.Multithreading;

public class StartupControl : MonoBehaviour
{
    void Start()
    {
        StartGame();
    }

    void Update()
    {
    }

    public void StartGame()
    {
        // Resets the global time scale to normal speed before anything loads.
        Time.timeScale = 1;

        ThreadPool.Initialize(4);

        StartCoroutine(initialize());
    }

    private IEnumerator initialize()
    {
        float progress = 0f;
        ProgressBarControl loadingBar = GameObject.Find("UI/Canvas/LoadingBar").GetComponent<ProgressBarControl>();

        // Settings are loaded first because the language chosen in them is read after the data
        // phases.
        SettingsControl.LoadSettings();
        AudioControl.instance.Initialize();
        LanguageDatabase.instance.Initialize();
        ParticleControl.instance.Initialize();
        ItemTraitDatabase.instance.Initialize();
        StageControl.LoadAllStages();

        // Phase labels come from localization keys, so LanguageDatabase must be initialized before
        // this point.
        string curLabel = LanguageDatabase.instance.GetStringFromKey("<Loading_Items>");
        loadingBar.SetText(curLabel);
        StartCoroutine(ItemDatabase.instance.InitializeItems());
        // Progress is loaded divided by found, e.g. 30 of 120 items gives 0.25. A found count of
        // zero counts as complete, and the loop exits once the ratio is approximately 1.
        while (!Mathf.Approximately(progress, 1f))
        {
            if (ItemDatabase.instance.itemsFound > 0)
            {
                progress = (float)ItemDatabase.instance.itemsLoaded / ItemDatabase.instance.itemsFound;
            }
            else
            {
                progress = 1f;
            }

            loadingBar.SetFillPercent(progress);
            loadingBar.SetText(curLabel + ": " + ItemDatabase.instance.itemsLoaded + " / " + ItemDatabase.instance.itemsFound);
            yield return null;
        }

        curLabel = LanguageDatabase.instance.GetStringFromKey("<Loading_ItemProjects>");
        loadingBar.SetText(curLabel);
        loadingBar.SetFillPercent(0f);
        progress = 0f;
        StartCoroutine(ItemDatabase.instance.InitializeItemProjects());
        while (!Mathf.Approximately(progress, 1f))
        {
            if (ItemDatabase.instance.itemProjectsFound > 0)
            {
                progress = (float)ItemDatabase.instance.itemProjectsLoaded / ItemDatabase.instance.itemProjectsFound;
            }
            else
            {
                progress = 1f;
            }

            loadingBar.SetFillPercent(progress);
            loadingBar.SetText(curLabel + ": " + ItemDatabase.instance.itemProjectsLoaded + " / " + ItemDatabase.instance.itemProjectsFound);
            yield return null;
        }

        curLabel = LanguageDatabase.instance.GetStringFromKey("<Loading_Loadouts>");
        loadingBar.SetText(curLabel);
        loadingBar.SetFillPercent(0f);
        progress = 0f;
        StartCoroutine(ItemDatabase.instance.InitializeLoadouts());
        while (!Mathf.Approximately(progress, 1f))
        {
            if (ItemDatabase.instance.loadoutsFound > 0)
            {
                progress = (float)ItemDatabase.instance.loadoutsLoaded / ItemDatabase.instance.loadoutsFound;
            }
            else
            {
                progress = 1f;
            }

            loadingBar.SetFillPercent(progress);
            loadingBar.SetText(curLabel + ": " + ItemDatabase.instance.loadoutsLoaded + " / " + ItemDatabase.instance.loadoutsFound);
            yield return null;
        }
        
        // Workshop items are loaded only when the Steam API started, and this phase is skipped
        // otherwise.
        if (SteamManager.Initialized)
        {
            curLabel = LanguageDatabase.instance.GetStringFromKey("<Loading_Workshop>");
            loadingBar.SetText(curLabel);
            progress = 0f;
            StartCoroutine(ItemDatabase.instance.InitializeWorkshopItems());
            while (!Mathf.Approximately(progress, 1f))
            {
                if (ItemDatabase.instance.workshopItemsFound > 0)
                {
                    progress = (float)ItemDatabase.instance.workshopItemsLoaded / ItemDatabase.instance.workshopItemsFound;
                }
                else
                {
                    progress = 1f;
                }

                loadingBar.SetFillPercent(progress);
                loadingBar.SetText(curLabel + ": " + ItemDatabase.instance.workshopItemsLoaded + " / " + ItemDatabase.instance.workshopItemsFound);
                yield return null;
            }
        }

        // The language from settings is applied only after all item data has loaded.
        LanguageDatabase.instance.LoadLanguage(SettingsControl.gameSettings.language);

        curLabel = LanguageDatabase.instance.GetStringFromKey("<Loading_Scene>");
        loadingBar.SetText(curLabel);
        loadingBar.SetFillPercent(0f);
        progress = 0f;
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("MainMenu");
        while (!asyncLoad.isDone)
        {
            // Unity reports scene loading as 0.9 when loading finishes, so the value is stretched
            // to 0..1, e.g. 0.45 becomes 0.5, and the clamp caps it at 1.
            progress = Mathf.Clamp01(asyncLoad.progress * (1/0.9f));
            loadingBar.SetFillPercent(progress);
            yield return null;
        }
    }
}

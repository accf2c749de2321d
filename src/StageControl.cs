/*
 * Loads stage prefabs from resources into a static name lookup, spawns one stage at a time and
 * scales it by an integer size multiplier. LoadAllStages must run before LoadStage. LoadStage
 * replaces the previous stage, records the name and multiplier in static fields and then calls
 * Initialize on the new instance. Initialize reads those fields to set fog density, scale the
 * stage transform and multiply the camera bounds and spawn points, so positional values grow with
 * the stage.
 */
using System.Collections.Generic;
using UnityEngine;

public class StageControl : MonoBehaviour
{
    /// <summary>
    /// The current stage's component, null before the first LoadStage and replaced on each later
    /// call.
    /// </summary>
    public static StageControl instance = null;
    private static Dictionary<string, GameObject> stageDictionary = null;
    private static string curStageName = null;
    private static int curSizeMult = 1;

    private bool initialized;

    private SpawnPoints spawnPoints;

    void Start()
    {
        
    }

    /// <summary>
    /// Keys are the prefab names found under the Resources folder Stages. Two prefabs with the same
    /// name make Dictionary.Add throw.
    /// </summary>
    public static void LoadAllStages()
    {
        var loadedStages = Resources.LoadAll("Stages", typeof(GameObject));
        stageDictionary = new Dictionary<string, GameObject>();
        for (int i = 0; i < loadedStages.Length; i++)
        {
            stageDictionary.Add(loadedStages[i].name, (GameObject)loadedStages[i]);
        }
    }

    public static void LoadStage(string stageName, int sizeMult)
    {
        if (instance != null)
        {
            if (instance.gameObject != null)
            {
                Destroy(instance.gameObject);
            }

            instance = null;
        }

        curStageName = stageName;
        curSizeMult = sizeMult;

        // An unknown name, or a call made before LoadAllStages, throws here because the dictionary
        // indexer is used without a check.
        GameObject newStage = Instantiate(stageDictionary[stageName]);
        newStage.name = "Stage";
        instance = newStage.GetComponent<StageControl>();

        // Only when a BattleSetupControl object exists is the stage camera moved to PreviewCamPos,
        // read from the unscaled prefab rather than the new instance.
        if (GameObject.Find("BattleSetupControl") != null)
        {
            Vector3 stageCamPosition = stageDictionary[stageName].transform.Find("PreviewCamPos").position;
            GameObject.Find("Stage Camera").transform.position = stageDictionary[stageName].transform.Find("PreviewCamPos").position;
        }
        instance.Initialize();
    }

    public static List<string> GetStageList()
    {
        return new List<string>(stageDictionary.Keys);
    }

    public static bool IsInitialized()
    {
        return instance != null && instance.initialized;
    }

    public void Initialize()
    {
        if (!initialized)
        {
            spawnPoints = transform.Find("SpawnPoints")?.GetComponent<SpawnPoints>();
            if (spawnPoints == null)
            {
                Debug.LogError("SpawnPoints not found!");
            }

            // Fog density is set per stage name and then divided by the multiplier, e.g.
            // Stage_Forest at multiplier 3 ends at 0.03 / 3 = 0.01.
            switch (curStageName)
            {
                case "Stage_Island":
                    RenderSettings.fogDensity = 0.01f;
                    break;
                case "Stage_Alchemy":
                    RenderSettings.fogDensity = 0.01f;
                    break;
                case "Stage_Forest":
                    RenderSettings.fogDensity = 0.03f;
                    break;
                case "Stage_Tavern":
                    RenderSettings.fogDensity = 0.01f;
                    break;
            }
            RenderSettings.fogDensity /= curSizeMult;

            BackgroundControl background = transform.Find("Background").GetComponent<BackgroundControl>();
            background.Initialize();

            SetStageSize(curSizeMult);

            CameraBounds cameraBounds = transform.Find("CameraBounds")?.GetComponent<CameraBounds>();
            // The bounds are multiplied in place, guarded by the initialized flag, so a second
            // Initialize only logs a warning instead of scaling them twice.
            if (cameraBounds != null)
            {
                for (int i = 0; i < cameraBounds.left.Length; i++)
                {
                    cameraBounds.left[i] *= curSizeMult;
                }
                for (int i = 0; i < cameraBounds.right.Length; i++)
                {
                    cameraBounds.right[i] *= curSizeMult;
                }
                for (int i = 0; i < cameraBounds.top.Length; i++)
                {
                    cameraBounds.top[i] *= curSizeMult;
                }
                for (int i = 0; i < cameraBounds.bottom.Length; i++)
                {
                    cameraBounds.bottom[i] *= curSizeMult;
                }
            }

            // Spawn points are plain vectors that the stage scale does not touch, so each one is
            // multiplied here, e.g. (2, 0, 1) at multiplier 2 becomes (4, 0, 2).
            if (spawnPoints != null)
            {
                // All four team arrays and the free-for-all points must be non-null here, unlike
                // in the gizmo code.
                for (int i = 0; i < spawnPoints.teamA.Length; i++)
                {
                    spawnPoints.teamA[i] *= curSizeMult;
                }
                for (int i = 0; i < spawnPoints.teamB.Length; i++)
                {
                    spawnPoints.teamB[i] *= curSizeMult;
                }
                for (int i = 0; i < spawnPoints.teamC.Length; i++)
                {
                    spawnPoints.teamC[i] *= curSizeMult;
                }
                for (int i = 0; i < spawnPoints.teamD.Length; i++)
                {
                    spawnPoints.teamD[i] *= curSizeMult;
                }
                for (int i = 0; i < spawnPoints.freeForAll.Length; i++)
                {
                    spawnPoints.freeForAll[i] *= curSizeMult;
                }
            }

            initialized = true;
        }
        else
        {
            Debug.LogWarning(GetType() + " has already been initialized.");
        }
    }

    /// <summary>
    /// Scales the stage uniformly, e.g. multiplier 2 gives a local scale of (2, 2, 2), with the
    /// object briefly deactivated around the change.
    /// </summary>
    public void SetStageSize(int sizeMult)
    {
        gameObject.SetActive(false);
        transform.localScale = Vector3.one * sizeMult;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Both getters depend on Initialize having found a SpawnPoints child, and they throw on the
    /// null reference otherwise.
    /// </summary>
    public Vector3[] GetSpawnPoints(int teamNum)
    {
        return spawnPoints.GetSpawnPoints(teamNum);
    }

    public Vector3[] GetFreeForAllSpawnPoints()
    {
        return spawnPoints.GetFreeForAllSpawnPoints();
    }

    public static string GetCurStageName()
    {
        return curStageName;
    }

    public static int GetCurSizeMult()
    {
        return curSizeMult;
    }
}

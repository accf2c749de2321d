using Steamworks;
using UnityEngine;

/// <summary>
/// The game's connection to Steam, kept across scenes from the Startup scene. Initialized tells
/// whether SteamAPI.Init succeeded; callbacks and call results arrive through RunCallbacks in
/// Update.
/// </summary>
public class SteamManager : MonoBehaviour
{
    public static SteamManager instance;

    public static bool Initialized;

    /// <summary>
    /// The app the Workshop items are created and updated under.
    /// </summary>
    public static AppId_t appID = new AppId_t(480);

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Debug.LogWarning("A second " + GetType() + " was instantiated. It has been destroyed.");
            Destroy(gameObject);
            return;
        }

        Initialized = SteamAPI.Init();
    }

    private void Update()
    {
        if (Initialized)
        {
            SteamAPI.RunCallbacks();
        }
    }

    private void OnDestroy()
    {
        if (instance != this)
        {
            return;
        }

        instance = null;
        if (Initialized)
        {
            SteamAPI.Shutdown();
            Initialized = false;
        }
    }
}

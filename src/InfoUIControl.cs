/*
 * Runs scene changes behind a full-screen overlay, as a single object kept across scene loads. A
 * load slides the overlay in and waits for sceneTransitionState to reach LoadingScene. It then
 * loads the scene asynchronously with a progress bar, slides the overlay out and raises
 * OnSceneTransitionFadedOut. The state field gates each step: fading in starts only from Ready,
 * and fading out only from LoadingScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class InfoUIControl : MonoBehaviour
{
    public enum SceneTransitionState
    {
        Ready,
        FadingIn,
        LoadingScene,
        FadingOut
    }

    public static InfoUIControl instance;
    void Awake()
    {
        // The first instance persists; any later one destroys its whole object.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            return;
        }

        Debug.LogWarning("A second " + GetType() + " was instantiated. It has been destroyed.");
        Destroy(gameObject);
    }

    public SceneTransitionState sceneTransitionState;

    public delegate void sceneTransitionFadedOut();
    public static event sceneTransitionFadedOut OnSceneTransitionFadedOut;

    private GameObject blockingOverlayTemplate;
    private RectTransform transitionOverlayRect;
    private ProgressBarControl loadingBar;

    // Use this for initialization
    void Start()
    {
        blockingOverlayTemplate = transform.Find("Canvas/BlockingOverlay_Template").gameObject;
        transitionOverlayRect = transform.Find("Canvas/TransitionOverlay").GetComponent<RectTransform>();
        loadingBar = transform.Find("Canvas/LoadingBar").GetComponent<ProgressBarControl>();

        // Inactive children are included, so every AudioSource under this object ignores
        // AudioListener.pause and keeps playing while the listener is paused.
        Transform[] allObjects = GetComponentsInChildren<Transform>(true);
        AudioSource source = null;

        for (int i = 0; i < allObjects.Length; i++)
        {
            source = allObjects[i].GetComponent<AudioSource>();
            if (source != null)
            {
                source.ignoreListenerPause = true;
            }
        }
    }

    public void LoadScene(string sceneName)
    {
        StartCoroutine(loadScene(sceneName));

        // Shadow distance changes at once, before the new scene has loaded.
        if (sceneName == "ItemCreator")
        {
            QualitySettings.shadowDistance = 300;
        }
        else
        {
            QualitySettings.shadowDistance = 100;
        }
    }

    private IEnumerator loadScene(string sceneName)
    {
        ProgressBarControl loadingBar = GameObject.Find("Info UI/Canvas/LoadingBar").GetComponent<ProgressBarControl>();
        string curLabel = LanguageDatabase.instance.GetStringFromKey("<Loading>");
        FadeInOverlay();
        // If a transition is already running, no new fade starts and this waits for that one to
        // reach LoadingScene.
        while (sceneTransitionState != SceneTransitionState.LoadingScene)
        {
            yield return null;
        }
        yield return null;
        Resources.UnloadUnusedAssets();
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);

        float progress;
        while (!asyncLoad.isDone)
        {
            // Async progress stops at 0.9 until the scene activates, so it is scaled by 1/0.9.
            // Example: 0.45 shows 50%.
            progress = Mathf.Clamp01(asyncLoad.progress * 1.111111111f);
            loadingBar.SetFillPercent(progress);
            loadingBar.SetText(curLabel + ": " + Mathf.RoundToInt(progress * 100) + "%");
            yield return null;
        }

        if (sceneName == "Battle")
        {
            AudioControl.instance.LoadRandomBattleMusic();
        }

        // WaitForSeconds uses scaled time, unlike the fades.
        yield return new WaitForSeconds(0.3f);
        FadeOutOverlay();
    }

    public void FadeInOverlay()
    {
        if (sceneTransitionState == SceneTransitionState.Ready)
        {
            StartCoroutine(fadeInOverlay());
        }
    }

    public void FadeOutOverlay()
    {
        if (sceneTransitionState == SceneTransitionState.LoadingScene)
        {
            StartCoroutine(fadeOutOverlay());
        }
    }

    private IEnumerator fadeInOverlay()
    {
        // The overlay's right edge slides from one screen width left to 0 over 0.5 s of unscaled
        // time, so it also runs with timeScale at zero. Example: halfway, offsetMax.x is
        // -screenWidth/2.
        float screenWidth = transitionOverlayRect.rect.width;

        float duration = 0.5f;
        float curTime = 0;

        transitionOverlayRect.gameObject.SetActive(true);
        sceneTransitionState = SceneTransitionState.FadingIn;
        // Each fade-in adds a new copy of the blocking overlay to the scene's UI canvas.
        Instantiate(blockingOverlayTemplate, GameObject.Find("UI/Canvas").transform).SetActive(true);
        transitionOverlayRect.gameObject.SetActive(true);
        loadingBar.gameObject.SetActive(false);

        while (curTime < duration)
        {
            transitionOverlayRect.offsetMax = new Vector2(Mathf.SmoothStep(-screenWidth, 0f, curTime / duration), transitionOverlayRect.offsetMax.y);

            curTime += Time.unscaledDeltaTime;
            curTime = Mathf.Clamp(curTime, 0, duration);
            yield return null;
        }

        // The loop's last sample stops short of t = 1, so the end position is set here.
        transitionOverlayRect.offsetMax = new Vector2(0, transitionOverlayRect.offsetMax.y);

        loadingBar.gameObject.SetActive(true);
        sceneTransitionState = SceneTransitionState.LoadingScene;
    }

    private IEnumerator fadeOutOverlay()
    {
        float screenWidth = transitionOverlayRect.rect.width;

        float duration = 0.5f;
        float curTime = 0;

        sceneTransitionState = SceneTransitionState.FadingOut;
        loadingBar.gameObject.SetActive(false);

        while (curTime < duration)
        {
            // Fading out moves the left edge right instead, shrinking the overlay off to the
            // right. offsetMin is reset after hiding, so the next fade-in starts at full width.
            transitionOverlayRect.offsetMin = new Vector2(Mathf.SmoothStep(0, screenWidth, curTime / duration), transitionOverlayRect.offsetMin.y);

            curTime += Time.unscaledDeltaTime;
            curTime = Mathf.Clamp(curTime, 0, duration);
            yield return null;
        }

        transitionOverlayRect.gameObject.SetActive(false);
        transitionOverlayRect.offsetMin = new Vector2(0, transitionOverlayRect.offsetMin.y);
        sceneTransitionState = SceneTransitionState.Ready;

        if (OnSceneTransitionFadedOut != null)
        {
            OnSceneTransitionFadedOut();
        }
    }
}

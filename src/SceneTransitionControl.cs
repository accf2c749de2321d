/*
 * Slides a full-screen panel across the screen to cover and uncover scene changes, with a loading
 * bar shown while it fully covers. One instance is kept as a static singleton. A fade-in places a
 * copy of the blocking overlay on the UI canvas, widens the panel from the left edge and then
 * shows the loading bar; a fade-out hides the bar and shrinks the panel toward the right edge
 * before disabling it. Both run as coroutines, so callers get control back at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTransitionControl : MonoBehaviour
{
    public static SceneTransitionControl instance;

    public enum TransitionState
    {
        Ready,
        FadingIn,
        LoadingScene,
        FadingOut
    }
    public TransitionState transitionState;

    GameObject blockingOverlayTemplate;
    RectTransform rect;
    ProgressBarControl loadingBar;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.LogWarning("A second " + GetType() + " was instantiated. It has been destroyed.");
            Destroy(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        blockingOverlayTemplate = transform.parent.Find("BlockingOverlay_Template").gameObject;
        rect = GetComponent<RectTransform>();
        loadingBar = transform.parent.Find("LoadingBar").GetComponent<ProgressBarControl>();
        loadingBar.gameObject.SetActive(false);
    }

    public void FadeInOverlay()
    {
        StartCoroutine(fadeInOverlay());
    }

    public void FadeOutOverlay()
    {
        StartCoroutine(fadeOutOverlay());
    }

    IEnumerator fadeInOverlay()
    {
        int screenWidth = Screen.width;
        float duration = 0.5f;
        float curTime = 0f;

        Instantiate(blockingOverlayTemplate, GameObject.Find("UI/Canvas").transform).SetActive(true);

        rect.gameObject.SetActive(true);
        loadingBar.gameObject.SetActive(false);

        while (curTime < duration)
        {
            // SmoothStep eases the right edge from -screenWidth to 0; at 0.25 s of 0.5 it sits at
            // -screenWidth/2. Unscaled time keeps the slide moving when timeScale is 0.
            rect.offsetMax = new Vector2(Mathf.SmoothStep(-screenWidth, 0, curTime / duration), rect.offsetMax.y);

            curTime += Time.unscaledDeltaTime;
            curTime = Mathf.Clamp(curTime, 0f, duration);
            yield return null;
        }

        rect.offsetMax = new Vector2(0f, rect.offsetMax.y);
        loadingBar.gameObject.SetActive(true);
    }

    IEnumerator fadeOutOverlay()
    {
        int screenWidth = Screen.width;
        float duration = 0.5f;
        float curTime = 0f;

        loadingBar.gameObject.SetActive(false);

        while (curTime < duration)
        {
            rect.offsetMin = new Vector2(Mathf.SmoothStep(0, screenWidth, curTime / duration), rect.offsetMin.y);


            curTime += Time.unscaledDeltaTime;
            curTime = Mathf.Clamp(curTime, 0f, duration);
            yield return null;
        }

        rect.gameObject.SetActive(false);

        // Resetting the left offset after disabling leaves the panel ready to cover the full width
        // on the next fade-in.
        rect.offsetMin = new Vector2(0f, rect.offsetMin.y);
    }
}

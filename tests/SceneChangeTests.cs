/*
 * Follows scene changes through InfoUIControl and its parts. A scene load must first cover the
 * screen with the overlay and a blocking clone, then load the scene with a loading text, and
 * finally uncover it, raising the faded-out event once. Separate tests drive the sliding overlay
 * on a canvas built by hand, and check that ControlLoader creates missing singletons.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneChangeTests : GameTest
{
    [Fact]
    public void LoadSceneCoversTheScreenLoadsTheSceneAndUncoversIt()
    {
        Boot();
        GameObject canvas = SceneBuilder.Child(new GameObject("UI"), "Canvas");
        InfoUIControl info = InfoUIControl.instance;
        int fadedOut = 0;
        // Counts faded-out events; the handler is removed again so it does not outlive the test.
        InfoUIControl.sceneTransitionFadedOut onFadedOut = () => fadedOut++;
        InfoUIControl.OnSceneTransitionFadedOut += onFadedOut;

        info.LoadScene("Battle");

        Assert.Equal(InfoUIControl.SceneTransitionState.FadingIn, info.sceneTransitionState);
        // Exactly one clone of the blocking overlay template is expected while the screen is
        // covered.
        Assert.Single(canvas.transform.GetComponentsInChildren<Transform>(true), t => t.name.StartsWith("BlockingOverlay_Template"));
        Assert.True(info.transform.Find("Canvas/TransitionOverlay").gameObject.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Battle", 200));
        Assert.StartsWith("Loading: ", info.transform.Find("Canvas/LoadingBar/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.True(EngineLoop.RunUntil(() => fadedOut == 1, 200));
        InfoUIControl.OnSceneTransitionFadedOut -= onFadedOut;

        // Once uncovered, the state is Ready, the overlay is off, a battle track from the list is
        // picked and the shadow distance is 100.
        Assert.Equal(InfoUIControl.SceneTransitionState.Ready, info.sceneTransitionState);
        Assert.False(info.transform.Find("Canvas/TransitionOverlay").gameObject.activeSelf);
        Assert.Contains(AudioControl.curBattleMusicName, AudioControl.battleMusicList);
        Assert.Equal(100f, QualitySettings.shadowDistance);
    }

    [Fact]
    public void SceneTransitionControlSlidesTheOverlayInAndOut()
    {
        GameObject canvas = SceneBuilder.Child(new GameObject("UI"), "Canvas");
        SceneBuilder.Child(canvas, "BlockingOverlay_Template").SetActive(false);
        GameObject bar = SceneBuilder.Child(canvas, "LoadingBar");
        SceneBuilder.Child(bar, "Frame");
        SceneBuilder.Child(bar, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        SceneBuilder.Child(SceneBuilder.Child(SceneBuilder.Child(bar, "Fill"), "Anchor"), "TextOverlap").AddComponent<TMPro.TextMeshProUGUI>();
        bar.AddComponent<ProgressBarControl>();
        SceneTransitionControl transition = SceneBuilder.Child(canvas, "TransitionOverlay").AddComponent<SceneTransitionControl>();
        RectTransform rect = transition.GetComponent<RectTransform>();
        // After the first frame the loading bar is expected to be hidden.
        EngineLoop.Frame();
        Assert.False(canvas.transform.Find("LoadingBar").gameObject.activeSelf);

        transition.FadeInOverlay();
        // After 40 frames the overlay fully covers the screen (offsetMax.x 0), the loading bar
        // shows, and the canvas has one child more than the three built here.
        EngineLoop.RunFrames(40);
        Assert.Equal(0f, rect.offsetMax.x);
        Assert.True(canvas.transform.Find("LoadingBar").gameObject.activeSelf);
        Assert.Equal(4, canvas.transform.childCount);

        transition.FadeOutOverlay();
        // Sliding out switches the overlay off and hides the bar, ending with offsetMin.x at 0.
        EngineLoop.RunFrames(40);
        Assert.False(transition.gameObject.activeSelf);
        Assert.False(canvas.transform.Find("LoadingBar").gameObject.activeSelf);
        Assert.Equal(0f, rect.offsetMin.x);
    }

    [Fact]
    public void ControlLoaderCreatesOnlyTheMissingSingletonsAndRemovesItself()
    {
        Boot();
        ParticleControl particles = ParticleControl.instance;
        new GameObject("UI");
        GameObject loader = new GameObject("ControlLoader", typeof(ControlLoader));

        EngineLoop.Frame();

        // Unity's == reports a destroyed object as null, so this shows the loader removed itself.
        Assert.True(loader == null);
        // The booted ParticleControl is kept, while BattleControl and TrailControl are created
        // under their own names.
        Assert.Same(particles, ParticleControl.instance);
        Assert.Equal("BattleControl", BattleControl.instance.name);
        Assert.Equal("TrailControl", TrailControl.instance.name);
    }
}

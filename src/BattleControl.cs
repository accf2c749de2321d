/*
 * Runs one battle scene from setup to result. The Initialize coroutine picks and loads a stage,
 * builds a character for each loadout, places the characters on spawn points and plays an intro
 * banner. After that, Update drives pausing, slow motion, camera and reverb effects and the
 * multiplayer clock. Characters report contacts through HandleCollision and
 * HandleProjectileCollision, which share the pair list in collisions (emptied by FixedUpdate) so
 * each pair is resolved once per window, then apply damage and call checkBattleOver.
 * checkBattleOver starts showBattleOverBanner, which closes canPause, shows the result and,
 * outside multiplayer, awards keys; EndBattle then loads either the next level or the setup scene.
 * The static mode, type and level fields carry state across those scene loads, and initialized is
 * set last in Initialize, so Update, FixedUpdate and TogglePause stay idle until setup has
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;
using TMPro;
using UnityEngine.UI;

public class BattleControl : MonoBehaviour
{
    /// <summary>
    /// Order matches team numbers 0 to 3 and the entries of teamColors; showBattleOverBanner casts
    /// a team index to this enum to build a label key from the name.
    /// </summary>
    public enum TeamNames
    {
        Red,
        Blue,
        Green,
        Purple
    }

    /// <summary>
    /// Indexed by loadout.playerNum, where 0 is the value Initialize treats as a bot;
    /// showBattleOverBanner casts a free-for-all winner's playerNum to this enum to build a label
    /// key.
    /// </summary>
    public enum PlayerNames
    {
        Computer,
        Player1,
        Player2,
        Player3,
        Player4,
        Player5,
        Player6,
        Player7,
        Player8
    }

    /// <summary>
    /// TeamBattle groups characters by loadout.teamNum and only hurts across teams; FreeForAll lets
    /// every contact do damage and ends when one character is left.
    /// </summary>
    public enum BattleType
    {
        TeamBattle,
        FreeForAll
    }

    /// <summary>
    /// Every mode except Multiplayer runs the level ladder: a random stage, enemies added per
    /// curLevel, no match clock, and key rewards on the result screen.
    /// </summary>
    public enum BattleMode
    {
        Singleplayer,
        Coop,
        Multiplayer
    }

    /// <summary>
    /// Cap on tracked projectiles in AddProjectileToList; past it, the oldest live projectile is
    /// destroyed.
    /// </summary>
    int maxProjectileCount = 30;
    /// <summary>
    /// FixedUpdate skips this many fixed steps and empties collisions on the next one, so the list
    /// is cleared once every 11 steps.
    /// </summary>
    int clearInterval = 10;
    /// <summary>
    /// Physics step of 0.004 s, i.e. 250 steps per second of game time; applied in Initialize and
    /// again in OnDestroy.
    /// </summary>
    float defaultTimeStep = 0.004f;
    /// <summary>
    /// Caps the game time Unity may advance in one frame at one 60th of a second.
    /// </summary>
    float defaultMaxTimeStep = 1f / 60f;
    /// <summary>
    /// Lowest time scale slow motion reaches; Update also maps this value to full strength of the
    /// camera effects.
    /// </summary>
    float slowMoTimeScale = 0.25f;
    /// <summary>
    /// Blend position for slow motion: 1 is full speed, 0 is slowMoTimeScale, and the time scale is
    /// Lerp(0.25, 1, value^4).
    /// </summary>
    float slowMoLerpValue = 1f;
    /// <summary>
    /// Reverb room level saved when pausing and written back on resume; -10000 is the quietest room
    /// setting.
    /// </summary>
    float previousReverbValue = -10000f;
    /// <summary>
    /// Scale applied to the contact normal when hit bones are pushed apart.
    /// </summary>
    float pushForce = 100f;
    /// <summary>
    /// Time scale saved at pause, so a slow motion in progress continues after resuming.
    /// </summary>
    float curTimeScale = 1f;
    /// <summary>
    /// Real seconds between sudden-death damage rounds; suddenDeathCurTime counts down from it and
    /// is reset to it after each round.
    /// </summary>
    float suddenDeathMaxTime = 5f;
    float suddenDeathCurTime = 5f;
    /// <summary>
    /// Set by checkBattleOver in team battles only, and read by EndBattle, where 0 means the
    /// players won; stays -1 through free-for-all.
    /// </summary>
    int winningTeamIndex = -1;
    /// <summary>
    /// Key progress in percent of a key, awarded for winning each level and indexed by curLevel 1
    /// to 10, so entry 0 is never read by the ladder; e.g. winning level 10 adds 500, five whole
    /// keys.
    /// </summary>
    int[] levelRewards = { 0, 30, 50, 70, 90, 120, 140, 160, 180, 200, 500 };

    /// <summary>
    /// Singleton set in Awake; IsInitialized checks it before reporting readiness.
    /// </summary>
    public static BattleControl instance = null;
    /// <summary>
    /// Indexed by team number: damage tints use the attacker's entry and a multiplayer team win
    /// colors the banner text with the winner's.
    /// </summary>
    public static Color32[] teamColors = { new Color32(255, 093, 000, 255), new Color32(093, 231, 231, 255), new Color32(103, 255, 000, 255), new Color32(193, 092, 248, 255) };
    /// <summary>
    /// These statics outlive scene loads: EndBattle raises curLevel and reloads the Battle scene,
    /// and the next Initialize reads the new value.
    /// </summary>
    public static BattleMode battleMode = BattleMode.Singleplayer;
    public static BattleType battleType = BattleType.TeamBattle;
    public static int curLevel = 1;
    public bool paused = false;
    public bool battleStarted = false;
    public bool battleOver = false;
    /// <summary>
    /// Open only from the end of the intro banner until showBattleOverBanner starts; it gates
    /// pausing, the match clock, sudden-death rounds and a second end banner.
    /// </summary>
    public bool canPause = false;
    /// <summary>
    /// Set once the clock reaches zero; Update then stops the normal countdown and runs damage
    /// rounds instead.
    /// </summary>
    public bool suddenDeath = false;

    /// <summary>
    /// Set at the very end of Initialize; until then Update, FixedUpdate and TogglePause do
    /// nothing.
    /// </summary>
    private bool initialized = false;
    private GameObject charactersRoot;
    /// <summary>
    /// Every spawned character in loadout order, dead ones included; in free-for-all an index into
    /// this list serves as the winner index.
    /// </summary>
    private List<CharacterControl> characters;
    private List<GameObject> projectileList;
    /// <summary>
    /// Flat list of pairs [A, B, A, B, ...] of characters that already hit each other; both hit
    /// handlers skip a recorded pair in either order until FixedUpdate empties the list.
    /// </summary>
    private List<CharacterControl> collisions;
    private int clearTimer = 0;
    /// <summary>
    /// Real seconds left during which slow motion is held at slowMoTimeScale, whatever the
    /// characters are doing.
    /// </summary>
    private float forcedSlowMoTimer = 0;
    /// <summary>
    /// Multiplayer match length in seconds; 0 means no clock is shown or run.
    /// </summary>
    private int timeLimit = 0;
    private float timeRemaining;
    private TextMeshProUGUI timeLimitText;

    //============================================================

    void Awake()
    {
        // Keeps the first instance; a later one removes its whole GameObject.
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

    void Start()
    {
        // Marks every audio source under UI, inactive ones included, to keep playing while
        // TogglePause sets AudioListener.pause, so interface sounds stay audible in the pause
        // menu.
        Transform[] uIObjects = GameObject.Find("UI").GetComponentsInChildren<Transform>(true);
        AudioSource audioSource = null;
        for (int i = 0; i < uIObjects.Length; i++)
        {
            audioSource = uIObjects[i].GetComponent<AudioSource>();
            if (audioSource != null)
            {
                audioSource.ignoreListenerPause = true;
            }
        }

        // Locks and hides the cursor during play when settings say not to show it; TogglePause and
        // the end banner release it again.
        if (SettingsControl.gameSettings.showCursor == false)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        StartCoroutine(Initialize());
    }

    void OnEnable()
    {
    }

    void initialize()
    {
        StartCoroutine(Initialize());
    }

    /// <summary>
    /// Time and AudioListener settings are global and outlive this scene, so a slow-motion or
    /// paused state is cleared here rather than carried into the next scene.
    /// </summary>
    void OnDestroy()
    {
        Time.timeScale = 1f;
        Time.fixedDeltaTime = defaultTimeStep;
        Time.maximumDeltaTime = defaultMaxTimeStep;

        paused = false;
        AudioListener.pause = false;
    }

    /// <summary>
    /// Uses unscaled time throughout, so its own timers keep running at real speed under slow
    /// motion.
    /// </summary>
    void Update()
    {
        if (initialized)
        {
            // Keyboard is checked first; the controller loop runs only when no key was pressed and
            // breaks on the first press, so one frame toggles the pause at most once.
            if (Input.GetKeyDown(KeyCode.P) || Input.GetKeyDown(KeyCode.Escape))
            {
                TogglePause();
            }
            else
            {
                for (int i = 0; i < ControllerControl.instance.controllerActionSets.Length; i++)
                {
                    if (ControllerControl.instance.controllerActionSets[i].Pause.WasPressed)
                    {
                        TogglePause();
                        break;
                    }
                }
            }

            if (!paused)
            {
                // While a forced slow motion from a hit is held, the time scale it set stays in
                // place and character slow-mo use is ignored.
                if (forcedSlowMoTimer > 0)
                {
                    forcedSlowMoTimer -= Time.unscaledDeltaTime;
                    if (forcedSlowMoTimer < 0)
                    {
                        forcedSlowMoTimer = 0;
                    }
                }
                else
                {
                    // Any single character using slow motion slows the whole game.
                    bool usingSlowMo = false;
                    for (int i = 0; i < characters.Count; i++)
                    {
                        if (characters[i].usingSlowMo)
                        {
                            usingSlowMo = true;
                            break;
                        }
                    }

                    if (usingSlowMo)
                    {
                        // The blend drops by 2 per real second, so full speed to full slow takes
                        // 0.5 s; the 4th power makes the speed fall quickly at first, e.g. a blend
                        // of 0.5 already gives 0.25 + 0.75 * 0.0625 ≈ 0.297.
                        slowMoLerpValue = Mathf.Clamp01(slowMoLerpValue - (Time.unscaledDeltaTime * 2));
                        Time.timeScale = Mathf.Clamp01(Mathf.Lerp(slowMoTimeScale, 1f, Mathf.Pow(slowMoLerpValue, 4)));
                    }
                    else if (slowMoLerpValue < 1f)
                    {
                        slowMoLerpValue = Mathf.Clamp01(slowMoLerpValue + (Time.unscaledDeltaTime * 2));
                        Time.timeScale = Mathf.Clamp01(Mathf.Lerp(slowMoTimeScale, 1f, Mathf.Pow(slowMoLerpValue, 4)));
                    }
                }

                // Maps the time scale onto 0 at full speed and 1 at slowMoTimeScale: 0.25 gives 1,
                // 0.625 gives 0.5, 1 gives 0. That value scales motion blur, vignette (up to 0.2)
                // and chromatic aberration (up to 15).
                float cameraChangeValue = (Time.timeScale - slowMoTimeScale) / (1f - slowMoTimeScale);
                cameraChangeValue = 1 - cameraChangeValue;

                if (CameraControl.IsInitialized())
                {
                    CameraControl.instance.GetComponent<CameraMotionBlur>().previewScale = Vector3.one * cameraChangeValue;
                    CameraControl.instance.GetComponents<VignetteAndChromaticAberration>()[0].intensity = cameraChangeValue * 0.2f;
                    CameraControl.instance.GetComponents<VignetteAndChromaticAberration>()[0].chromaticAberration = cameraChangeValue * 15;
                }

                // The reverb filter is looked up on the camera first, then on its AudioListener
                // child.
                AudioReverbFilter reverb = GameObject.Find("Main Camera").GetComponent<AudioReverbFilter>();
                if (reverb == null)
                {
                    reverb = GameObject.Find("Main Camera/AudioListener").GetComponent<AudioReverbFilter>();
                }
                // Reverb fades out at 3000 per real second, so the -1000 written on a kill reaches
                // the -10000 floor after 3 s.
                if (reverb.room > -10000)
                {
                    reverb.room = Mathf.Clamp(reverb.room - Time.unscaledDeltaTime * 3000, -10000f, 0);
                }

                // The match clock runs on unscaled time so slow motion does not stretch it, and
                // only while canPause is open, i.e. after the intro and before the end banner.
                if (timeLimit > 0 && !suddenDeath && canPause)
                {
                    timeRemaining -= Time.unscaledDeltaTime;
                    if (timeRemaining <= 0f)
                    {
                        timeRemaining = 0f;

                        if (!suddenDeath)
                        {
                            // startSuddenDeath sets suddenDeath before its first yield, so later
                            // frames take the sudden-death branch instead of starting it again.
                            StartCoroutine(startSuddenDeath());
                        }
                    }

                    updateTimeLimitText();
                }
                else if (suddenDeath)
                {
                    if (canPause)
                    {
                        // Every suddenDeathMaxTime real seconds each living character takes a
                        // round of damage; the text shows the time to the next round.
                        suddenDeathCurTime -= Time.unscaledDeltaTime;
                        if (suddenDeathCurTime <= 0f)
                        {
                            inflictSuddenDeathDamage();
                            suddenDeathCurTime = suddenDeathMaxTime;
                        }

                        updateTimeLimitText();
                    }
                    else
                    {
                        // Once the end banner has closed canPause, the countdown is hidden.
                        timeLimitText.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    void FixedUpdate()
    {
        if (initialized)
        {
            if (!paused)
            {
                // Counts fixed steps; on the 11th (clearTimer already at 10) the pair list is
                // emptied and the count restarts, so a pair deals damage at most once per 11
                // steps, 0.044 s of game time at the 0.004 s step.
                if (clearTimer < clearInterval)
                {
                    clearTimer++;
                    return;
                }
                if (collisions.Count > 0)
                {
                    collisions.Clear();
                }
                clearTimer = 0;
            }
        }
    }

    IEnumerator prepareForInitialization()
    {
        while (!StageControl.IsInitialized())
        {
            yield return null;
        }
        Initialize();
    }

    /// <summary>
    /// Returns false when no instance exists yet and while Initialize is still running.
    /// </summary>
    public static bool IsInitialized()
    {
        return instance != null && instance.initialized;
    }

    /// <summary>
    /// Coroutine started from Start: it does all setup, waits for the scene transition, plays the
    /// intro banner, and only then sets initialized.
    /// </summary>
    public IEnumerator Initialize()
    {
        if (!initialized)
        {
            // Same list object as BattleSetupControl.loadouts, so enemies added below stay in it;
            // EndBattle trims them off again.
            List<Loadout> loadouts = BattleSetupControl.loadouts;

            timeLimitText = GameObject.Find("UI/Canvas/TimeLimit").GetComponent<TextMeshProUGUI>();

            if (battleMode != BattleMode.Multiplayer)
            {
                timeLimitText.gameObject.SetActive(false);

                List<string> stageList = StageControl.GetStageList();
                // From level 2 on, the stage currently loaded is removed from the pool before the
                // random pick, so two levels in a row use different stages.
                if (curLevel > 1)
                {
                    stageList.Remove(StageControl.GetCurStageName());
                }
                int i = Random.Range(0, stageList.Count);
                BattleSetupControl.selectedStage = stageList[i];
                spawnSingleplayerEnemies(loadouts);
            }
            else
            {
                // The setting is in minutes; e.g. 3 gives 180 s and the text starts at 3:00.
                timeLimit = SettingsControl.gameSettings.multiplayerTimeLimit * 60;
                if (timeLimit > 0)
                {
                    timeRemaining = timeLimit;
                    updateTimeLimitText();
                }
                else
                {
                    timeLimitText.gameObject.SetActive(false);
                }
            }

            Time.timeScale = 1f;
            print(battleType);

            // Stage scale is half the largest character size, rounded down and at least 1: sizes
            // {1, 4} give 2, {1, 2} give 1, and all 1s give 0, raised to 1.
            int sizeMult = 1;
            for (int i = 0; i < loadouts.Count; i++)
            {
                sizeMult = Mathf.Max(sizeMult, loadouts[i].sizeMult);
            }
            sizeMult = Mathf.Max(1, sizeMult / 2);
            StageControl.LoadStage(BattleSetupControl.selectedStage, sizeMult);

            // Shadows reach 100 units per unit of the loaded stage's scale.
            QualitySettings.shadowDistance = 100 * StageControl.GetCurSizeMult();

            CameraControl.instance.Initialize();
            TrailControl.instance.Initialize();
            UIControl.instance.Initialize();

            projectileList = new List<GameObject>(maxProjectileCount);

            Time.fixedDeltaTime = defaultTimeStep;
            Time.maximumDeltaTime = defaultMaxTimeStep;

            characters = new List<CharacterControl>();
            collisions = new List<CharacterControl>();
            charactersRoot = new GameObject("Characters");

            // Each loadout becomes an armature prefab loaded by name from Resources, with a
            // CharacterControl added and parented under the Characters root.
            for (int i = 0; i < loadouts.Count; i++)
            {
                Loadout loadout = loadouts[i];

                GameObject newObject = (GameObject)Instantiate(Resources.Load("Armatures/" + loadout.armatureName));
                newObject.name = loadout.armatureName;

                CharacterControl character = newObject.AddComponent<CharacterControl>();
                character.loadout = loadout;

                newObject.transform.parent = charactersRoot.transform;

                characters.Add(character);
            }

            // Every character is initialized in a pass of its own before the next pass adds bot
            // control and unlocks bones.
            for (int i = 0; i < characters.Count; i++)
            {
                characters[i].Initialize();
            }

            for (int i = 0; i < characters.Count; i++)
            {
                // playerNum 0 gets bot control; root bones stay locked until the intro banner has
                // finished.
                if (characters[i].loadout.playerNum == 0)
                {
                    characters[i].AddBotControl();
                }

                characters[i].UnlockAllNonRootBones();
            }

            // The camera's character list is refreshed once all characters exist, before they are
            // moved to their spawn points.
            CameraControl.instance.UpdateCharacterList();

            setSpawnPositions();

            for (int i = 0; i < characters.Count; i++)
            {
                // Turns each character toward x = 0: left of the origin it gets yaw 90, otherwise
                // yaw -90.
                characters[i].transform.eulerAngles = new Vector3(0, 90 - (characters[i].transform.position.x < 0 ? 0 : 180), 0);
            }

            // Releases assets no longer referenced after loading, then compiles shaders now
            // instead of on first use during the fight.
            Resources.UnloadUnusedAssets();

            Shader.WarmupAllShaders();

            // Banner animation: scale grows from 1 to 5 over one real second, opacity stays at 1
            // until 60% of the way, then falls linearly to 0.
            float lerpValue = 0f;
            float startBannerSize = 1f;
            float targetBannerSize = 5f;
            float bannerSize = 1f;
            float bannerScaleSpeed = 1f;
            float alpha = 1f;
            float fadeThreshold = 0.6f;
            RectTransform bannerTransform;
            // The level ladder shows a banner carrying the level number; multiplayer shows the
            // fight banner.
            if (battleMode != BattleMode.Multiplayer)
            {
                bannerTransform = GameObject.Find("UI/Canvas/LevelBanner").GetComponent<RectTransform>();

                Transform levelText = bannerTransform.Find("Text");
                levelText.GetComponent<UIObjectData>().SetLabelKey("<Battle_Level>", new string[1] { curLevel.ToString() });
            }
            else
            {
                bannerTransform = GameObject.Find("UI/Canvas/FightBanner").GetComponent<RectTransform>();
            }
            CanvasGroup bannerCanvasGroup = bannerTransform.GetComponent<CanvasGroup>();

            // Music and the banner wait until the scene transition reports Ready.
            while (InfoUIControl.instance.sceneTransitionState != InfoUIControl.SceneTransitionState.Ready)
            {
                yield return null;
            }
            AudioControl.instance.PlayCurrentBattleMusic();

            yield return new WaitForSecondsRealtime(0.1F);
            bannerTransform.gameObject.SetActive(true);
            AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.BattleStart, Vector3.zero);
            while (lerpValue < 1)
            {
                lerpValue += Time.unscaledDeltaTime * bannerScaleSpeed;
                lerpValue = Mathf.Min(lerpValue, 1f);
                bannerSize = Mathf.Lerp(startBannerSize, targetBannerSize, lerpValue);
                bannerTransform.localScale = new Vector3(bannerSize, bannerSize, 1f);

                if (lerpValue >= fadeThreshold)
                {
                    // E.g. lerpValue 0.8 gives 1 - 0.2 / 0.4 = 0.5, and at 1 the alpha is 0.
                    alpha = 1f - ((lerpValue - fadeThreshold) / (1f - fadeThreshold));
                    bannerCanvasGroup.alpha = alpha;
                }
                yield return null;
            }

            bannerTransform.gameObject.SetActive(false);

            // Only now can characters move away from their spawn points.
            for (int i = 0; i < characters.Count; i++)
            {
                characters[i].UnlockRootBone();
            }

            // canPause opens the clock and pausing; initialized, set last, lets Update and
            // FixedUpdate start their work.
            battleStarted = true;
            canPause = true;
            initialized = true;
            yield return null;
        }
        else
        {
            Debug.LogWarning(GetType() + " has already been initialized.");
        }
    }

    public void TogglePause()
    {
        // Ignored until setup ends, once the end banner has closed canPause, and while a scene
        // transition is running.
        if (initialized && canPause && InfoUIControl.instance.sceneTransitionState == InfoUIControl.SceneTransitionState.Ready)
        {
            paused = !paused;

            // With the cursor hidden in settings, it is freed while paused or after the battle
            // ends, and locked again on resume otherwise.
            if (SettingsControl.gameSettings.showCursor == false)
            {
                Cursor.lockState = paused || battleOver ? CursorLockMode.None : CursorLockMode.Locked;
                Cursor.visible = paused || battleOver;
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }

            if (paused)
            {
                // Saves the current scale, which may be a slow-motion one, before freezing game
                // time.
                curTimeScale = Time.timeScale;
                Time.timeScale = 0;

                UIControl.instance.transform.Find("Canvas/PauseMenuControl").GetComponent<PauseMenuControl>().OpenPauseMenu();

                // Pauses all audio except the sources set to ignore the listener pause in Start,
                // and mutes reverb after saving its level.
                AudioListener.pause = true;
                AudioReverbFilter reverb = GameObject.Find("Main Camera").GetComponent<AudioReverbFilter>();
                previousReverbValue = reverb.room;
                reverb.room = -10000f;
            }
            else
            {
                // Restores the saved scale, so slow motion resumes where it stopped.
                Time.timeScale = curTimeScale;

                UIControl.instance.transform.Find("Canvas/PauseMenuControl").GetComponent<PauseMenuControl>().ClosePauseMenu();

                AudioListener.pause = false;
                GameObject.Find("Main Camera").GetComponent<AudioReverbFilter>().room = previousReverbValue;
            }
            // The pause menu's own sound plays on both opening and closing.
            UIControl.instance.transform.Find("Canvas/PauseMenuControl").GetComponent<AudioSource>().Play();

            // Background blur is on only while paused.
            GameObject.Find("Main Camera").GetComponent<BlurOptimized>().enabled = paused;
        }
    }

    public void EndBattle()
    {
        battleOver = true;
        if (battleMode != BattleMode.Multiplayer)
        {

            // Keeps the first 1 (singleplayer) or 2 (coop) loadouts, the players, and drops the
            // enemies Initialize appended; e.g. coop with 3 enemies has 5 entries, and indexes 4,
            // 3 and 2 are removed.
            int count = battleMode == BattleMode.Singleplayer ? 1 : 2;
            List<Loadout> loadouts = BattleSetupControl.loadouts;
            for (int i = loadouts.Count - 1; i >= count; i--)
            {
                loadouts.RemoveAt(i);
            }

            // Team 0 is the players' side, since the ladder creates enemies on team 1. Level 10 is
            // the last: a win there also resets to level 1 and returns to setup.
            if (winningTeamIndex == 0 && curLevel < 10)
            {
                curLevel++;
                InfoUIControl.instance.LoadScene("Battle");
            }
            else
            {
                curLevel = 1;
                BattleSetupControl.selectedStage = null;
                InfoUIControl.instance.LoadScene("BattleSetup");
            }
        }
        else
        {
            InfoUIControl.instance.LoadScene("BattleSetup");
        }
        // Pending sound effects and the music are cleared as the next scene loads.
        AudioControl.instance.ClearSoundEffects();
        AudioControl.instance.SetBackgroundMusic(null);
    }

    /// <summary>
    /// Resolves a bone of characterA touching a bone of another character; characterB is found
    /// through the collided object's BoneControl.
    /// </summary>
    public void HandleCollision(CharacterControl characterA, int boneNumA, Collision collision, BoneControl boneControlA, BoneControl boneControlB)
    {
        CharacterControl characterB = collision.gameObject.GetComponent<BoneControl>().GetCharacter();

        bool skip = false;

        // Steps through the pair list two entries at a time and matches the pair in either order.
        for (int i = 0; i < collisions.Count - 1; i += 2)
        {
            if ((collisions[i] == characterA && collisions[i + 1] == characterB) ||
                (collisions[i] == characterB && collisions[i + 1] == characterA))
            {
                skip = true;
            }
        }

        if (!skip)
        {
            // Same-team contacts do nothing in team battles; in free-for-all every pair counts.
            if (characterA.loadout.teamNum != characterB.loadout.teamNum || battleType == BattleType.FreeForAll)
            {
                int boneNumB = collision.gameObject.GetComponent<BoneControl>().GetBoneNum();

                // Each hit bone's stats come from the first layer of its body part.
                Stats stats_A = characterA.GetBodyPartLayers()[boneNumA][0].stats;
                Stats stats_B = characterB.GetBodyPartLayers()[boneNumB][0].stats;

                // Both bones must still have health; the pair is recorded before any damage, so
                // further contacts between them are skipped until the next clear.
                if (stats_A.GetCurHealth() > 0 && stats_B.GetCurHealth() > 0)
                {
                    collisions.Add(characterA);
                    collisions.Add(characterB);

                    // Each side's velocity is stopped, then its bone is pushed along the contact
                    // normal, A with it and B against it, scaled by pushForce.
                    characterA.stopAllVelocity();
                    characterA.PushBone(boneNumA, collision.contacts[0].normal * pushForce, collision.contacts[0].point);

                    characterB.stopAllVelocity();
                    characterB.PushBone(boneNumB, -collision.contacts[0].normal * pushForce, collision.contacts[0].point);

                    // Damage is crossed over: each side takes the other's melee damage.
                    int damageToA = stats_B.GetMeleeDamage();
                    int damageToB = stats_A.GetMeleeDamage();

                    int killCount = 0;

                    // Weapon bones take no damage. A false return from DamageBone counts as a kill
                    // and hides that character's marker; a mutual kill counts 2.
                    if (boneControlA.boneType != BoneControl.BoneType.Weapon)
                    {
                        if (!characterA.DamageBone(boneNumA, damageToA, teamColors[characterB.loadout.teamNum]))
                        {
                            killCount++;
                            UIControl.instance.HidePlayerMarker(characterA);
                        }
                    }
                    if (boneControlB.boneType != BoneControl.BoneType.Weapon)
                    {
                        if (!characterB.DamageBone(boneNumB, damageToB, teamColors[characterA.loadout.teamNum]))
                        {
                            killCount++;
                            UIControl.instance.HidePlayerMarker(characterB);
                        }
                    }

                    // A plain hit gives a light shake and 0.1 s of forced slow motion. Any kill
                    // first checks for the end of the battle, then gives a heavy shake and 2 s of
                    // slow motion, and sets reverb to -1000, which Update fades out.
                    if (killCount == 0)
                    {
                        CameraControl.instance.ShakeCamera(0.5f, 5f, 0.3f);
                        forceSlowMo(0.1f);
                    }
                    else
                    {
                        checkBattleOver();
                        if (battleOver)
                        {
                            CameraControl.instance.ShakeCamera(4f, 2f, 2f);
                            forceSlowMo(2f);
                        }
                        else
                        {
                            CameraControl.instance.ShakeCamera(4f, 2f, 2f);
                            forceSlowMo(2f);
                        }
                        GameObject.Find("Main Camera").GetComponent<AudioReverbFilter>().room = -1000;
                    }

                    //particle & sound effects
                    if (boneControlA.boneType != BoneControl.BoneType.Weapon || boneControlB.boneType != BoneControl.BoneType.Weapon)
                    {
                        // Blood appears when at least one flesh bone was hit. Flesh on flesh plays
                        // the melee sound; weapon on flesh plays a sound chosen by the weapon
                        // side's type.
                        ParticleControl.instance.SpawnParticle("Blood/BloodExplosion", collision.contacts[0].point, Quaternion.identity, Vector3.one);
                        if (boneControlA.boneType != BoneControl.BoneType.Weapon && boneControlB.boneType != BoneControl.BoneType.Weapon)
                        {
                            // The 0.8 or 1 value and the two flags passed here depend only on
                            // whether anything died.
                            AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.HitMelee, collision.contacts[0].point, true, killCount > 0 ? 0.8f : 1f, killCount == 0, killCount > 0);
                        }
                        else
                        {
                            // If A's bone is flesh, the weapon bone is B's, so B's stats give the
                            // type; types other than Sharp and Blunt play no sound.
                            ItemCreator.WeaponType weaponType;
                            if (boneControlA.boneType != BoneControl.BoneType.Weapon)
                                weaponType = stats_B.weaponType;
                            else
                                weaponType = stats_A.weaponType;

                            if (weaponType == ItemCreator.WeaponType.Sharp)
                            {
                                AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.HitWeaponSharp, collision.contacts[0].point, true, killCount > 0 ? 0.8f : 1f, killCount == 0, killCount > 0);
                            }
                            else if (weaponType == ItemCreator.WeaponType.Blunt)
                            {
                                AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.HitWeaponBlunt, collision.contacts[0].point, true, killCount > 0 ? 0.8f : 1f, killCount == 0, killCount > 0);
                            }
                        }
                    }
                    else
                    {
                        // Weapon on weapon is a block: a ring effect facing along the contact
                        // normal and the block sound.
                        ParticleControl.instance.SpawnParticle("Combat/Nova/CircleNova", collision.contacts[0].point, Quaternion.LookRotation(collision.contacts[0].normal, Vector3.up), Vector3.one);
                        AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.Block, collision.contacts[0].point, true, killCount > 0 ? 0.8f : 1f, killCount == 0, killCount > 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// characterA is used only for the team check, the pair record and the damage tint; damage and
    /// push go to characterB alone.
    /// </summary>
    public void HandleProjectileCollision(CharacterControl characterA, ProjectileControl projectileControl, Collision collision)
    {
        CharacterControl characterB = collision.gameObject.GetComponent<BoneControl>().GetCharacter();
        BoneControl boneControlB = collision.gameObject.GetComponent<BoneControl>();
        bool skip = false;

        for (int i = 0; i < collisions.Count - 1; i += 2)
        {
            if ((collisions[i] == characterA && collisions[i + 1] == characterB) ||
                (collisions[i] == characterB && collisions[i + 1] == characterA))
            {
                skip = true;
            }
        }

        if (!skip)
        {
            if (characterA.loadout.teamNum != characterB.loadout.teamNum || battleType == BattleType.FreeForAll)
            {
                int boneNumB = collision.gameObject.GetComponent<BoneControl>().GetBoneNum();

                Stats stats = projectileControl.stats;

                // Only the target bone needs health; damage is the projectile's own ranged damage,
                // not a character's.
                if (characterB.GetBodyPartLayers()[boneNumB][0].stats.GetCurHealth() > 0)
                {
                    collisions.Add(characterA);
                    collisions.Add(characterB);

                    characterB.PushBone(boneNumB, -collision.contacts[0].normal * pushForce, collision.contacts[0].point);

                    bool bWasKilled = false;

                    // A weapon bone takes no damage, but the pair is still recorded and the push
                    // still applied.
                    if (boneControlB.boneType != BoneControl.BoneType.Weapon)
                    {
                        if (!characterB.DamageBone(boneNumB, stats.rangedDamage, teamColors[characterA.loadout.teamNum]))
                        {
                            bWasKilled = true;
                            UIControl.instance.HidePlayerMarker(characterB);
                        }
                    }

                    // Same feedback as melee: light shake for a hit; for a kill an end check,
                    // heavy shake, 2 s slow motion and a reverb burst.
                    if (!bWasKilled)
                    {
                        CameraControl.instance.ShakeCamera(0.5f, 5f, 0.3f);
                        forceSlowMo(0.1f);
                    }
                    else
                    {
                        checkBattleOver();
                        if (battleOver)
                        {
                            CameraControl.instance.ShakeCamera(4f, 2f, 2f);
                            forceSlowMo(2f);
                        }
                        else
                        {
                            CameraControl.instance.ShakeCamera(4f, 2f, 2f);
                            forceSlowMo(2f);
                        }
                        GameObject.Find("Main Camera").GetComponent<AudioReverbFilter>().room = -1000;
                    }
                    //particle & sound effects
                    if (boneControlB.boneType != BoneControl.BoneType.Weapon)
                    {
                        // Flesh hits pick a sound by projectile type; Magic is tested on its own
                        // and also has a sound when blocked.
                        ParticleControl.instance.SpawnParticle("Blood/BloodExplosion", collision.contacts[0].point, Quaternion.identity, Vector3.one);


                        if (projectileControl.projectileType == ItemCreator.ProjectileType.Sharp)
                        {
                            AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ProjectileSharpHitFlesh, collision.contacts[0].point, true, bWasKilled ? 0.8f : 1f, !bWasKilled, bWasKilled);
                        }
                        else if (projectileControl.projectileType == ItemCreator.ProjectileType.Blunt)
                        {
                            AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ProjectileBluntHitEnemy, collision.contacts[0].point, true, bWasKilled ? 0.8f : 1f, !bWasKilled, bWasKilled);
                        }
                        if (projectileControl.projectileType == ItemCreator.ProjectileType.Magic)
                        {
                            AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ProjectileMagicHit, collision.contacts[0].point, true, bWasKilled ? 0.8f : 1f, !bWasKilled, bWasKilled);
                        }
                    }
                    else
                    {
                        // A hit on a weapon bone shows the block ring; magic projectiles keep
                        // their own hit sound there too.
                        ParticleControl.instance.SpawnParticle("Combat/Nova/CircleNova", collision.contacts[0].point, Quaternion.LookRotation(collision.contacts[0].normal, Vector3.up), Vector3.one);
                        if (projectileControl.projectileType == ItemCreator.ProjectileType.Magic)
                        {
                            AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ProjectileMagicHit, collision.contacts[0].point, true, bWasKilled ? 0.8f : 1f, !bWasKilled, bWasKilled);
                        }
                        else
                        {
                            AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.Block, collision.contacts[0].point, true, bWasKilled ? 0.8f : 1f, !bWasKilled, bWasKilled);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds at most maxProjectileCount projectiles. When full, entries whose objects are already
    /// destroyed (Unity compares them equal to null) are dropped first; only if none were is the
    /// oldest destroyed. E.g. 30 tracked with 3 destroyed leaves 27, and the new one makes 28.
    /// </summary>
    public void AddProjectileToList(GameObject projectile)
    {
        if (projectileList.Count >= maxProjectileCount)
        {
            for (int i = projectileList.Count - 1; i >= 0; i--)
            {
                if (projectileList[i] == null)
                {
                    projectileList.RemoveAt(i);
                }
            }

            if (projectileList.Count == maxProjectileCount)
            {
                if (projectileList[0] != null)
                {
                    Destroy(projectileList[0]);
                }
                projectileList.RemoveAt(0);
            }
        }

        projectileList.Add(projectile);
    }

    /// <summary>
    /// Returns the live list itself, dead characters included.
    /// </summary>
    public List<CharacterControl> GetCharacterList()
    {
        return characters;
    }

    /// <summary>
    /// Puts each character on a random free spawn point, drawing from a first pool and moving to a
    /// second only once the first is empty.
    /// </summary>
    void setSpawnPositions()
    {
        if (battleType == BattleType.TeamBattle)
        {
            List<Vector3[]> copyPoints = new List<Vector3[]>();
            List<List<Vector3>> spawnPoints_First = new List<List<Vector3>>();
            List<List<Vector3>> spawnPoints_Second = new List<List<Vector3>>();

            // Four teams, with one spawn array per team from the stage. Odd-indexed points form
            // the first pool and even ones the second: points p0 to p3 give first {p1, p3} and
            // second {p0, p2}.
            for (int i = 0; i < 4; i++)
            {
                copyPoints.Add(StageControl.instance.GetSpawnPoints(i));
                spawnPoints_First.Add(new List<Vector3>());
                spawnPoints_Second.Add(new List<Vector3>());
                for (int j = 0; j < copyPoints[i].Length; j++)
                {
                    if (j % 2 == 1)
                    {
                        spawnPoints_First[i].Add(copyPoints[i][j]);
                    }
                    else
                    {
                        spawnPoints_Second[i].Add(copyPoints[i][j]);
                    }
                }
            }

            // largest characters first, humans at the end of the list
            List<CharacterControl> characters_Sorted = new List<CharacterControl>();
            // ThenBy on a bool sorts false before true, so among equal sizes non-Human armatures
            // come first; larger characters therefore pick from the first pool before smaller
            // ones.
            characters_Sorted = characters
                .OrderByDescending(f => f.loadout.sizeMult)
                .ThenBy(f => f.loadout.armatureName == "Human").ToList();

            for (int i = 0; i < characters_Sorted.Count; i++)
            {
                // teamNum indexes the pools directly, so it must be 0 to 3. A chosen point is
                // removed so no two characters share it; with both pools empty the character keeps
                // its position and an error is logged.
                int teamIndex = characters_Sorted[i].loadout.teamNum;
                int pointIndex;
                if (spawnPoints_First[teamIndex].Count > 0)
                {
                    pointIndex = Random.Range(0, spawnPoints_First[teamIndex].Count);
                    characters_Sorted[i].transform.position = spawnPoints_First[teamIndex][pointIndex];
                    spawnPoints_First[teamIndex].RemoveAt(pointIndex);
                }
                else if (spawnPoints_Second[teamIndex].Count > 0)
                {
                    pointIndex = Random.Range(0, spawnPoints_Second[teamIndex].Count);
                    characters_Sorted[i].transform.position = spawnPoints_Second[teamIndex][pointIndex];
                    spawnPoints_Second[teamIndex].RemoveAt(pointIndex);
                }
                else
                {
                    Debug.LogError("ERROR: Not enough spawn points for team " + teamIndex);
                }
            }
        }
        else
        {
            // Free-for-all uses one shared set of points, with even indexes as the first pool this
            // time, and places characters in list order without sorting.
            Vector3[] copyPoints;
            List<Vector3> spawnPoints_First = new List<Vector3>();
            List<Vector3> spawnPoints_Second = new List<Vector3>();

            copyPoints = StageControl.instance.GetFreeForAllSpawnPoints();
            for (int i = 0; i < copyPoints.Length; i++)
            {
                if (i % 2 == 0)
                {
                    spawnPoints_First.Add(copyPoints[i]);
                }
                else
                {
                    spawnPoints_Second.Add(copyPoints[i]);
                }
            }

            for (int i = 0; i < characters.Count; i++)
            {
                int pointIndex;
                if (spawnPoints_First.Count > 0)
                {
                    pointIndex = Random.Range(0, spawnPoints_First.Count);
                    characters[i].transform.position = spawnPoints_First[pointIndex];
                    spawnPoints_First.RemoveAt(pointIndex);
                }
                else if (spawnPoints_Second.Count > 0)
                {
                    pointIndex = Random.Range(0, spawnPoints_Second.Count);
                    characters[i].transform.position = spawnPoints_Second[pointIndex];
                    spawnPoints_Second.RemoveAt(pointIndex);
                }
                else
                {
                    Debug.LogError("ERROR: Not enough spawn points for free-for-all");
                }
            }
        }
        return;
    }

    /// <summary>
    /// Starts the end banner when at most one side has anyone alive.
    /// </summary>
    void checkBattleOver()
    {
        if (battleType == BattleType.TeamBattle)
        {
            // Living characters are counted per team in four slots. indexOfLastTeam ends as the
            // highest team with survivors, or -1 if none; e.g. counts {0, 2, 0, 0} give one team
            // and winner 1.
            int[] teamCounts = new int[4];
            int teamsWithCount = 0;
            int indexOfLastTeam = -1;
            for (int i = 0; i < characters.Count; i++)
            {
                if (characters[i].GetIsAlive())
                {
                    teamCounts[characters[i].loadout.teamNum]++;
                }
            }
            for (int i = 0; i < teamCounts.Length; i++)
            {
                if (teamCounts[i] > 0)
                {
                    teamsWithCount++;
                    indexOfLastTeam = i;
                }
            }
            // The banner sets canPause to false, so a kill after the end, while the banner is
            // still fading, starts no second banner.
            if (teamsWithCount <= 1 && canPause)
            {
                winningTeamIndex = indexOfLastTeam;
                StartCoroutine(showBattleOverBanner(indexOfLastTeam));
            }
        }
        else
        {
            // Free-for-all uses the survivor's index in characters as the winner index and leaves
            // winningTeamIndex untouched; -1 means nobody survived.
            int charactersAlive = 0;
            int indexOfLastCharacter = -1;
            for (int i = 0; i < characters.Count; i++)
            {
                if (characters[i].GetIsAlive())
                {
                    charactersAlive++;
                    indexOfLastCharacter = i;
                }
            }
            if (charactersAlive <= 1 && canPause)
            {
                StartCoroutine(showBattleOverBanner(indexOfLastCharacter));
            }
        }
    }

    /// <summary>
    /// Deals 20 damage with a white tint to every non-weapon bone of each living character, then
    /// checks for the end of the battle.
    /// </summary>
    void inflictSuddenDeathDamage()
    {
        // charsAlive counts characters alive before this round, so the feedback below plays even
        // if the round kills everyone.
        int charsAlive = 0;
        for (int i = 0; i < characters.Count; i++)
        {
            if (characters[i].GetIsAlive())
            {
                charsAlive++;
                int boneCount = characters[i].GetBones().Length;
                for (int j = 0; j < boneCount; j++)
                {
                    if (!characters[i].IsBoneAWeapon(j))
                    {
                        characters[i].DamageBone(j, 20, Color.white);
                    }
                }
                // Characters killed by this round lose their marker; each character hit gets a
                // sound whose settings depend on whether it survived.
                if (!characters[i].GetIsAlive())
                    UIControl.instance.HidePlayerMarker(characters[i]);
                AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.HitMelee, characters[i].GetRootRbPos(), true, characters[i].GetIsAlive() ? 1f : 0.8f, characters[i].GetIsAlive(), !characters[i].GetIsAlive());
            }
        }
        checkBattleOver();
        // If the battle is still open, a light shake and 0.1 s of slow motion; if checkBattleOver
        // just closed canPause, a heavy shake and 2 s.
        if (charsAlive > 0)
        {
            if (canPause)
            {
                CameraControl.instance.ShakeCamera(0.5f, 5f, 0.3f);
                forceSlowMo(0.1f);
                return;
            }
            CameraControl.instance.ShakeCamera(4f, 2f, 2f);
            forceSlowMo(2f);
        }
    }

    /// <summary>
    /// Drops time to slowMoTimeScale at once and zeroes the blend, so Update ramps speed back up
    /// after the hold. The hold only lengthens: a 0.1 s call while 1.5 s remain leaves 1.5 s.
    /// </summary>
    void forceSlowMo(float duration)
    {
        if (duration > forcedSlowMoTimer)
        {
            forcedSlowMoTimer = duration;
        }

        Time.timeScale = slowMoTimeScale;
        slowMoLerpValue = 0;
    }

    /// <summary>
    /// Rounds the remaining seconds up, so the clock shows 0:01 until it truly reaches zero; e.g.
    /// 125.3 s becomes 126, shown as 2:06. In sudden death it shows the seconds to the next damage
    /// round with three decimals, e.g. 4.217.
    /// </summary>
    void updateTimeLimitText()
    {
        if (!suddenDeath)
        {
            int minutes = Mathf.CeilToInt(timeRemaining) / 60;
            int seconds = Mathf.CeilToInt(timeRemaining) % 60;
            timeLimitText.text = string.Format("{0}:{1:00}", minutes, seconds);
        }
        else
        {
            timeLimitText.text = string.Format("{0:0.000}", suddenDeathCurTime);
        }
    }

    /// <summary>
    /// Appends the enemies for curLevel to the shared loadouts list: all Human bots with playerNum
    /// 0 on team 1, differing in count, sizeMult and the flags passed to
    /// RandomizeSingleplayerEnemyLoadout. A level outside 1 to 10 adds none.
    /// </summary>
    void spawnSingleplayerEnemies(List<Loadout> loadouts)
    {
        Loadout newLoadout;

        switch (curLevel)
        {
            case 1:
                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 1 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, false, false, false, true, false, false);
                loadouts.Add(newLoadout);
                break;

            case 2:
                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 1 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, false, false, false, true, false, false);
                loadouts.Add(newLoadout);

                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 1 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, false, false, false, true, false, false);
                loadouts.Add(newLoadout);
                break;

            // A size 2 enemy still loads the stage at scale 1, since 2 / 2 = 1.
            case 3:
                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 2 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, false, false, false, true, false, false);
                loadouts.Add(newLoadout);
                break;

            case 4:
                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 1 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, false, true, true, true, true);
                loadouts.Add(newLoadout);

                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 1 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, false, true, true, true, true);
                loadouts.Add(newLoadout);
                break;
            case 5:
                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 1 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, false, false, true, true, true);
                loadouts.Add(newLoadout);

                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 1 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, false, true, true, true, true);
                loadouts.Add(newLoadout);

                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 1 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, false, true, true, true, true);
                loadouts.Add(newLoadout);
                break;

            case 6:
                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 2 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, false, true, true, true, true);
                loadouts.Add(newLoadout);

                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 2 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, false, false, true, true, true);
                loadouts.Add(newLoadout);
                break;

            case 7:
                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 1 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, true, true, true, true, true);
                loadouts.Add(newLoadout);
                break;

            case 8:
                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 1 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, true, true, true, true, true);
                loadouts.Add(newLoadout);

                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 1 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, true, true, true, true, true);
                loadouts.Add(newLoadout);
                break;

            case 9:
                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 2 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, true, true, true, true, true);
                loadouts.Add(newLoadout);
                break;

            case 10:
                // sizeMult 4 makes Initialize load the stage at scale 2 and shadow distance 200.
                newLoadout = new Loadout() { armatureName = "Human", playerNum = 0, teamNum = 1, sizeMult = 4 };
                BattleSetupControl.RandomizeSingleplayerEnemyLoadout(newLoadout, true, true, true, true, true, true);
                loadouts.Add(newLoadout);
                break;
        }
    }

    IEnumerator startSuddenDeath()
    {
        // Set before the first yield, so Update does not start this coroutine a second time.
        suddenDeath = true;
        timeLimitText.color = Color.red;

        float lerpValue = 0f;
        float startBannerSize = 1f;
        float targetBannerSize = 5f;
        float bannerSize = 1f;
        float bannerScaleSpeed = 1f;
        float alpha = 1f;
        float fadeThreshold = 0.6f;
        RectTransform bannerTransform;
        bannerTransform = GameObject.Find("UI/Canvas/FightBanner").GetComponent<RectTransform>();
        Transform textTransform = bannerTransform.Find("Text");
        textTransform.GetComponent<UIObjectData>().SetLabelKey("<Battle_SuddenDeath>");
        textTransform.GetComponent<TextMeshProUGUI>().color = Color.red;

        CanvasGroup bannerCanvasGroup = bannerTransform.GetComponent<CanvasGroup>();
        // Reset to fully opaque, since a finished run of this grow-and-fade animation leaves the
        // FightBanner's alpha at 0.
        bannerCanvasGroup.alpha = 1f;

        bannerTransform.gameObject.SetActive(true);
        AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.BattleStart, Vector3.zero);
        while (lerpValue < 1)
        {
            lerpValue += Time.unscaledDeltaTime * bannerScaleSpeed;
            lerpValue = Mathf.Min(lerpValue, 1f);
            bannerSize = Mathf.Lerp(startBannerSize, targetBannerSize, lerpValue);
            bannerTransform.localScale = new Vector3(bannerSize, bannerSize, 1f);

            if (lerpValue >= fadeThreshold)
            {
                alpha = 1f - ((lerpValue - fadeThreshold) / (1f - fadeThreshold));
                bannerCanvasGroup.alpha = alpha;
            }
            yield return null;
        }

        bannerTransform.gameObject.SetActive(false);
    }

    /// <summary>
    /// teamIndex is a team number in team battles and an index into characters in free-for-all; -1
    /// means nobody survived.
    /// </summary>
    IEnumerator showBattleOverBanner(int teamIndex)
    {
        GameObject battleOverBanner = GameObject.Find("UI/Canvas/BattleOverBanner");
        Image background = battleOverBanner.transform.Find("Background").GetComponent<Image>();
        TextMeshProUGUI textBox = battleOverBanner.transform.Find("Background/Text").GetComponent<TextMeshProUGUI>();
        GameObject continueButton = battleOverBanner.transform.Find("ContinueButton").gameObject;

        float fadeSpeed = 0.5f;
        float value = 0f;


        // The background fades in from transparent to its color as set in the scene; the text
        // fades to a color chosen below.
        Color backgroundColor = background.color;
        Color backgroundStartColor = background.color;
        backgroundStartColor.a = 0;
        Color textColor = textBox.color;
        Color textStartColor = textBox.color;

        // Closed first, so pausing, the match clock and further end banners stop while this one
        // fades in.
        canPause = false;

        if (battleMode != BattleMode.Multiplayer)
        {
            // Team 0 is the players' side in the ladder; winning level 10 also plays applause and
            // starts confetti.
            if (teamIndex == 0)
            {
                textBox.GetComponent<UIObjectData>().SetLabelKey("<Battle_YouWin>");
                textColor = Color.white;

                if (curLevel == 10)
                {
                    AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.Applause, Vector3.zero);
                    GameObject.Find("UI/Canvas_ItemChests").transform.Find("ConfettiPos").gameObject.SetActive(true);
                    GameObject.Find("UI/Canvas_ItemChests").transform.Find("ConfettiPos/ConfettiRain").GetComponent<ParticleSystem>().Play();
                }
            }
            else
            {
                textBox.GetComponent<UIObjectData>().SetLabelKey("<Battle_YouLose>");
                textColor = Color.black;
            }
        }
        else
        {
            if (teamIndex == -1)
            {
                textBox.GetComponent<UIObjectData>().SetLabelKey("<Battle_Tie>");
                textColor = Color.white;
            }
            else if (battleType == BattleType.TeamBattle)
            {
                // The team number cast to TeamNames names the team in the label key, and the text
                // takes that team's color.
                string name = ((TeamNames)teamIndex).ToString();
                textBox.GetComponent<UIObjectData>().SetLabelKey("<Battle_TeamWins>", new string[1] { "<BattleSetup_TeamValue_" + name + ">" });
                textColor = teamColors[teamIndex];
            }
            else
            {
                // In free-for-all the index selects the surviving character, whose playerNum names
                // the winner.
                string name = ((PlayerNames)characters[teamIndex].loadout.playerNum).ToString();
                textBox.GetComponent<UIObjectData>().SetLabelKey("<Battle_PlayerWins>", new string[1] { "<BattleSetup_PlayerValue_" + name + ">" });
                textColor = Color.white;
            }
        }

        textStartColor = textColor;
        textStartColor.a = 0;
        background.color = backgroundStartColor;
        textBox.color = textStartColor;
        continueButton.SetActive(false);

        battleOverBanner.SetActive(true);

        // Fades over 2 real seconds at 0.5 per second, unaffected by the slow motion from the
        // final kill.
        while (value < 1f)
        {
            value += fadeSpeed * Time.unscaledDeltaTime;
            value = Mathf.Clamp(value, 0f, 1f);
            background.color = Color.Lerp(backgroundStartColor, backgroundColor, value);
            textBox.color = Color.Lerp(textStartColor, textColor, value);

            yield return null;
        }

        // Only after the fade is the battle marked over, the cursor freed and the continue button
        // shown.
        battleOver = true;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        continueButton.SetActive(true);

        // award keys
        if (battleMode != BattleMode.Multiplayer)
        {
            // Progress is in percent of a key: a win adds the level's reward, whole hundreds
            // become keys and the remainder stays. E.g. progress 80 plus the level 3 reward of 70
            // gives 150, so one more key and progress 50. The result is saved before the animation
            // plays.
            int oldKeyCount = GameProgressControl.gameProgress.keyCount;
            int oldKeyProgress = GameProgressControl.gameProgress.keyProgress;
            int newKeyCount = oldKeyCount;
            int newKeyProgress = oldKeyProgress;
            int fillSpeed = 60; // percent per second
            if (teamIndex == 0)
            {
                newKeyProgress = oldKeyProgress + levelRewards[curLevel];
                newKeyCount = oldKeyCount + (newKeyProgress / 100);
                newKeyProgress = newKeyProgress % 100;

                //set and save
                GameProgressControl.gameProgress.keyCount = newKeyCount;
                GameProgressControl.gameProgress.keyProgress = newKeyProgress;
                GameProgressControl.SaveProgress();
            }

            // The counter starts from the old values, so after a loss it simply shows the current
            // keys with no animation.
            Transform keyTransform = GameObject.Find("UI/Canvas_ItemChests").transform.Find("KeyCount");
            keyTransform.gameObject.SetActive(true);
            TextMeshProUGUI keyText = keyTransform.Find("Text").GetComponent<TextMeshProUGUI>();
            keyText.text = oldKeyCount.ToString();

            float fillpercent = (oldKeyProgress) / 100f;
            Vector3 scale = new Vector3(fillpercent, 1, 1);
            RectTransform keyFill = keyTransform.Find("Fill").GetComponent<RectTransform>();
            keyFill.localScale = scale;

            int curKeyCount = oldKeyCount;
            int curKeyProgress = oldKeyProgress;

            // Fills the bar at about 60% per second and at least 1% per frame; each wrap past 100
            // shows one more key with an effect and a sound. It runs until the count reaches the
            // saved count and the bar reaches the saved progress.
            while (curKeyCount < newKeyCount || curKeyProgress < newKeyProgress)
            {
                curKeyProgress += Mathf.CeilToInt(fillSpeed * Time.unscaledDeltaTime);
                if (curKeyProgress >= 100)
                {
                    curKeyProgress %= 100;
                    keyText.text = (++curKeyCount).ToString();
                    keyTransform.Find("KeyGainEffect").GetComponent<ParticleSystem>().Play();
                    AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.KeyGain, Vector3.zero);
                }
                fillpercent = (curKeyProgress) / 100f;
                scale.Set(fillpercent, 1, 1);
                keyFill.localScale = scale;
                yield return null;
            }
        }
    }
}

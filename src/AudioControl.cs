/*
 * Plays the game's background music and short-lived sound effects from one AudioControl that lasts
 * across scene loads. Initialize must run once before the other methods, since it finds the music
 * source, the sound-effect template and the mixer snapshots, and creates the effect list. Music
 * changes run as a fade coroutine stored in fadeInReference, so a newer request stops the older
 * fade. PlaySoundEffect clones the template once per call, and LateUpdate destroys clones that
 * have finished and keeps the spatial ones' distances in step with the camera. The volume setters
 * turn a 0–1 value into decibels on mixer parameters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioControl : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy is destroyed.
    /// </summary>
    public static AudioControl instance = null;
    
    /// <summary>
    /// Loaded by LoadRandomBattleMusic and played by SetBattleMusic.
    /// </summary>
    private AudioClip curBattleMusic;

    public static string menuTheme = "TAB_Battle Theme_loop";
    /// <summary>
    /// Names of clips under Resources/Audio/Music, from which LoadRandomBattleMusic picks one.
    /// </summary>
    public static string[] battleMusicList = new string[]
    {
        "Heart of Warrior (looped)",
        "Let's Rock_loop",
        "No Way Back_loop",
        "Time For Action_loop",
        "Unbreakable_loop"
    };
    /// <summary>
    /// Static, so the last pick stays known and the next pick can skip it.
    /// </summary>
    public static string curBattleMusicName = null;

    public AudioMixer audioMixer;

    private AudioSource backgroundMusic;
    /// <summary>
    /// The running fade, kept so it can be stopped; the fade sets it back to null when it ends.
    /// </summary>
    private IEnumerator fadeInReference = null;

    // sound effects
    private GameObject soundEffectTemplate;
    /// <summary>
    /// Null until Initialize, which is why LateUpdate and ClearSoundEffects check it.
    /// </summary>
    private List<AudioSource> activeSoundEffects;

    private bool initialized = false;

    private AudioMixerSnapshot defaultSnapshot;
    private AudioMixerSnapshot pausedSnapshot;

    /// <summary>
    /// In PlaySoundEffect, values without a case reach the default branch, which logs an error and
    /// plays nothing.
    /// </summary>
    public enum SoundEffectType
    {
        BattleStart,
        HitMelee,
        HitWeaponSharp,
        HitWeaponBlunt,
        HitWeaponMagic,
        ProjectileShootBow,
        ProjectileShootExplosive,
        ProjectileShootMagic,
        ProjectileSharpHitFlesh,
        ProjectileSharpHitArmor,
        ProjectileSharpHitGround,
        ProjectileBluntHitEnemy,
        ProjectileBluntHitGround,
        ProjectileMagicHit,
        Block,
        WoodBreak,
        MetalBreak,
        WaterSplash,
        Cauldron,
        PotionPickup,
        ChestOpen,
        ChestClose,
        KeyGain,
        Applause
    }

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
        }
    }

    /// <summary>
    /// Nothing is removed while AudioListener.pause is set.
    /// </summary>
    private void LateUpdate()
    {
        if (!AudioListener.pause && activeSoundEffects != null)
        {
            AudioSource curAudio;
            for (int i = 0; i < activeSoundEffects.Count; i++)
            {
                curAudio = activeSoundEffects[i];
                if (!curAudio.isPlaying)
                {
                    // With echo on, the object lives 5 seconds past the clip's end, because the
                    // filter's repeats outlast the clip itself.
                    if (curAudio.GetComponent<AudioEchoFilter>().enabled)
                    {
                        Destroy(activeSoundEffects[i].gameObject,5f);
                    }
                    else
                    {
                        Destroy(activeSoundEffects[i].gameObject);
                    }
                    // Removing and stepping i back makes the element that shifts into slot i get
                    // checked too.
                    activeSoundEffects.RemoveAt(i);
                    i--;
                }
                else if (curAudio.spatialBlend > 0)
                {
                    // Same formula as in PlaySoundEffect, so the range follows the camera every
                    // frame; a radius of 20 gives min 20 and max 30.
                    curAudio.minDistance = CameraControl.instance.radiusAtStage;
                    curAudio.maxDistance = CameraControl.instance.radiusAtStage + 10f;
                }
            }
        }
    }

    /// <summary>
    /// A second call only logs a warning. The child paths below must exist, or Find returns null
    /// and the chained calls throw.
    /// </summary>
    public void Initialize()
    {
        if (!initialized)
        {
            backgroundMusic = transform.Find("BackgroundMusic").GetComponent<AudioSource>();

            defaultSnapshot = audioMixer.FindSnapshot("Default");
            pausedSnapshot = audioMixer.FindSnapshot("Paused");

            soundEffectTemplate = transform.Find("SoundEffects/SoundEffect_Template").gameObject;
            activeSoundEffects = new List<AudioSource>();

            initialized = true;
        }
        else
        {
            Debug.LogWarning(GetType() + " has already been initialized.");
        }
    }

    /// <summary>
    /// Returns null when no clip is assigned.
    /// </summary>
    public string GetBackgroundMusicName()
    {
        if (backgroundMusic.clip != null)
        {
            return backgroundMusic.clip.name;
        }
        return null;
    }

    /// <summary>
    /// Null stops and clears the music at once. Any other name is loaded and faded in by the
    /// coroutine.
    /// </summary>
    public void SetBackgroundMusic(string musicName)
    {
        if (fadeInReference != null)
        {
            StopCoroutine(fadeInReference);
        }

        if (musicName != null)
        {
            fadeInReference = fadeInMusicVolume(musicName);
            StartCoroutine(fadeInReference);
        }
        else
        {
            backgroundMusic.clip = null;
            backgroundMusic.Stop();
        }
    }

    /// <summary>
    /// Needs LoadRandomBattleMusic to have run first; otherwise the clip is null and only an error
    /// is logged.
    /// </summary>
    public void SetBattleMusic()
    {
        if (curBattleMusic != null)
        {
            // As in SetBackgroundMusic, an unfinished fade is stopped first.
            if (fadeInReference != null)
            {
                StopCoroutine(fadeInReference);
            }
            fadeInReference = fadeInMusicVolume(null, curBattleMusic);
            StartCoroutine(fadeInReference);
        }
        else
        {
            Debug.LogError("Battle music is null!");
        }
    }

    /// <summary>
    /// Select any battle music at random, except for the one that was just played last
    /// </summary>
    public void LoadRandomBattleMusic()
    {
        // Copies the static array, so removing the current name never changes battleMusicList.
        List<string> songList = new List<string>(battleMusicList);
        // if there are multiple battle songs, we don't want to repeat the same one twice in a row
        if (curBattleMusicName != null)
        {
            songList.Remove(curBattleMusicName);
        }
        // The integer Range excludes its upper bound, so with 4 candidates left the index is 0 to
        // 3.
        int randIndex = Random.Range(0, songList.Count);
        curBattleMusicName = songList[randIndex];
        // A missing resource gives null, which SetBattleMusic reports as an error.
        curBattleMusic = Resources.Load("Audio/Music/" + curBattleMusicName) as AudioClip;
    }

    public void PlayCurrentBattleMusic()
    {
        // Loads the clip again by name rather than using curBattleMusic.
        SetBackgroundMusic(curBattleMusicName);
    }

    public void SetMasterVolume(float value)
    {
        // dB = 20·log10(v). The lower bound stops log10(0) from giving minus infinity: 0.0001 maps
        // to −80 dB, 0.5 to about −6 dB, and 1 to 0 dB.
        value = Mathf.Clamp(value, 0.0001f, 1.0f);
        audioMixer.SetFloat("MasterVolume", Mathf.Log10(value) * 20f);
    }

    public void SetMusicVolume(float value)
    {
        value = Mathf.Clamp(value, 0.0001f, 1.0f);
        audioMixer.SetFloat("MusicVolume", Mathf.Log10(value) * 20f);
    }

    public void SetSFXVolume(float value)
    {
        value = Mathf.Clamp(value, 0.0001f, 1.0f);
        audioMixer.SetFloat("SFXVolume", Mathf.Log10(value) * 20f);
    }

    /// <summary>
    /// Rises linearly at 0.5 per second from 0.0001 up to the saved master volume, which is stored
    /// as a percentage. For example, 80 becomes 0.8 and is reached in about 1.6 seconds, and the
    /// decibels are written each frame.
    /// </summary>
    IEnumerator fadeInMasterVolume()
    {
        float minValue = 0.0001f;
        float value = minValue;
        const float fadeSpeed = 0.5f;
        float masterVolume = SettingsControl.gameSettings.masterVolume / 100f;
        while (value < masterVolume)
        {
            value += fadeSpeed * Time.deltaTime;
            value = Mathf.Clamp(value, minValue, masterVolume);
            audioMixer.SetFloat("MasterVolume", Mathf.Log10(value) * 20f);
            yield return null;
        }
    }

    /// <summary>
    /// The clip is passed in directly, or loaded by name when music is null. The volume then goes
    /// from 0 to 1 at 0.5 per second, which takes about 2 seconds. The first step is applied in the
    /// same frame as Play, before the first yield.
    /// </summary>
    IEnumerator fadeInMusicVolume(string musicName, AudioClip music = null)
    {
        float curValue = 0;
        const float fadeSpeed = 0.5f;
        if(music == null)
        {
            music = Resources.Load("Audio/Music/" + musicName) as AudioClip;
        }
        if (music != null)
        {
            backgroundMusic.clip = music;
            backgroundMusic.Play();
        }
        else
        {
            // The fade loop below still runs, on whatever the source already holds.
            Debug.LogError("Music not found: " + musicName);
        }
        while (curValue < 1f)
        {
            curValue += fadeSpeed * Time.deltaTime;
            curValue = Mathf.Clamp01(curValue);
            backgroundMusic.volume = curValue;
            yield return null;
        }
        fadeInReference = null;
    }

    /// <summary>
    /// Destroys every clone at once, without the 5-second echo delay used in LateUpdate.
    /// </summary>
    public void ClearSoundEffects()
    {
        if (activeSoundEffects != null)
        {
            for (int i = 0; i < activeSoundEffects.Count; i++)
            {
                Destroy(activeSoundEffects[i].gameObject);
                activeSoundEffects.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Needs Initialize for the template and the list, and needs CameraControl.instance when
    /// useSpatialBlend is true. The clone is configured and then activated last. The list then
    /// keeps it until LateUpdate finds it stopped.
    /// </summary>
    public void PlaySoundEffect(SoundEffectType soundEffectType, Vector3 worldPos, bool useSpatialBlend = true, float pitchMult = 1f, bool randomizePitch = true, bool echo = false)
    {
        string clipToLoad = null;
        AudioClip sound = null;

        switch (soundEffectType)
        {
            case SoundEffectType.BattleStart:
                clipToLoad = "Drum Kick";
                break;

            case SoundEffectType.HitMelee:
                clipToLoad = "HitAxe01";
                break;

            case SoundEffectType.HitWeaponSharp:
                clipToLoad = "HitSword05";
                break;

            case SoundEffectType.HitWeaponBlunt:
                clipToLoad = "HitClub03";
                break;

            case SoundEffectType.ProjectileShootBow:
                clipToLoad = "BowShoot03";
                break;

            case SoundEffectType.ProjectileShootExplosive:
                clipToLoad = "EXPLOSION_Short_Distorted_stereo";
                break;

            case SoundEffectType.ProjectileShootMagic:
                clipToLoad = "Generic Spell (end) 8";
                break;

            case SoundEffectType.ProjectileSharpHitFlesh:
                clipToLoad = "ArrowHitFlesh04";
                break;

            case SoundEffectType.ProjectileSharpHitArmor:
                clipToLoad = "ArrowHitArmor04";
                break;

            case SoundEffectType.ProjectileSharpHitGround:
                clipToLoad = "ArrowHitArmor04";
                break;

            case SoundEffectType.ProjectileBluntHitEnemy:
                clipToLoad = "HitClub03";
                break;

            case SoundEffectType.ProjectileBluntHitGround:
                clipToLoad = "BlockWoodWood03";
                break;

            case SoundEffectType.ProjectileMagicHit:
                clipToLoad = "EXPLOSION_Short_Messy_stereo";
                break;

            case SoundEffectType.Block:
                clipToLoad = "BlockMetalMetal04";
                break;

            case SoundEffectType.WoodBreak:
                clipToLoad = "HAMMER_Hit_Wood_Shield_Break_stereo";
                break;

            case SoundEffectType.MetalBreak:
                clipToLoad = "IMPACT_Metal_Medium_Rattle_Short_stereo";
                break;

            case SoundEffectType.WaterSplash:
                // An integer Range of 0 to 3 yields 0, 1 or 2, so each splash has an equal chance.
                switch(Random.Range(0,3))
                {
                    case 0:
                        clipToLoad = "SPLASH_Small_02_mono";
                        break;

                    case 1:
                        clipToLoad = "SPLASH_Small_03_mono";
                        break;

                    default:
                        clipToLoad = "SPLASH_Small_04_mono";
                        break;
                }
                break;

            case SoundEffectType.Cauldron:
                clipToLoad = "Cauldron";
                break;

            case SoundEffectType.PotionPickup:
                clipToLoad = "PotionPickup";
                break;

            case SoundEffectType.ChestOpen:
                clipToLoad = "ChestOpen";
                break;

            case SoundEffectType.ChestClose:
                clipToLoad = "ChestClose";
                break;

            case SoundEffectType.KeyGain:
                clipToLoad = "KeyGain";
                break;

            case SoundEffectType.Applause:
                clipToLoad = "ending-bravo-applause";
                break;

            default:
                Debug.LogError("Switch-case missing case for sound effect type: " + soundEffectType);
                break;
        }

        if(clipToLoad != null)
        {
            // If the resource is missing, the clone is still made with a null clip; LateUpdate
            // removes it once it reports not playing.
            sound = Resources.Load("Audio/SFX/FH1_SFX/" + clipToLoad) as AudioClip;
            GameObject newSoundEffect = Instantiate(soundEffectTemplate, soundEffectTemplate.transform.parent);
            AudioSource newAudioSource = newSoundEffect.GetComponent<AudioSource>();
            newAudioSource.clip = sound;
            // The random factor scales pitchMult; for example, 1.5 becomes 1.2 to 1.8.
            newAudioSource.pitch = randomizePitch ? Random.Range(0.8f, 1.2f) * pitchMult : pitchMult;
            // A value of 1 makes the source fully 3D and 0 makes it fully 2D, with nothing in
            // between.
            newAudioSource.spatialBlend = useSpatialBlend ? 1f : 0f;
            newSoundEffect.GetComponent<AudioEchoFilter>().enabled = echo;
            if(useSpatialBlend)
            {
                newAudioSource.minDistance = CameraControl.instance.radiusAtStage;
                newAudioSource.maxDistance = CameraControl.instance.radiusAtStage + 10f;
            }
            newSoundEffect.transform.position = worldPos;
            newSoundEffect.SetActive(true);

            activeSoundEffects.Add(newAudioSource);
        }
    }
}

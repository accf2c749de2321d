using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// <summary>
/// Builds the Battle scene's objects that BattleControl, UIControl and CameraControl find (Main Camera with its
/// effects and AudioListener, TrailControl, the UI root with the HUD templates, banners, pause menu and key counter,
/// BattleControl last), starts battles the way the game does with the shipped items, and collisions sent to the
/// game's OnCollisionEnter as the engine does.
/// </summary>
public static class BattleScene
{
    /// <summary>
    /// Errors and exceptions logged since Begin (the engine logs and swallows exceptions thrown in messages).
    /// </summary>
    public static List<string> Errors = new List<string>();

    public static BattleControl Build()
    {
        GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraMotionBlur), typeof(VignetteAndChromaticAberration), typeof(AudioReverbFilter), typeof(BlurOptimized), typeof(CameraControl));
        SceneBuilder.Child(camera.transform, "AudioListener");
        new GameObject("TrailControl").AddComponent<TrailControl>();

        GameObject ui = new GameObject("UI", typeof(RectTransform));
        Transform canvas = SceneBuilder.Child(ui.transform, "Canvas");
        SceneBuilder.Child(canvas, "TimeLimit", typeof(TextMeshProUGUI));
        banner(canvas, "LevelBanner");
        banner(canvas, "FightBanner");
        Transform battleOver = SceneBuilder.Child(canvas, "BattleOverBanner");
        SceneBuilder.Child(SceneBuilder.Child(battleOver, "Background", typeof(Image)), "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        SceneBuilder.Child(battleOver, "ContinueButton", typeof(Button));
        battleOver.gameObject.SetActive(false);
        Transform pause = SceneBuilder.Child(canvas, "PauseMenuControl", typeof(PauseMenuControl), typeof(AudioSource));
        foreach (string name in new[] { "Background", "Pause_Menu", "Settings_Menu", "Credits_Menu" })
        {
            SceneBuilder.Child(pause, name).gameObject.SetActive(false);
        }
        Transform marker = template(SceneBuilder.Child(canvas, "PlayerMarkers"), "PlayerMarker_Template", typeof(Image));
        SceneBuilder.Child(marker, "SlowmoMeter", typeof(Image));
        SceneBuilder.Child(marker, "FreezeWeaponMeter", typeof(Image));
        template(SceneBuilder.Child(canvas, "DamageText"), "DamageText_Template", typeof(TextMeshProUGUI), typeof(FloatingText));
        template(SceneBuilder.Child(canvas, "ReloadCircles"), "ReloadCircle_Template", typeof(Image));

        Transform chests = SceneBuilder.Child(ui.transform, "Canvas_ItemChests");
        SceneBuilder.Child(SceneBuilder.Child(chests, "ConfettiPos"), "ConfettiRain", typeof(ParticleSystem));
        chests.Find("ConfettiPos").gameObject.SetActive(false);
        Transform keys = SceneBuilder.Child(chests, "KeyCount");
        SceneBuilder.Child(keys, "Text", typeof(TextMeshProUGUI));
        SceneBuilder.Child(keys, "Fill");
        SceneBuilder.Child(keys, "KeyGainEffect", typeof(ParticleSystem));
        keys.gameObject.SetActive(false);
        ui.AddComponent<UIControl>();

        return new GameObject("BattleControl").AddComponent<BattleControl>();
    }

    /// <summary>
    /// Starts a battle as the setup screen does: rig and stages built, the roster in BattleSetupControl.loadouts,
    /// InfoUIControl.LoadScene("Battle") from the current menu, the Battle scene's objects built once it is loaded,
    /// then frames until the start banner is over.
    /// </summary>
    public static BattleControl Begin(BattleControl.BattleMode mode, BattleControl.BattleType type, params Loadout[] loadouts)
    {
        return Begin(mode, type, 1, loadouts);
    }

    public static BattleControl Begin(BattleControl.BattleMode mode, BattleControl.BattleType type, int level, params Loadout[] loadouts)
    {
        Errors = new List<string>();
        Application.logMessageReceived += (condition, stackTrace, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                Errors.Add(condition + " " + stackTrace);
            }
        };
        Rig.Build("Human");
        StageScene.BuildAll();
        BattleControl.battleMode = mode;
        BattleControl.battleType = type;
        BattleControl.curLevel = level;
        BattleSetupControl.loadouts = new List<Loadout>(loadouts);
        BattleSetupControl.selectedStage = "Stage_Island";
        if (GameObject.Find("UI/Canvas") == null)
        {
            // The menu scene's canvas, which the transition overlay covers.
            SceneBuilder.Child(new GameObject("UI", typeof(RectTransform)).transform, "Canvas");
        }
        InfoUIControl.instance.LoadScene("Battle");
        return Reloaded();
    }

    /// <summary>
    /// After a LoadScene("Battle"): waits for the Battle scene to be (re)loaded, builds its objects and runs until
    /// the battle has started.
    /// </summary>
    public static BattleControl Reloaded()
    {
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Battle" && GameObject.Find("BattleControl") == null, 600));
        BattleControl battle = Build();
        Assert.True(EngineLoop.RunUntil(() => BattleControl.IsInitialized(), 600));
        return battle;
    }

    public static Loadout Fighter(int playerNum, int teamNum, string weaponR = null, string weaponL = null)
    {
        Loadout loadout = new Loadout { playerNum = playerNum, teamNum = teamNum };
        loadout.SetWeaponR(weaponR);
        loadout.SetWeaponL(weaponL);
        return loadout;
    }

    public static CharacterControl Character(int index)
    {
        return BattleControl.instance.GetCharacterList()[index];
    }

    public static BoneControl Bone(CharacterControl character, string name)
    {
        return Array.Find(character.GetBones(), x => x.name == name).GetComponent<BoneControl>();
    }

    /// <summary>
    /// Delivers a contact to a private OnCollisionEnter as the physics engine does; the collision's gameObject is the
    /// other body.
    /// </summary>
    public static void Collide(Component receiver, Component other, Vector3 point, Vector3 normal)
    {
        Collision collision = new Collision
        {
            rigidbody = other.GetComponent<Rigidbody>(),
            collider = other.GetComponent<Collider>(),
            contacts = new[] { new ContactPoint(point, normal) }
        };
        receiver.GetType().GetMethod("OnCollisionEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(receiver, new object[] { collision });
    }

    /// <summary>
    /// One bone of a touches one bone of b (reported to a's bone), then frames run until the battle's pair list is
    /// cleared, so the next contact counts again.
    /// </summary>
    public static void Hit(CharacterControl a, string boneA, CharacterControl b, string boneB)
    {
        BoneControl bone = Bone(a, boneA);
        Collide(bone, Bone(b, boneB), bone.transform.position, Vector3.right);
        EngineLoop.RunFrames(20);
    }

    private static void banner(Transform canvas, string name)
    {
        Transform banner = SceneBuilder.Child(canvas, name, typeof(CanvasGroup));
        SceneBuilder.Child(banner, "Text", typeof(TextMeshProUGUI), typeof(UIObjectData));
        banner.gameObject.SetActive(false);
    }

    private static Transform template(Transform parent, string name, params Type[] components)
    {
        Transform t = SceneBuilder.Child(parent, name);
        t.gameObject.SetActive(false);
        foreach (Type type in components)
        {
            t.gameObject.AddComponent(type);
        }
        return t;
    }
}

/*
 * Runs whole battles through BattleScene and EngineLoop and checks what the battle, character, UI
 * and progress code leave behind. Fighters come from BattleScene.Fighter loadouts and are started
 * in a given mode and type. They are then driven by simulated keys, a pad or scripted hits, and
 * read back through BattleScene.Character and named UI objects. The reward tests go beyond one
 * battle: EndBattle followed by BattleScene.Reloaded starts the next level, or the scene returns
 * to BattleSetup. This lets progress saved in one battle be checked in the next.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 34-36 and 40: starting a battle, building fighters, player input, slow motion, pause, time limit,
/// end of battle and rewards.
/// </summary>
public class BattleTests : GameTest
{
    /// <summary>
    /// Boots the game and starts a Multiplayer battle of the given type, returning the
    /// BattleControl from Begin.
    /// </summary>
    private BattleControl begin(BattleControl.BattleType type, params Loadout[] loadouts)
    {
        Boot();
        return BattleScene.Begin(BattleControl.BattleMode.Multiplayer, type, loadouts);
    }

    [Fact]
    public void BattleStartLoadsStageHudFightersBotsAndSpawnPositions()
    {
        // The second loadout must become a bot, while the first has no BotControl. Fighter 0
        // spawns left of x = 0 facing yaw 90, and fighter 1 spawns to its right.
        BattleControl battle = begin(BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0), BattleScene.Fighter(0, 1));

        List<CharacterControl> characters = battle.GetCharacterList();
        Assert.Equal(2, characters.Count);
        Assert.NotNull(StageControl.instance);
        Assert.True(battle.battleStarted && battle.canPause);
        Assert.Null(characters[0].GetComponent<BotControl>());
        Assert.NotNull(characters[1].GetComponent<BotControl>());
        Assert.True(characters[0].transform.position.x < 0 && characters[1].transform.position.x > 0);
        Assert.Equal(90f, characters[0].transform.eulerAngles.y, 3);
        Assert.False(characters[0].GetRootRb().isKinematic);
        // One child of PlayerMarkers is not a fighter's marker, so two markers give a child count
        // of three.
        Assert.Equal(2, GameObject.Find("UI/Canvas/PlayerMarkers").transform.childCount - 1);
        Assert.False(GameObject.Find("UI/Canvas/FightBanner").activeSelf);
        Assert.Empty(BattleScene.Errors);
    }

    [Fact]
    public void FighterBuildLayersArmourFirstAddsWeaponsProjectileOutlinesSkinAndSize()
    {
        Boot();
        Loadout loadout = BattleScene.Fighter(1, 0, "Hunter's Bow");
        loadout.SetHeadArmor("Paladin's Armor");
        loadout.sizeMult = 2;
        loadout.skinColor = new Color32(10, 20, 30, 255);
        BattleScene.Begin(BattleControl.BattleMode.Multiplayer, BattleControl.BattleType.TeamBattle, loadout, BattleScene.Fighter(0, 1, "Paladin's Sword", "Paladin's Shield"));

        CharacterControl fighter = BattleScene.Character(0);
        // Bones are found by name. The head's layer list must hold two entries of 100 health each,
        // and index 11 is Weapon_R, followed by Weapon_L at 12 for the fighter carrying a shield.
        int head = System.Array.FindIndex(fighter.GetBones(), x => x.name == "Head");
        List<BodyPartLayer> headLayers = fighter.GetBodyPartLayers()[head];
        Assert.Equal(2, headLayers.Count);
        Assert.Equal(100, headLayers[0].stats.GetCurHealth());
        Assert.Equal(100, headLayers[1].stats.GetCurHealth());
        Assert.Equal("Weapon_R", fighter.GetBones()[11].name);
        Assert.Equal(new[] { "Weapon_R", "Weapon_L" }, new[] { BattleScene.Character(1).GetBones()[11].name, BattleScene.Character(1).GetBones()[12].name });
        Assert.True(fighter.IsBoneAWeapon(11));
        Assert.False(fighter.GetProjectileR().gameObject.activeSelf);
        Assert.Null(fighter.GetProjectileL());
        Assert.Equal(0.1f, fighter.transform.localScale.x, 5);
        Assert.NotNull(fighter.transform.Find("Mesh/InnerOutline"));
        Assert.NotNull(fighter.transform.Find("Mesh/OuterOutline"));
        List<Color32> colors = new List<Color32>();
        fighter.transform.Find("Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh.GetColors(colors);
        // Following the test's name, armour is layered first, so layer 1 is the body, and its
        // first vertex must carry the loadout's skin colour.
        Assert.Equal(new Color32(10, 20, 30, 255), colors[headLayers[1].verticesStartIndex]);
        // One reload circle beyond the extra child matches the single bow; the sword-and-shield
        // fighter adds none.
        Assert.Equal(1, GameObject.Find("UI/Canvas/ReloadCircles").transform.childCount - 1);
        Assert.Empty(BattleScene.Errors);
    }

    /// <summary>
    /// The enemies are generated from the shipped official items: from level 4 they wear head and lower-body armour.
    /// </summary>
    [Theory]
    [InlineData(BattleControl.BattleMode.Singleplayer, 1, 1)]
    [InlineData(BattleControl.BattleMode.Singleplayer, 4, 1)]
    [InlineData(BattleControl.BattleMode.Coop, 1, 2)]
    public void SingleplayerAndCoopBattlesStartWithGeneratedEnemies(BattleControl.BattleMode mode, int level, int players)
    {
        Boot();
        Loadout[] loadouts = mode == BattleControl.BattleMode.Coop ? new[] { BattleScene.Fighter(1, 0), BattleScene.Fighter(2, 0) } : new[] { BattleScene.Fighter(1, 0) };
        BattleControl battle = BattleScene.Begin(mode, BattleControl.BattleType.TeamBattle, level, loadouts);

        // There is one enemy, or two at level 4. A level 4 singleplayer battle therefore has 1 + 2
        // = 3 characters, and a level 1 coop battle has 2 + 1 = 3.
        Assert.Equal(players + (level == 4 ? 2 : 1), battle.GetCharacterList().Count);
        for (int i = players; i < battle.GetCharacterList().Count; i++)
        {
            Loadout enemy = BattleScene.Character(i).loadout;
            Assert.True(ItemDatabase.instance.weaponDictionary["Human"][enemy.weaponR].isOfficialItem);
            // At level 4 both head and lower-body armour must be set, and below level 4 neither
            // may be. Upper-body armour is expected to be absent in every row.
            Assert.Equal(level == 4, enemy.headArmor != "No Armor" && enemy.lowerBodyArmor != "No Armor");
            Assert.Equal("No Armor", enemy.upperBodyArmor);
        }
        Assert.True(battle.battleStarted);
        Assert.Empty(BattleScene.Errors);
    }

    [Fact]
    public void PlayerInputMovesSpinsFiresAndDrainsTheSlowmoMeter()
    {
        Boot();
        BattleScene.Begin(BattleControl.BattleMode.Multiplayer, BattleControl.BattleType.TeamBattle,
            BattleScene.Fighter(1, 0, "Hunter's Bow"), BattleScene.Fighter(0, 1));
        CharacterControl fighter = BattleScene.Character(0);
        // The other fighter is set to Idle so that its bot does not disturb the forces and reload
        // measured here.
        BattleScene.Character(1).OverrideBotBehaviour("Idle");
        SpringJoint spring = BattleScene.Bone(fighter, "LowerArm_R").GetComponent<SpringJoint>();
        // The bow starts unloaded: its reload circle fills over the reload time first.
        Assert.False(fighter.CanFireWeaponR());
        EngineLoop.RunFrames(130);
        Assert.True(fighter.CanFireWeaponR());

        // Four keys are held for 10 frames. The checks that follow expect rightward force on the
        // root, an arm spring above 100, a fired projectile with its reload circle refilling, and
        // slow motion with time scale below 1, a draining meter and a vignette.
        Input.SetKey(KeyCode.D, true);
        Input.SetKey(KeyCode.RightArrow, true);
        Input.SetKey(KeyCode.E, true);
        Input.SetKey(KeyCode.Space, true);
        EngineLoop.RunFrames(10);

        Assert.True(fighter.GetRootRb().GetAccumulatedForce().x > 0f);
        Assert.True(spring.spring > 100f);
        Assert.NotNull(GameObject.Find("Projectile(Clone)"));
        Image reloadCircle = GameObject.Find("UI/Canvas/ReloadCircles").transform.GetChild(1).GetComponent<Image>();
        Assert.True(reloadCircle.gameObject.activeSelf && reloadCircle.fillAmount < 1f);
        Assert.True(fighter.usingSlowMo);
        Assert.True(Time.timeScale < 1f);
        Image slowmoMeter = GameObject.Find("UI/Canvas/PlayerMarkers").transform.GetChild(1).Find("SlowmoMeter").GetComponent<Image>();
        Assert.True(slowmoMeter.enabled && slowmoMeter.fillAmount < 1f);
        Assert.True(GameObject.Find("Main Camera").GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().intensity > 0f);

        // After Space is released, 240 frames must hide the meter and bring the time scale back to
        // 1.
        Input.SetKey(KeyCode.Space, false);
        EngineLoop.RunFrames(240);
        Assert.False(slowmoMeter.enabled);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(BattleScene.Errors);
    }

    [Fact]
    public void PauseKeyStopsTimeAndResumeRestoresTheSlowMotionScale()
    {
        BattleControl battle = begin(BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0), BattleScene.Fighter(2, 1));
        Transform pauseMenu = GameObject.Find("UI/Canvas/PauseMenuControl").transform;
        // This collision starts slow motion before the pause, so resuming must restore a time
        // scale of 0.25 rather than 1.
        BattleScene.Collide(BattleScene.Bone(BattleScene.Character(0), "Chest"), BattleScene.Bone(BattleScene.Character(1), "Chest"), Vector3.zero, Vector3.right);

        Input.SetKey(KeyCode.P, true);
        EngineLoop.Frame();
        Input.SetKey(KeyCode.P, false);
        Assert.True(battle.paused);
        // Pausing sets the time scale to 0, shows Pause_Menu and pauses the AudioListener. Thirty
        // frames then pass while paused.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(pauseMenu.Find("Pause_Menu").gameObject.activeSelf && AudioListener.pause);
        EngineLoop.RunFrames(30);

        pauseMenu.GetComponent<PauseMenuControl>().ResumeBattle();
        Assert.False(battle.paused || AudioListener.pause || pauseMenu.Find("Pause_Menu").gameObject.activeSelf);
        Assert.Equal(0.25f, Time.timeScale);

        // A pad's Pause button held over two frames pauses once.
        InputDevice pad = new InputDevice("Pad");
        InputManager.AttachDevice(pad);
        pad.GetControl(InputControlType.Command).IsPressed = true;
        // If a held button toggled pause on every frame, two frames would leave the battle
        // unpaused, so ending paused shows the press was taken once.
        EngineLoop.RunFrames(2);
        Assert.True(battle.paused);
        InputManager.DetachDevice(pad);
        pauseMenu.GetComponent<PauseMenuControl>().ResumeBattle();
    }

    [Fact]
    public void TimeLimitEndsInSuddenDeathThatWoundsEveryFighterUntilATie()
    {
        Boot();
        // A one-minute limit is shown as 1:00. RunUntil allows up to 3700 frames for sudden death
        // to begin.
        SettingsControl.gameSettings.multiplayerTimeLimit = 1;
        BattleControl battle = BattleScene.Begin(BattleControl.BattleMode.Multiplayer, BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0), BattleScene.Fighter(2, 1));
        TMPro.TextMeshProUGUI timeLimit = GameObject.Find("UI/Canvas/TimeLimit").GetComponent<TMPro.TextMeshProUGUI>();
        Assert.Equal("1:00", timeLimit.text);

        Assert.True(EngineLoop.RunUntil(() => battle.suddenDeath, 3700));
        Assert.Equal("Sudden death!", GameObject.Find("UI/Canvas/FightBanner/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
        // Sudden death sets health to 50, and 310 frames later the checked layers of both fighters
        // read 30. It goes on until both die, which gives Tie! and hides both markers.
        Assert.Equal(50, BattleScene.Character(0).GetBodyPartLayers()[0][0].stats.GetCurHealth());
        EngineLoop.RunFrames(310);

        Assert.Equal(30, BattleScene.Character(0).GetBodyPartLayers()[0][0].stats.GetCurHealth());
        Assert.Equal(30, BattleScene.Character(1).GetBodyPartLayers()[6][0].stats.GetCurHealth());

        Assert.True(EngineLoop.RunUntil(() => battle.battleOver, 1200));
        Assert.False(BattleScene.Character(0).GetIsAlive() || BattleScene.Character(1).GetIsAlive());
        Assert.False(GameObject.Find("UI/Canvas/PlayerMarkers").transform.GetChild(1).gameObject.activeSelf || GameObject.Find("UI/Canvas/PlayerMarkers").transform.GetChild(2).gameObject.activeSelf);
        Assert.Equal("Tie!", GameObject.Find("UI/Canvas/BattleOverBanner/Background/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Empty(BattleScene.Errors);
    }

    [Theory]
    [InlineData(1, 0, 10, 30, 3)]
    [InlineData(2, 80, 11, 30, 2)]
    public void WinningALevelSavesItsKeyRewardAndLoadsTheNextLevel(int level, int oldProgress, int keys, int progress, int nextFighters)
    {
        Boot();
        // Keys start at 10. In row one, level 1 from progress 0 ends with 10 keys and progress 30.
        // In row two, level 2 from progress 80 ends with 11 keys and progress 30, so filling the
        // progress adds a key.
        GameProgressControl.gameProgress.keyCount = 10;
        GameProgressControl.gameProgress.keyProgress = oldProgress;
        BattleControl battle = BattleScene.Begin(BattleControl.BattleMode.Singleplayer, BattleControl.BattleType.TeamBattle, level, BattleScene.Fighter(1, 0, "Paladin's Sword"));
        string stage = StageControl.GetCurStageName();
        Assert.Equal(level + 1, battle.GetCharacterList().Count);

        // Level n has n enemies, all on team 1. Three sword hits to each enemy's head must end the
        // battle within 600 frames.
        for (int i = 1; i <= level; i++)
        {
            Assert.Equal(1, BattleScene.Character(i).loadout.teamNum);
            BattleScene.Hit(BattleScene.Character(0), "Weapon_R", BattleScene.Character(i), "Head");
            BattleScene.Hit(BattleScene.Character(0), "Weapon_R", BattleScene.Character(i), "Head");
            BattleScene.Hit(BattleScene.Character(0), "Weapon_R", BattleScene.Character(i), "Head");
        }
        Assert.True(EngineLoop.RunUntil(() => battle.battleOver, 600));
        Assert.Equal("You win!", GameObject.Find("UI/Canvas/BattleOverBanner/Background/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Equal(keys, GameProgressControl.gameProgress.keyCount);
        Assert.Equal(progress, GameProgressControl.gameProgress.keyProgress);
        // Zeroing the in-memory count and then reloading shows the reward was saved, not just held
        // in memory.
        GameProgressControl.gameProgress.keyCount = 0;
        GameProgressControl.LoadProgress();
        Assert.Equal(keys, GameProgressControl.gameProgress.keyCount);

        // EndBattle followed by Reloaded must start level + 1 on a different stage, with the
        // fighter count given by the row.
        battle.EndBattle();
        BattleScene.Reloaded();
        Assert.Equal(level + 1, BattleControl.curLevel);
        Assert.Equal("Level " + (level + 1), GameObject.Find("UI/Canvas/LevelBanner/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Equal(nextFighters, BattleControl.instance.GetCharacterList().Count);
        Assert.NotEqual(stage, StageControl.GetCurStageName());
    }

    [Theory]
    [InlineData(3, false, "You lose!", 10)]
    [InlineData(10, true, "You win!", 15)]
    public void LosingOrWinningLevelTenResetsToLevelOneAndReturnsToSetup(int level, bool playerWins, string banner, int keys)
    {
        Boot();
        GameProgressControl.gameProgress.keyCount = 10;
        BattleControl battle = BattleScene.Begin(BattleControl.BattleMode.Singleplayer, BattleControl.BattleType.TeamBattle, level, BattleScene.Fighter(1, 0, "Paladin's Sword"));
        // The row decides who wins, and swapping loser and winner lets the same hit loop serve
        // both outcomes.
        CharacterControl loser = BattleScene.Character(playerWins ? 1 : 0);
        CharacterControl winner = BattleScene.Character(playerWins ? 0 : 1);
        // Level 10 is expected to use a stage size multiplier of 2, and other levels 1.
        Assert.Equal(level == 10 ? 2 : 1, StageControl.GetCurSizeMult());

        // At most 20 head hits are dealt, stopping as soon as the loser dies.
        for (int i = 0; i < 20 && loser.GetIsAlive(); i++)
        {
            BattleScene.Hit(winner, "Weapon_R", loser, "Head");
        }
        Assert.True(EngineLoop.RunUntil(() => battle.battleOver, 600));
        Assert.Equal(banner, GameObject.Find("UI/Canvas/BattleOverBanner/Background/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
        // Confetti shows only on a win. Keys stay at 10 after losing level 3 and reach 15 after
        // winning level 10.
        Assert.Equal(playerWins, GameObject.Find("UI/Canvas_ItemChests/ConfettiPos").activeSelf);
        Assert.Equal(keys, GameProgressControl.gameProgress.keyCount);
        battle.EndBattle();

        // Either outcome must return to BattleSetup within 600 frames, reset to level 1, keep a
        // single loadout and clear the selected stage.
        Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "BattleSetup", 600));
        Assert.Equal(1, BattleControl.curLevel);
        Assert.Single(BattleSetupControl.loadouts);
        Assert.Null(BattleSetupControl.selectedStage);
    }
}

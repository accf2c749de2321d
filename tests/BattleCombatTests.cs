/*
 * Every test boots, starts a multiplayer battle through begin and reads per-layer health through
 * health(). With the shipped items, each Paladin's Sword hit takes 20 from a 50-health layer, so
 * three hits take a layer from 50 through 30 and 10 to 0. Hit leaves 20 frames after each contact
 * so the following contact counts. Plain Collide calls do not, so tests that use them run frames
 * themselves in between.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 38 and 39: melee hits through BoneControl.OnCollisionEnter and projectiles through ProjectileControl, with
/// the damage rules (armour layers, breaking, cut limbs, death, teams) and the end of the battle they lead to.
/// </summary>
public class BattleCombatTests : GameTest
{
    public BattleCombatTests()
    {
        Boot();
    }

    /// <summary>
    /// The returned list is in loadout order, so index 0 is the attacker in every test below.
    /// </summary>
    private static List<CharacterControl> begin(BattleControl.BattleType type, params Loadout[] loadouts)
    {
        BattleScene.Begin(BattleControl.BattleMode.Multiplayer, type, loadouts);
        return BattleControl.instance.GetCharacterList();
    }

    /// <summary>
    /// Layer 0 is the outermost remaining layer, so on an armoured bone it is the armour until that
    /// breaks.
    /// </summary>
    private static int health(CharacterControl character, string bone, int layer = 0)
    {
        int index = System.Array.FindIndex(character.GetBones(), x => x.name == bone);
        // The bone's index in GetBones also indexes GetBodyPartLayers, which pairs each bone with
        // its stack of layers.
        return character.GetBodyPartLayers()[index][layer].stats.GetCurHealth();
    }

    [Fact]
    public void WeaponHitDamagesTheStruckBoneAndNotTheWeapon()
    {
        List<CharacterControl> c = begin(BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0, "Paladin's Sword"), BattleScene.Fighter(2, 1));
        Transform damageText = GameObject.Find("UI/Canvas/DamageText").transform;
        // The shipped base body gives the arms, which the code gives no collider of its own, theirs.
        Assert.Single(BattleScene.Bone(c[1], "LowerArm_R").GetComponents<BoxCollider>());

        BattleScene.Collide(BattleScene.Bone(c[0], "Weapon_R"), BattleScene.Bone(c[1], "Chest"), Vector3.zero, Vector3.right);

        // One sword hit takes the chest from 50 to 30, while the sword that struck keeps all 50.
        Assert.Equal(30, health(c[1], "Chest"));
        Assert.Equal(50, health(c[0], "Weapon_R"));
        // The damage text container already holds its inactive template, so 2 means one floating
        // number was added.
        Assert.Equal(2, damageText.childCount);
        // The hit is expected to slow the game to a quarter of normal speed.
        Assert.Equal(0.25f, Time.timeScale);

        // A second hit while the first flash still fades keeps the outline's health tint.
        EngineLoop.RunFrames(20);
        // The second contact takes the chest to 10, and the outline is expected at
        // Lerp(damageColor, outlineColor, 10/50). That is the health tint for one fifth of full
        // health, even though the first flash has not finished.
        BattleScene.Collide(BattleScene.Bone(c[0], "Weapon_R"), BattleScene.Bone(c[1], "Chest"), Vector3.zero, Vector3.right);
        Color32 outline = c[1].transform.Find("Mesh/OuterOutline").GetComponent<SkinnedMeshRenderer>().sharedMesh.colors32[c[1].GetBodyPartLayers()[0][0].verticesStartIndex];
        Assert.Equal(Color32.Lerp(CharacterControl.damageColor, CharacterControl.outlineColor, 10f / 50f), outline);
        Assert.Empty(BattleScene.Errors);
    }

    [Fact]
    public void ArmourTakesDamageFirstThenBreaksAndUncoversTheLimb()
    {
        Loadout target = BattleScene.Fighter(2, 1);
        target.SetHeadArmor("Paladin's Armor");
        List<CharacterControl> c = begin(BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0, "Paladin's Sword"), target);
        BoneControl head = BattleScene.Bone(c[1], "Head");
        // The armour adds colliders to the head's own, giving 3 here, and one fewer once it
        // breaks.
        Assert.Equal(3, head.GetComponents<BoxCollider>().Length);

        BattleScene.Hit(c[0], "Weapon_R", c[1], "Head");
        BattleScene.Hit(c[0], "Weapon_R", c[1], "Head");
        // Two hits take the armour layer from 50 to 10 while the head itself, layer 1, stays at
        // 50.
        Assert.Equal(10, health(c[1], "Head"));
        Assert.Equal(50, health(c[1], "Head", 1));

        // The third hit breaks the armour, so the stack shrinks to one layer and the head's
        // untouched 50 moves to index 0.
        BattleScene.Hit(c[0], "Weapon_R", c[1], "Head");
        Assert.Equal(1, head.curBodyPartLayerCount);
        Assert.Equal(50, health(c[1], "Head"));
        Assert.True(c[1].GetIsAlive());
        Assert.Equal(2, head.GetComponents<BoxCollider>().Length);
        Assert.NotNull(GameObject.Find("ArmorBreakEffect(Clone)"));
    }

    [Fact]
    public void CutLimbFallsOffWithTheLimbsBelowItAndTheFighterLives()
    {
        List<CharacterControl> c = begin(BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0, "Paladin's Sword"), BattleScene.Fighter(2, 1));

        // Three hits take the upper leg to 0 and cut it off.
        BattleScene.Hit(c[0], "Weapon_R", c[1], "UpperLeg_L");
        BattleScene.Hit(c[0], "Weapon_R", c[1], "UpperLeg_L");
        BattleScene.Hit(c[0], "Weapon_R", c[1], "UpperLeg_L");
        // The 20 frames let the detached limb be handled.
        EngineLoop.RunFrames(20);

        Assert.False(BattleScene.Bone(c[1], "UpperLeg_L").isActive);
        Assert.False(BattleScene.Bone(c[1], "LowerLeg_L").isActive);
        Assert.Equal(0, health(c[1], "LowerLeg_L"));
        // The cut bone is expected to end up a direct child of Armature, no longer part of the
        // body chain. The lower leg below it goes inactive at 0 health with it.
        Assert.Equal("Armature", BattleScene.Bone(c[1], "UpperLeg_L").transform.parent.name);
        Assert.True(c[1].GetIsAlive());
    }

    [Fact]
    public void VitalBoneKillsTheFighterAndEndsTheBattleForTheLastTeam()
    {
        List<CharacterControl> c = begin(BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0, "Paladin's Sword"), BattleScene.Fighter(0, 1), BattleScene.Fighter(0, 1));

        // The head is vital, so emptying it kills the fighter.
        BattleScene.Hit(c[0], "Weapon_R", c[1], "Head");
        BattleScene.Hit(c[0], "Weapon_R", c[1], "Head");
        BattleScene.Hit(c[0], "Weapon_R", c[1], "Head");
        Assert.False(c[1].GetIsAlive());
        // On death the chest is expected at 0 as well, and the bot's controller is removed.
        Assert.Equal(0, health(c[1], "Chest"));
        Assert.Null(c[1].GetComponent<BotControl>());
        // Child 0 of PlayerMarkers is the template, so the dead fighter's marker is child 2 in
        // this test.
        Assert.False(GameObject.Find("UI/Canvas/PlayerMarkers").transform.GetChild(2).gameObject.activeSelf);
        // One fighter of team 1 still lives, so the battle is not over yet.
        Assert.False(GameObject.Find("UI/Canvas/BattleOverBanner").activeSelf);

        // Three chest hits empty the second bot's chest, leaving team 0 as the only team with a
        // living fighter.
        BattleScene.Hit(c[0], "Weapon_R", c[2], "Chest");
        BattleScene.Hit(c[0], "Weapon_R", c[2], "Chest");
        BattleScene.Hit(c[0], "Weapon_R", c[2], "Chest");
        // 200 frames give the end-of-battle check time to run and show the banner.
        EngineLoop.RunFrames(200);
        Assert.True(BattleControl.instance.battleOver);
        // This is the text the test expects when team 0 is the last team standing.
        Assert.Equal("Red team wins!", GameObject.Find("UI/Canvas/BattleOverBanner/Background/Text").GetComponent<TextMeshProUGUI>().text);
        Assert.Empty(BattleScene.Errors);
    }

    [Fact]
    public void FreeForAllWinnerIsTheLastFighterStanding()
    {
        // All three fighters share team 0, yet in free-for-all each one counts alone.
        List<CharacterControl> c = begin(BattleControl.BattleType.FreeForAll, BattleScene.Fighter(1, 0, "Paladin's Sword"), BattleScene.Fighter(2, 0), BattleScene.Fighter(3, 0));

        BattleScene.Hit(c[0], "Weapon_R", c[1], "Head");
        BattleScene.Hit(c[0], "Weapon_R", c[1], "Head");
        BattleScene.Hit(c[0], "Weapon_R", c[1], "Head");
        BattleScene.Hit(c[0], "Weapon_R", c[2], "Head");
        BattleScene.Hit(c[0], "Weapon_R", c[2], "Head");
        BattleScene.Hit(c[0], "Weapon_R", c[2], "Head");
        EngineLoop.RunFrames(200);

        Assert.True(BattleControl.instance.battleOver);
        // The winner is named by player number.
        Assert.Equal("Player 1 wins!", GameObject.Find("UI/Canvas/BattleOverBanner/Background/Text").GetComponent<TextMeshProUGUI>().text);
    }

    [Theory]
    [InlineData(BattleControl.BattleType.TeamBattle, 50)]
    [InlineData(BattleControl.BattleType.FreeForAll, 30)]
    public void SameTeamHitsCountOnlyInFreeForAll(BattleControl.BattleType type, int chestHealth)
    {
        // The first two fighters share team 0. The chest stays at 50 in a team battle and drops to
        // 30 in free-for-all.
        List<CharacterControl> c = begin(type, BattleScene.Fighter(1, 0, "Paladin's Sword"), BattleScene.Fighter(2, 0), BattleScene.Fighter(3, 1));

        BattleScene.Hit(c[0], "Weapon_R", c[1], "Chest");

        Assert.Equal(chestHealth, health(c[1], "Chest"));
    }

    [Theory]
    [InlineData(ItemCreator.ProjectileType.Sharp)]
    [InlineData(ItemCreator.ProjectileType.Blunt)]
    [InlineData(ItemCreator.ProjectileType.Magic)]
    public void FiredProjectileDamagesTheBoneItHitsAndSticksBouncesOrBurstsByType(ItemCreator.ProjectileType type)
    {
        // This changes the bow's entry in the item database before the battle is built, so the
        // fighter picks up the type under test.
        ItemDatabase.instance.weaponDictionary["Human"]["Hunter's Bow"].projectileType = type;
        List<CharacterControl> c = begin(BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0, "Hunter's Bow"), BattleScene.Fighter(2, 1));
        // These 130 frames are enough for the battle to be under way before the bow is fired.
        EngineLoop.RunFrames(130);
        // Holding E for two frames fires the bow of player 1, the fighter at index 0.
        Input.SetKey(KeyCode.E, true);
        EngineLoop.RunFrames(2);
        Input.SetKey(KeyCode.E, false);
        GameObject shot = GameObject.Find("Projectile(Clone)");
        // The arrow is expected to leave at speed 40.
        Assert.Equal(40f, shot.GetComponent<Rigidbody>().velocity.magnitude, 3);
        Transform chest = BattleScene.Bone(c[1], "Chest").transform;

        // The contact is sent to the projectile with the chest as the other body, at the chest's
        // position.
        BattleScene.Collide(shot.GetComponent<ProjectileControl>(), chest, chest.position, Vector3.left);
        EngineLoop.Frame();

        Assert.Equal(30, health(c[1], "Chest"));
        // Unity's overloaded null check makes a destroyed shot compare equal to null. That lets
        // the three lines check that only Sharp sticks to the chest, only Blunt keeps a body
        // slowed below 10, and only Magic is gone.
        Assert.Equal(type == ItemCreator.ProjectileType.Sharp, shot != null && shot.transform.parent == chest);
        Assert.Equal(type == ItemCreator.ProjectileType.Blunt, shot != null && shot.GetComponent<Rigidbody>() != null && shot.GetComponent<Rigidbody>().velocity.magnitude < 10f);
        Assert.Equal(type == ItemCreator.ProjectileType.Magic, shot == null);
        Assert.Empty(BattleScene.Errors);
    }

    [Fact]
    public void ProjectileKillHidesTheMarkerAndAKillAfterTheEndKeepsTheWinner()
    {
        List<CharacterControl> c = begin(BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0, "Hunter's Bow"), BattleScene.Fighter(2, 1, "Paladin's Sword"));
        EngineLoop.RunFrames(130);
        Input.SetKey(KeyCode.E, true);
        EngineLoop.RunFrames(2);
        Input.SetKey(KeyCode.E, false);
        Transform chest = BattleScene.Bone(c[1], "Chest").transform;
        // At 15 health the chest falls to the arrow's 20 damage in one hit.
        c[1].GetBodyPartLayers()[0][0].stats.SetCurHealth(15);
        // The archer dies while the arrow is in flight, which decides the battle.
        BattleScene.Hit(c[1], "Weapon_R", c[0], "Head");
        BattleScene.Hit(c[1], "Weapon_R", c[0], "Head");
        BattleScene.Hit(c[1], "Weapon_R", c[0], "Head");
        // With the archer dead, team 1 has already won before the arrow lands.
        Assert.False(c[0].GetIsAlive());

        // The arrow still in flight now hits and kills the last fighter of team 1.
        BattleScene.Collide(GameObject.Find("Projectile(Clone)").GetComponent<ProjectileControl>(), chest, chest.position, Vector3.left);

        // The second death must still hide its marker.
        Assert.False(c[1].GetIsAlive());
        Assert.False(GameObject.Find("UI/Canvas/PlayerMarkers").transform.GetChild(2).gameObject.activeSelf);
        EngineLoop.RunFrames(200);
        // The winner decided by the first death is expected to stand, even though team 1 has since
        // lost its last fighter.
        Assert.Equal("Blue team wins!", GameObject.Find("UI/Canvas/BattleOverBanner/Background/Text").GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void WeaponOnWeaponOnlyBlocks()
    {
        List<CharacterControl> c = begin(BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0, "Paladin's Sword"), BattleScene.Fighter(2, 1, "Paladin's Sword"));

        // The contact between two weapons is expected to change no health on either side and only
        // to spawn the block effect.
        BattleScene.Hit(c[0], "Weapon_R", c[1], "Weapon_R");

        Assert.Equal(50, health(c[0], "Weapon_R"));
        Assert.Equal(50, health(c[1], "Weapon_R"));
        Assert.NotNull(GameObject.Find("CircleNova(Clone)"));
    }
}

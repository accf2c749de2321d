/*
 * Each test starts a multiplayer battle and places fighters along the x axis through their root
 * rigidbodies. After one or more frames it reads the inputs a BotControl has set for itself:
 * moveHori, spin and fire. In these tests a bot to the left of the point it heads for is expected
 * at +1 and one to the right at −1. Fighters built with player number 0 are the ones read through
 * BotControl.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 37: BotControl drives CPU fighters (target choice, closing in and spinning, keeping range and firing, reactions
/// to damage and contacts).
/// </summary>
public class BattleBotTests : GameTest
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test starts from a fresh boot.
    /// </summary>
    public BattleBotTests()
    {
        Boot();
    }

    /// <summary>
    /// Only the root body is moved, at height 1 and depth 0, so the bot's next frame sees the new
    /// distance.
    /// </summary>
    private static void place(CharacterControl character, float x)
    {
        character.GetRootRb().position = new Vector3(x, 1f, 0f);
    }

    [Fact]
    public void MeleeBotClosesInAndSpinsRangedBotKeepsItsDistanceAndFires()
    {
        // Index 0 is player 1 on team 0 and the other two are bots on team 1, so the player is
        // their only enemy.
        BattleScene.Begin(BattleControl.BattleMode.Multiplayer, BattleControl.BattleType.TeamBattle,
            BattleScene.Fighter(1, 0), BattleScene.Fighter(0, 1, "Paladin's Sword"), BattleScene.Fighter(0, 1, "Hunter's Bow"));
        CharacterControl player = BattleScene.Character(0);
        BotControl melee = BattleScene.Character(1).GetComponent<BotControl>();
        BotControl ranged = BattleScene.Character(2).GetComponent<BotControl>();
        Assert.Equal(BotControl.BotType.melee, melee.botType);
        Assert.Equal(BotControl.BotType.ranged, ranged.botType);
        place(player, 0f);
        place(BattleScene.Character(1), 30f);
        place(BattleScene.Character(2), 10f);
        EngineLoop.Frame();

        // The melee bot at 30 is right of the player at 0, so it is expected to walk left and not
        // spin yet at that range.
        Assert.Equal(-1f, melee.moveHori, 3);
        Assert.Equal(0f, melee.spin);
        // The ranged bot at 10 is expected to walk right, away from the player, while firing.
        Assert.Equal(1f, ranged.moveHori, 3);
        Assert.True(ranged.fire);

        // At 5 units the melee bot is close enough to start spinning. The test also checks that
        // torque reached its root body and that the ranged bot's shot exists.
        place(BattleScene.Character(1), 5f);
        EngineLoop.RunFrames(130);
        Assert.NotEqual(0f, melee.spin);
        Assert.True(BattleScene.Character(1).GetRootRb().GetAccumulatedTorque() != Vector3.zero);
        Assert.NotNull(GameObject.Find("Projectile(Clone)"));
        Assert.Empty(BattleScene.Errors);
    }

    [Theory]
    [InlineData(BattleControl.BattleType.TeamBattle, -1f)]
    [InlineData(BattleControl.BattleType.FreeForAll, 1f)]
    public void BotTargetsTheNearestEnemyAndTeammatesOnlyInFreeForAll(BattleControl.BattleType type, float direction)
    {
        // The bot under test stands at 0 on team 1. Its enemy on team 0 is 30 to the left and its
        // teammate on team 1 is 10 to the right. In a team battle it should head left to the
        // enemy, and in free-for-all right to the nearer teammate.
        BattleScene.Begin(BattleControl.BattleMode.Multiplayer, type, BattleScene.Fighter(1, 0), BattleScene.Fighter(0, 1), BattleScene.Fighter(2, 1));
        place(BattleScene.Character(0), -30f);
        place(BattleScene.Character(1), 0f);
        place(BattleScene.Character(2), 10f);
        EngineLoop.Frame();

        Assert.Equal(direction, BattleScene.Character(1).GetComponent<BotControl>().moveHori, 3);
    }

    [Fact]
    public void BotReactsToHitsAndBacksAwayFromSceneryAndTargets()
    {
        BattleScene.Begin(BattleControl.BattleMode.Multiplayer, BattleControl.BattleType.TeamBattle, BattleScene.Fighter(1, 0, "Paladin's Sword"), BattleScene.Fighter(0, 1, "Paladin's Sword"));
        CharacterControl bot = BattleScene.Character(1);
        BotControl control = bot.GetComponent<BotControl>();
        // The bot at 3 with its only enemy at 10 is expected to move right, toward it.
        place(BattleScene.Character(0), 10f);
        place(bot, 3f);
        EngineLoop.Frame();
        float spin = control.spin;
        Assert.Equal(1f, control.moveHori, 3);

        // A hit taken on the chest is expected to reverse the spin direction the bot had before.
        BattleScene.Hit(BattleScene.Character(0), "Weapon_R", bot, "Chest");
        Assert.Equal(-spin, control.spin);

        // Each contact makes the bot back away only half of the time, as in the game.
        GameObject rock = new GameObject("Rock", typeof(BoxCollider));
        // A collider on the Background layer stands in for scenery.
        rock.layer = LayerMask.NameToLayer("Background");
        // Up to 40 contacts are sent because each backs the bot away only half the time. The
        // chance that all 40 fail is 2^-40.
        for (int i = 0; i < 40 && control.moveHori > 0f; i++)
        {
            BattleScene.Collide(BattleScene.Bone(bot, "Chest"), rock.GetComponent<BoxCollider>(), new Vector3(10f, 1f, 0f), Vector3.left);
            EngineLoop.Frame();
        }
        Assert.Equal(-1f, control.moveHori, 3);
        // Backing away is expected to end by itself, with the bot heading right again within 300
        // frames.
        Assert.True(EngineLoop.RunUntil(() => control.moveHori > 0f, 300));

        // Weapon-on-weapon contact with the target gives the same back-away reaction as scenery
        // does.
        for (int i = 0; i < 40 && control.moveHori > 0f; i++)
        {
            BattleScene.Collide(BattleScene.Bone(bot, "Weapon_R"), BattleScene.Bone(BattleScene.Character(0), "Weapon_R"), Vector3.zero, Vector3.left);
            EngineLoop.Frame();
        }
        Assert.Equal(-1f, control.moveHori, 3);

        // The Idle override is expected to zero both movement and spin from the next frame.
        bot.OverrideBotBehaviour("Idle");
        EngineLoop.Frame();
        Assert.Equal(0f, control.moveHori);
        Assert.Equal(0f, control.spin);
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives a CPU fighter. Each physics step it picks the nearest living enemy and writes moveHori,
/// moveVert, spin and fire, which CharacterControl reads in its own FixedUpdate. Melee bots close
/// in and spin once near; ranged bots hold a distance, keep level with the target and fire.
/// Overrides make the bot back away from a point or from its target for a short while.
/// Distances are in units of the fighter's box half-extent (2.5 × sizeMult).
/// </summary>
public class BotControl : MonoBehaviour
{
    public enum BotType
    {
        melee,
        ranged
    }

    public BotType botType;
    public float moveHori;
    public float moveVert;
    public float spin;
    public bool fire;

    private float meleeSpinRange = 3f;
    private float rangedMinRange = 6f;
    private float rangedMaxRange = 10f;
    private float overrideDuration = 0.5f;

    private bool initialized;
    private CharacterControl character;
    /// <summary>
    /// "Idle" stands still, "melee" and "ranged" fight as that type, anything else follows botType.
    /// </summary>
    private string behaviour;
    private float spinDirection = 1f;
    private float backAwayTimer;
    private Vector3 backAwayPoint;
    private float avoidTargetTimer;

    void FixedUpdate()
    {
        if (initialized && BattleControl.instance != null && BattleControl.instance.battleStarted && !BattleControl.instance.paused)
        {
            moveHori = 0f;
            moveVert = 0f;
            spin = 0f;
            fire = false;

            if (behaviour == "Idle")
            {
                return;
            }

            CharacterControl target = findTarget();
            Vector3 pos = character.GetRootRbPos();
            float unit = 2.5f * character.loadout.sizeMult;

            if (backAwayTimer > 0f)
            {
                backAwayTimer -= Time.fixedDeltaTime;
                setMove(pos - backAwayPoint);
            }
            else if (avoidTargetTimer > 0f)
            {
                avoidTargetTimer -= Time.fixedDeltaTime;
                if (target != null)
                {
                    setMove(pos - target.GetRootRbPos());
                }
            }
            else if (target != null)
            {
                Vector3 toTarget = target.GetRootRbPos() - pos;
                toTarget.z = 0f;
                float distance = toTarget.magnitude / unit;
                bool ranged = behaviour == "ranged" || (behaviour != "melee" && botType == BotType.ranged);
                if (ranged)
                {
                    Vector3 move = Vector3.zero;
                    if (distance > rangedMaxRange)
                    {
                        move.x = toTarget.x;
                    }
                    else if (distance < rangedMinRange)
                    {
                        move.x = -toTarget.x;
                    }
                    move.y = toTarget.y;
                    setMove(move);
                    fire = distance <= rangedMaxRange * 1.5f;
                }
                else
                {
                    setMove(toTarget);
                    if (distance <= meleeSpinRange)
                    {
                        spin = spinDirection;
                    }
                }
            }
        }
    }

    public void Initialize()
    {
        if (!initialized)
        {
            character = GetComponent<CharacterControl>();
            behaviour = botType.ToString();
            spinDirection = Random.value < 0.5f ? 1f : -1f;
            initialized = true;
        }
        else
        {
            Debug.LogWarning(GetType() + " has already been initialized.");
        }
    }

    /// <summary>
    /// A hit makes a bot spin the other way.
    /// </summary>
    public void ReactToDamage()
    {
        spinDirection = -spinDirection;
    }

    /// <summary>
    /// Called when the fighter dies: the outputs are cleared and the component removed.
    /// </summary>
    public void Remove()
    {
        moveHori = 0f;
        moveVert = 0f;
        spin = 0f;
        fire = false;
        initialized = false;
        Destroy(this);
    }

    public void OverrideBehaviour(string newBehaviour)
    {
        behaviour = newBehaviour;
    }

    public void BackAwayOverride(Vector3 point)
    {
        backAwayPoint = point;
        backAwayTimer = overrideDuration;
    }

    public void AvoidTargetOverride()
    {
        avoidTargetTimer = overrideDuration;
    }

    /// <summary>
    /// Nearest living fighter of another team, or any other living fighter in FreeForAll.
    /// </summary>
    private CharacterControl findTarget()
    {
        List<CharacterControl> characters = BattleControl.instance.GetCharacterList();
        CharacterControl nearest = null;
        float nearestDistance = float.MaxValue;
        Vector3 pos = character.GetRootRbPos();
        for (int i = 0; i < characters.Count; i++)
        {
            CharacterControl curChar = characters[i];
            if (curChar == character || !curChar.GetIsAlive())
            {
                continue;
            }
            if (BattleControl.battleType != BattleControl.BattleType.FreeForAll && curChar.loadout.teamNum == character.loadout.teamNum)
            {
                continue;
            }
            float distance = Vector3.Distance(pos, curChar.GetRootRbPos());
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = curChar;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Moves along the direction in the x-y play plane at full input.
    /// </summary>
    private void setMove(Vector3 direction)
    {
        direction.z = 0f;
        direction = direction.normalized;
        moveHori = direction.x;
        moveVert = direction.y;
    }
}

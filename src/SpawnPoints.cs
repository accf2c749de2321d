/*
 * Stores spawn positions for four teams and for free-for-all play, draws them in the editor and
 * hands the arrays out by team index. The arrays are returned by reference, so StageControl's
 * in-place scaling changes what later callers receive.
 */
using UnityEngine;

/// <summary>
/// Per-team spawn positions in the stage's local units; StageControl multiplies the team and
/// free-for-all arrays by the size multiplier at load.
/// </summary>
public class SpawnPoints : MonoBehaviour
{
    public Vector3[] teamA;
    public Vector3[] teamB;
    public Vector3[] teamC;
    public Vector3[] teamD;
    public Vector3[] freeForAll;

    /// <summary>
    /// Each point is drawn as a one-unit cube in its team's colour, with free-for-all points in
    /// white. The vectors are used as given, without this object's transform, and a null array is
    /// skipped.
    /// </summary>
    void OnDrawGizmos()
    {
        if (teamA != null)
        {
            Gizmos.color = BattleControl.teamColors[0];
            for (int i = 0; i < teamA.Length; i++)
            {
                Gizmos.DrawCube(teamA[i], Vector3.one);
            }
        }

        if (teamB != null)
        {
            Gizmos.color = BattleControl.teamColors[1];
            for (int i = 0; i < teamB.Length; i++)
            {
                Gizmos.DrawCube(teamB[i], Vector3.one);
            }
        }

        if (teamC != null)
        {
            Gizmos.color = BattleControl.teamColors[2];
            for (int i = 0; i < teamC.Length; i++)
            {
                Gizmos.DrawCube(teamC[i], Vector3.one);
            }
        }

        if (teamD != null)
        {
            Gizmos.color = BattleControl.teamColors[3];
            for (int i = 0; i < teamD.Length; i++)
            {
                Gizmos.DrawCube(teamD[i], Vector3.one);
            }
        }

        if (freeForAll != null)
        {
            Gizmos.color = Color.white;
            for (int i = 0; i < freeForAll.Length; i++)
            {
                Gizmos.DrawCube(freeForAll[i], Vector3.one);
            }
        }
    }

    /// <summary>
    /// Team numbers 0 to 3 map to teams A to D. Any other number logs an error and returns null, so
    /// callers must check the result.
    /// </summary>
    public Vector3[] GetSpawnPoints(int teamNum)
    {
        if (teamNum == 0)
        {
            return teamA;
        }
        else if (teamNum == 1)
        {
            return teamB;
        }
        else if (teamNum == 2)
        {
            return teamC;
        }
        else if (teamNum == 3)
        {
            return teamD;
        }

        Debug.LogError("Invalid team number!");
        return null;
    }

    public Vector3[] GetFreeForAllSpawnPoints()
    {
        return freeForAll;
    }
}

/*
 * Holds a Stats array and returns the entry at a given index.
 */
using UnityEngine;

public class SetStatsList : MonoBehaviour
{
    public Stats[] statsList;

    public Stats GetStats(int index)
    {
        return statsList[index];
    }
}

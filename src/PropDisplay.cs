/*
 * Only stores a generateShore flag; it has no behaviour of its own.
 */
using UnityEngine;

public class PropDisplay : MonoBehaviour
{
    public bool generateShore;
}

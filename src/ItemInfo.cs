/*
 * Holds an item's display name, creator ID and unique name.
 */
using UnityEngine;

public class ItemInfo : MonoBehaviour
{
	public string itemName;
	public string creatorID;
	public string uniqueName;
}

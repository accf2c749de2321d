/*
 * Empty component whose only effect is requiring a CharacterJoint on the GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterJoint))]
public class EnhanceCharacterJoint : MonoBehaviour
{
}

/*
 * Each limb or weapon piece of a character carries this component, which reports its collisions
 * and handles detaching it. Initialize binds the bone to its CharacterControl, its index and its
 * parent's index. After that, OnCollisionEnter sends hits against other characters' bones to
 * BattleControl, and bot characters may randomly react to hits or to environment contact. CutBone
 * and RemoveJoint delay joint destruction by 0.1 seconds through coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoneControl : MonoBehaviour {

    public enum BoneType {Head = 0, UpperBody = 1, LowerBody = 2, Weapon = 3, Projectile = 4, Other = 5}
    public BoneType boneType; //Designated by the designer not literally the limb's type
    public bool isVital;
    public Vector3 jointNormal;
    public Vector3 robeNormal;
    public Transform robePairBone;
    public Rigidbody rb;
    public bool isActive;
    public CharacterControl character;
    public int initialBodyPartLayerCount; //This stays tracked to remember the value...
    public int curBodyPartLayerCount; //For the most part, this is used instead

    private bool initialized;
    private int boneNum;
    private int parentBoneNum;

    private void OnCollisionEnter(Collision collision) {
        // Collisions before Initialize are ignored, since character and boneNum are not yet set.
        if (initialized) {
            //The collided object could either be a bone from a character or a weapon
            BoneControl otherBc = collision.gameObject.GetComponent<BoneControl>();

            // The layer test runs before the BoneControl test, so a bone on the Background or
            // Water layer counts as environment.
            if (collision.gameObject.layer == LayerMask.NameToLayer("Background") || collision.gameObject.layer == LayerMask.NameToLayer("Water")) {
                BotControl bcBot = character.gameObject.GetComponent<BotControl>();
                if (bcBot != null) {
                    // There is a half chance per contact, so a bot touching with several bones can
                    // trigger this more than once.
                    if (Random.value < 0.5f) {
                        bcBot.BackAwayOverride(collision.GetContact(0).point);
                    }
                }

            }
            else if (otherBc != null && !isSameCharacter(otherBc)) {
                BattleControl.instance.HandleCollision(character, boneNum, collision, this, otherBc);

                BotControl bcBot = character.gameObject.GetComponent<BotControl>();
                if (bcBot != null) {
                    if (Random.value < 0.5f) {
                        bcBot.AvoidTargetOverride();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the first call takes effect. Later calls log a warning and keep the first values. Both
    /// layer counts start out equal.
    /// </summary>
    public void Initialize(CharacterControl character, int boneNum, int parentBoneNum, int bodyPartLayerCount) {
        if (initialized == false) {
            this.character = character;
            this.boneNum = boneNum;
            this.parentBoneNum = parentBoneNum;
            this.initialBodyPartLayerCount = bodyPartLayerCount;
            this.curBodyPartLayerCount = bodyPartLayerCount;
            this.rb = GetComponent<Rigidbody>();
            this.isActive = true;
            this.initialized = true;
        }
        else {
            Debug.LogWarning(this.GetType() + " has already been initialized.");
        }
    }


    public void CutBone(Transform newParent) {
        StartCoroutine(WaitThenCutBone(newParent));
    }

    public void RemoveJoint(Joint joint) {
        StartCoroutine(WaitThenRemoveJoint(joint));
    }

    /// <summary>
    /// This compares CharacterControl references; otherBc must be non-null.
    /// </summary>
    public bool isSameCharacter(BoneControl otherBc) {
        if (this.character == otherBc.GetCharacter()) {
            return true;
        }
        return false;
    }

    public void SetIsActive(bool newValue) {
        isActive = newValue;
    }

    public CharacterControl GetCharacter() {
        return character;
    }

    public int GetBoneNum() {
        return boneNum;
    }

    public int GetParentBoneNum() {
        return parentBoneNum;
    }

    public Stats GetBoneStats() {
        // boneNum must be a valid index into the character's layer list. The method returns the
        // first layer's stats, or null once the bone has no layers.
        List<BodyPartLayer> bpL = character.GetBodyPartLayers()[boneNum];
        if (bpL.Count > 0) {
            return bpL[0].stats;
        }
        return null;
    }

    private IEnumerator WaitThenCutBone(Transform newParent) {
        yield return new WaitForSeconds(0.1f); //Wait a moment so that the collision goes through first

        // Every Joint on this object is destroyed, freeing the bone from all its connections
        // before it is reparented.
        foreach (Joint joint in this.GetComponents<Joint>()) {
            Destroy(joint);
        }
        this.transform.parent = newParent;
    }

    private IEnumerator WaitThenRemoveJoint(Joint joint) {
        yield return new WaitForSeconds(0.1f); //Wait a moment so that the collision goes through first

        // Only the given joint is removed; any other joints on the bone stay.
        Destroy(joint);
    }
}

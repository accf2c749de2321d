/*
 * Builds a physics-jointed character from its loadout and then drives it in battle. Initialize
 * builds one skinned body mesh from limb, armor and weapon data, plus two outline meshes in the
 * same vertex order, and adds colliders, joint settings and UI meters; Update and FixedUpdate stay
 * idle until it has run. FixedUpdate turns bot or controller input into forces, spin, firing and
 * meter use. DamageBone peels layers off bones by hiding vertex ranges, swapping colliders and
 * mass, rebinding bone weights and tinting outlines. Bones, bodyPartLayers and boneControls share
 * one index, and each layer's vertex range addresses all three meshes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component on the character root. The Find calls below require an "Armature" child whose first
/// child holds the bone rigidbodies, a "Mesh" child with a SkinnedMeshRenderer, and a "Secondary
/// Bones" child holding Weapon_R and Weapon_L.
/// </summary>
public class CharacterControl : MonoBehaviour {
    /// <summary>
    /// Base world scale of a character: curSize is this value in setup mode and this times
    /// loadout.sizeMult in battle. The same 0.05 is also assigned as drag and angular drag on bone,
    /// weapon and projectile rigidbodies, divides the outline thicknesses, and is the floor added
    /// to meter fill amounts.
    /// </summary>
    public const float defaultCharacterSize = 0.05f;
    public static float armorThickness = 0.001f;
    /// <summary>
    /// Outline offsets in world units. generateOutlines divides them by defaultCharacterSize, so a
    /// vertex moves 0.015 / 0.05 = 0.3 of its outline direction for the inner outline and 0.045 /
    /// 0.05 = 0.9 for the outer one.
    /// </summary>
    public static float innerOutlineThickness = 0.015f;
    public static float outerOutlineThickness = 0.045f;
    /// <summary>
    /// Outer outline tint at full health, white at alpha 204. setOutlineColor lerps from
    /// damageColor at a health ratio of 0 to this color at a ratio of 1.
    /// </summary>
    public static Color32 outlineColor = new Color32(255, 255, 255, 204);
    /// <summary>
    /// Red at the same alpha. It marks a bone at zero health on the outline, and it is the starting
    /// color of a hit flash, which Update fades back to the original vertex colors.
    /// </summary>
    public static Color32 damageColor = new Color32(255, 000, 000, 204);
    /// <summary>
    /// Supplies the armature name, item names, skin color, size multiplier, player number (0 for a
    /// bot) and team number; it has to be assigned before Initialize.
    /// </summary>
    public Loadout loadout;
    /// <summary>
    /// Preview mode. The mesh and weapon pose are built, but colliders are disabled, joint limits
    /// and input handling are skipped, and the meshes go to the WorldUI layer.
    /// </summary>
    public bool setupMode;
    /// <summary>
    /// Both flags are rewritten from input on each battle physics step and cleared when the
    /// character dies.
    /// </summary>
    public bool usingSlowMo = false;
    public bool usingFreezeWeapons = false;
    /// <summary>
    /// Uniform scale applied by SetSize; for example, a sizeMult of 2 gives 0.05 * 2 = 0.1. It also
    /// multiplies firing knockback by curSize * 20.
    /// </summary>
    private float curSize = 1f;
    /// <summary>
    /// Seconds for a hit flash to fade from damageColor back to the original colors.
    /// </summary>
    private float boneFlashDuration = 0.5f;
    /// <summary>
    /// Set at the end of Initialize. It blocks a second Initialize and keeps Update and FixedUpdate
    /// idle until the bones, meshes and controls exist.
    /// </summary>
    private bool initialized = false;
    /// <summary>
    /// Root of the bone list (bones[0]). Its rigidbody takes the movement forces, the spin torque
    /// and the speed cap.
    /// </summary>
    private Transform rootBone;
    private Rigidbody rootRb;

    /// <summary>
    /// Force per unit of horizontal or vertical input, applied at forcePos. Initialize multiplies
    /// it by Mathf.Max(1, sizeMult / 2), so a sizeMult of 2 or less leaves it unchanged.
    /// </summary>
    private float moveSpeed = 2000f;
    /// <summary>
    /// Spin torque ramps up by spinAccel on each physics step with spin input, up to maxSpinSpeed.
    /// Initialize scales the cap by sizeMult squared and the step by sizeMult, so the ramp takes
    /// 100 steps at sizeMult 1 and 200 at sizeMult 2.
    /// </summary>
    private float maxSpinSpeed = 10000f;
    private float spinAccel = 100f;
    /// <summary>
    /// Forearm spring stiffness while spinning. It starts at minSpringForce and grows by
    /// springForceAccel per step up to maxSpringForce, so going from 100 to 10000 takes (10000 -
    /// 100) / 50 = 198 steps; releasing spin drops it straight back to the minimum.
    /// </summary>
    private float maxSpringForce = 10000f;
    private float minSpringForce = 100f;
    private float curSpringForce = 100f;
    private float springForceAccel = 50f;
    /// <summary>
    /// Both multipliers are set together by SetSpeedMult; they scale movement force and spin torque
    /// respectively.
    /// </summary>
    private float moveSpeedMult = 1f;
    private float spinSpeedMult = 1f;
    /// <summary>
    /// maxVel caps the root rigidbody's linear speed on each battle step; maxAngVel is passed to
    /// the root rigidbody's maxAngularVelocity in Initialize.
    /// </summary>
    private float maxVel = 50f;
    private float maxAngVel = 200f;
    /// <summary>
    /// World position of the ControlPoint child of the first armature bone, refreshed on each
    /// battle step. Movement forces are applied here, and OnDrawGizmos draws it.
    /// </summary>
    private Vector3 forcePos;
    /// <summary>
    /// Bone transforms that carry a Rigidbody, in GetComponentsInChildren order from the first
    /// armature child, so index 0 is the root; weapon bones are appended after them. boneControls,
    /// bodyPartLayers, bodyParts and the mesh bone weights all use this indexing.
    /// </summary>
    private Transform[] bones;
    /// <summary>
    /// Same indexing as bones; filled by initializeBoneControls for bones that have a Rigidbody.
    /// </summary>
    private BoneControl[] boneControls;
    /// <summary>
    /// Bone count before the weapon bones are appended.
    /// </summary>
    private int origBoneCount;
    /// <summary>
    /// In the combined build, the body mesh and its two outline meshes share one vertex order, so a
    /// layer's vertex range addresses the same vertices in all three.
    /// </summary>
    private Mesh bodyMesh;
    private Mesh innerOutlineMesh;
    private Mesh outerOutlineMesh;
    /// <summary>
    /// Unaltered vertex positions, copied when the meshes are built; toggleBodyPartLayer copies
    /// from these to show a hidden layer again.
    /// </summary>
    private List<Vector3> origBodyVertices;
    private List<Vector3> origInnerOutlineVertices;
    private List<Vector3> origOuterOutlineVertices;
    private List<Color32> curVertexColors;
    /// <summary>
    /// Initial outer outline colors, one outlineColor per vertex.
    /// </summary>
    private List<Color32> curOutlineVertexColors;
    /// <summary>
    /// Body colors after the skin tint. Hit flashes fade back to these, and removeFlashBone
    /// restores them.
    /// </summary>
    private List<Color32> origVertexColors;
    private BodyPart[] bodyParts;
    /// <summary>
    /// One list per bone, outermost layer first: an armor layer when the loadout has one, then the
    /// base limb; weapon bones get a single layer. Element 0 is the layer currently taking damage.
    /// DamageBone removes it when its health runs out, so an empty list means the bone is gone.
    /// </summary>
    private List<BodyPartLayer>[] bodyPartLayers;
    /// <summary>
    /// Running hit flashes. flashBoneMesh removes a bone's existing entry before adding a new one,
    /// so each bone has at most one entry.
    /// </summary>
    private List<BoneFlash> flashingBones;
    private float curSpinSpeed = 0f;
    /// <summary>
    /// Cleared when a vital bone loses its base layer. After that, FixedUpdate stops reading input
    /// and DamageBone returns false.
    /// </summary>
    private bool isAlive = true;
    private float camLerp = 0f;
    /// <summary>
    /// Set on death or through SetOffsettingCamPos. While it is set, camPosOffset grows by an
    /// accelerating step on each physics step: 1.005 after one step, 1.015 after two, 1.03 after
    /// three.
    /// </summary>
    private bool offsettingCamPos;
    private float camPosOffsetAccel;
    private float camPosOffset = 1f;
    /// <summary>
    /// Supplies input when loadout.playerNum is 0; created by AddBotControl.
    /// </summary>
    private BotControl botControl;
    private string controllerName;
    /// <summary>
    /// Empty children that group spawned objects; windEffect is instantiated under effects.
    /// </summary>
    private GameObject projectiles;
    private GameObject effects;
    private Transform windTransform;
    private ParticleSystem windEffect;
    /// <summary>
    /// Cached main module, so that ToggleWind can change looping.
    /// </summary>
    private ParticleSystem.MainModule windEffectMain;
    private AudioSource windAudio;
    /// <summary>
    /// windEnabled sets the target, and Update moves windVolume toward 1 or 0 using unscaled time.
    /// </summary>
    private bool windEnabled = false;
    private float windVolume = 0f;
    /// <summary>
    /// Bone indices of the appended weapon bones, used to freeze or release their rotation
    /// together.
    /// </summary>
    private List<int> weaponIndexList;
    /// <summary>
    /// Image fills taken from the player marker. Both start disabled and appear while in use or
    /// recharging.
    /// </summary>
    private Image slowmoMeter;
    private Image freezeWeaponMeter;
    /// <summary>
    /// Meter capacity in real seconds of use; in multiplayer, Initialize replaces both capacities
    /// from the settings.
    /// </summary>
    private float curSlowmo = 5f;
    private float maxSlowmo = 5f;
    /// <summary>
    /// Seconds of non-use needed before a meter starts refilling; using the meter resets it to 0.
    /// </summary>
    private float curSlowmoRechargeDelay = 1f;
    private float maxSlowmoRechargeDelay = 1f;
    private float curFreezeWeapon = 5f;
    private float maxFreezeWeapon = 5f;
    private float curFreezeWeaponRechargeDelay = 1f;
    private float maxFreezeWeaponRechargeDelay = 1f;

    // Weapon Stats
    private GameObject projectileR;
    /// <summary>
    /// Reload indicator for the right hand; created only for a ranged right weapon outside setup
    /// mode.
    /// </summary>
    private Image reloadCircleR;
    /// <summary>
    /// Counts up from 0 after a shot until it reaches the cooldown, at which point firing is
    /// allowed. It starts at 0, so the first shot waits one full cooldown.
    /// </summary>
    private float projectileRTimer;
    /// <summary>
    /// Default reload time in seconds; generateProjectile replaces it with the weapon's reloadTime.
    /// </summary>
    private float projectileRCooldown = 1.5f;
    private GameObject projectileL;
    private Image reloadCircleL;
    private float projectileLTimer;
    private float projectileLCooldown = 1f;

    /// <summary>
    /// Snapshot of one bone's hit flash: when it started and which body mesh vertices it recolors.
    /// </summary>
    private struct BoneFlash {
        public float startTime;
        public int boneIndex;
        public List<int> vertexIndices;

        /// <summary>
        /// Collects the vertex indices of each layer of the bone, hidden ones included, using
        /// inclusive ranges; layers covering 100..149 and 150..199 give 100 indices.
        /// </summary>
        public BoneFlash(int boneIndex, List<BodyPartLayer> bodyPartLayerList) {
            // Time.time follows the time scale, so a flash fades more slowly in slow motion.
            this.startTime = Time.time;
            this.boneIndex = boneIndex;
            this.vertexIndices = new List<int>();

            for (int i = 0; i < bodyPartLayerList.Count; i++) {
                int startIndex = bodyPartLayerList[i].verticesStartIndex;
                int endIndex = bodyPartLayerList[i].verticesEndIndex;

                for (int j = startIndex; j <= endIndex; j++) {
                    this.vertexIndices.Add(j);
                }
            }
        }
    }

    /// <summary>
    /// Fades hit flashes and wind audio each frame. It does nothing before Initialize, in setup
    /// mode, or while the battle is paused.
    /// </summary>
    void Update() {
        if (this.initialized && !this.setupMode && !BattleControl.instance.paused) {
            if (flashingBones != null && flashingBones.Count > 0) {
                float t;
                BoneFlash flashingBone;
                List<int> flashingBoneVertices;
                // Colors are read once and written once for all flashes, so overlapping flashes
                // cost one mesh upload per frame.
                List<Color32> flashingBoneColors = new List<Color32>();
                bodyMesh.GetColors(flashingBoneColors);
                for (int i = 0; i < flashingBones.Count; i++) {
                    flashingBone = flashingBones[i];
                    flashingBoneVertices = flashingBone.vertexIndices;
                    // Progress through the flash: a hit at 10.0 s with the current time at 10.25 s
                    // and a 0.5 s duration gives t = 0.5, halfway from red to the original color.
                    t = (Time.time - flashingBone.startTime) / boneFlashDuration;

                    for (int j = 0; j < flashingBoneVertices.Count; j++) {
                        // Color32.Lerp clamps t to 0..1, so a late frame writes the original color
                        // exactly.
                        flashingBoneColors[flashingBoneVertices[j]] = Color32.Lerp(damageColor, origVertexColors[flashingBoneVertices[j]], t);
                    }

                    // The entry is removed only after its final write. i is stepped back because
                    // RemoveAt shifts the next entry into slot i.
                    if (t >= 1f) {
                        flashingBones.RemoveAt(i);
                        i--;
                    }
                }
                bodyMesh.SetColors(flashingBoneColors);
            }

            // Wind
            if (this.windEnabled) {
                // The audible range follows the camera's current radius, with a 10-unit falloff
                // band beyond it.
                windAudio.minDistance = CameraControl.instance.radiusAtStage;
                windAudio.maxDistance = CameraControl.instance.radiusAtStage + 10f;
                if (windVolume < 1f) {
                    // Fades in over 2 real seconds (0.5 per second of unscaled time), so slow
                    // motion does not stretch it.
                    windVolume += Time.unscaledDeltaTime * 0.5f;
                    if (windVolume > 1f) {
                        windVolume = 1f;
                    }
                    windAudio.volume = windVolume;
                }
            } else if (windVolume > 0f) {
                // Fades out over 1 real second and stops the audio once the volume reaches 0;
                // after that this branch no longer runs.
                windVolume -= Time.unscaledDeltaTime * 1f;
                if (windVolume < 0f) {
                    windVolume = 0f;
                    windAudio.Stop();
                }
                windAudio.volume = windVolume;
            }
        }
    }

    /// <summary>
    /// Runs the battle physics step. It lifts active limbs, turns input into forces and torque,
    /// fires, manages the meters and reloads, caps speed, and advances the death camera offset.
    /// </summary>
    void FixedUpdate() {
        if (this.initialized && !this.setupMode && BattleControl.instance != null && !BattleControl.instance.paused) {
            // Limb LockHumt
            for (int i = 0; i < this.boneControls.Length; i++) {
                // Acceleration mode ignores mass, so each active bone gets the same upward push of
                // 4 units/s², countering part of gravity.
                if (this.boneControls[i].isActive) {
                    this.boneControls[i].rb.AddForce(Vector3.up * 4f, ForceMode.Acceleration);
                }
            }
        }

        // Everything from here on also needs the battle to have started; before that, only the
        // lift above runs.
        if (this.initialized && !this.setupMode && BattleControl.instance.battleStarted && BattleControl.instance != null && !BattleControl.instance.paused) {
            // The forearms are looked up by name on each step. A missing bone or spring joint
            // gives null, and the matching spring updates below are skipped.
            Transform forearmR = System.Array.Find<Transform>(this.bones, x => x.name == "LowerArm_R");
            Transform forearmL = System.Array.Find<Transform>(this.bones, x => x.name == "LowerArm_L");
            SpringJoint rightWeaponSpringJoint = forearmR?.GetComponent<SpringJoint>();
            SpringJoint leftWeaponSpringJoint = forearmL?.GetComponent<SpringJoint>();
            ControllerActionSet curControllerActionSet = null;
            // Player numbers index controllerActionSets starting from 1. A value of 0 means a bot
            // and leaves curControllerActionSet null.
            if (this.loadout.playerNum > 0) {
                curControllerActionSet = ControllerControl.instance.controllerActionSets[this.loadout.playerNum - 1];
            }
            // Path lookup on each step; it throws if the first armature bone has no ControlPoint
            // child.
            forcePos = transform.Find("Armature").GetChild(0).Find("ControlPoint").position;
            if (this.isAlive) {
                float moveHori = 0f;
                float moveVert = 0f;
                float spin = 0f;
                bool fire = false;
                bool slowmo = false;
                bool freezeWeapons = false;
                // Bots provide movement, spin and fire only, so they never use slow motion or
                // weapon freeze.
                if (this.loadout.playerNum == 0) {
                    moveHori = this.botControl.moveHori;
                    moveVert = this.botControl.moveVert;
                    spin = this.botControl.spin;
                    fire = this.botControl.fire;
                }
                if (this.loadout.playerNum > 0) {
                    // Move is a two-axis stick: X drives horizontal force and Y drives vertical
                    // force.
                    moveHori = curControllerActionSet.Move.X;
                    moveVert = curControllerActionSet.Move.Y;
                    spin = curControllerActionSet.Spin;
                    fire = curControllerActionSet.Fire.IsPressed;
                    // Slow motion is granted only while the meter has some left; holding the
                    // button on an empty meter gives false.
                    slowmo = (curControllerActionSet.SlowMo.IsPressed && this.curSlowmo > 0f);
                    // Freezing needs the button, no spin input and a non-empty meter, so spinning
                    // ends a freeze.
                    freezeWeapons = (curControllerActionSet.FreezeWeapons.IsPressed && Mathf.Approximately(spin, 0f) && this.curFreezeWeapon > 0f);
                }
                if (moveHori != 0f) {
                    // A force applied off the centre of mass also produces torque. At sizeMult 4,
                    // moveSpeed is 2000 * 2 = 4000, and a half stick deflection gives 2000 along
                    // x.
                    this.rootRb.AddForceAtPosition(Vector3.right * this.moveSpeed * this.moveSpeedMult * moveHori, this.forcePos);
                }
                if (moveVert != 0f) {
                    this.rootRb.AddForceAtPosition(Vector3.up * this.moveSpeed * this.moveSpeedMult * moveVert, this.forcePos);
                }
                if (spin != 0f) {
                    // Ramp example at sizeMult 1: 0, 100, 200 and so on, reaching the 10000 cap
                    // after 100 steps with spin held.
                    if (this.curSpinSpeed < this.maxSpinSpeed) {
                        this.curSpinSpeed += this.spinAccel;
                        if (curSpinSpeed > this.maxSpinSpeed) {
                            this.curSpinSpeed = this.maxSpinSpeed;
                        }
                    }
                    // The sign and size of the spin input choose direction and strength;
                    // spinSpeedMult scales the result.
                    this.rootRb.AddRelativeTorque(transform.TransformVector(Vector3.up * this.curSpinSpeed * this.spinSpeedMult * spin));

                    if (curSpringForce < this.maxSpringForce) {
                        this.curSpringForce += this.springForceAccel;
                        if (curSpringForce > this.maxSpringForce) {
                            this.curSpringForce = this.maxSpringForce;
                        }
                    }
                    // The spring is written while it is below the cap; once a joint reads
                    // maxSpringForce, it is left alone.
                    if (rightWeaponSpringJoint != null && rightWeaponSpringJoint.spring != this.maxSpringForce) {
                        rightWeaponSpringJoint.spring = this.curSpringForce;
                    }
                    if (leftWeaponSpringJoint != null && leftWeaponSpringJoint.spring != this.maxSpringForce) {
                        leftWeaponSpringJoint.spring = this.curSpringForce;
                    }
                } else {
                    // Releasing spin restarts both ramps from their minimums, so the next spin
                    // starts slow and loose.
                    this.curSpinSpeed = 0f;
                    this.curSpringForce = this.minSpringForce;
                    if (rightWeaponSpringJoint != null && rightWeaponSpringJoint.spring != this.minSpringForce) {
                        rightWeaponSpringJoint.spring = this.curSpringForce;
                    }
                    if (leftWeaponSpringJoint != null && leftWeaponSpringJoint.spring != this.minSpringForce) {
                        leftWeaponSpringJoint.spring = this.curSpringForce;
                    }
                }
                
                // Both hands are tried on each step that fire is held. fireWeapon ignores a hand
                // with no projectile or an unfinished reload.
                if (fire) {
                    this.fireWeapon('R');
                    this.fireWeapon('L');
                }

                // Constraints change only when the freeze state flips: FreezeRotation on entry and
                // None on exit, for each weapon bone.
                if (freezeWeapons != this.usingFreezeWeapons) {
                    RigidbodyConstraints constraint;
                    if (freezeWeapons == true && this.usingFreezeWeapons == false) {
                        constraint = RigidbodyConstraints.FreezeRotation;
                    } else {
                        constraint = RigidbodyConstraints.None;
                    }
                    for (int i = 0; i < weaponIndexList.Count; i++) {
                        this.boneControls[weaponIndexList[i]].rb.constraints = constraint;
                    }
                }
                
                // Stored after the comparison above, so the next step can detect a change.
                this.usingSlowMo = slowmo;
                this.usingFreezeWeapons = freezeWeapons;
            } else {
                // A dead character has neither effect; DamageBone already released the weapon
                // constraints on the hit that killed it.
                this.usingSlowMo = false;
                this.usingFreezeWeapons = false;
            }

            // The meters apply to human players only. A step of 0.1 real seconds or longer leaves
            // both meters unchanged.
            if (this.loadout.playerNum > 0 && Time.fixedUnscaledDeltaTime < 0.1f) {
                // Slow Mo Manager
                if (Mathf.RoundToInt(this.maxSlowmo) > 0) {
                    // Because of rounding, a capacity below 0.5 seconds turns this meter off
                    // entirely.
                    if (this.usingSlowMo) {
                        if (!this.slowmoMeter.enabled) {
                            this.slowmoMeter.enabled = true;
                        }

                        // Any use restarts the one-second wait before recharge.
                        this.curSlowmoRechargeDelay = 0f;

                        this.curSlowmo -= Time.fixedUnscaledDeltaTime;
                        this.curSlowmo = Mathf.Max(this.curSlowmo, 0f);
                        // The fill maps 0..max onto 0.05..1.0: with 2.5 of 5 seconds left, 0.5 *
                        // 0.95 + 0.05 = 0.525.
                        this.slowmoMeter.fillAmount = this.curSlowmo / this.maxSlowmo * 0.95f + defaultCharacterSize;
                    } else if (!curControllerActionSet.SlowMo.IsPressed) {
                        // Reached only when the button is released, so holding it on an empty
                        // meter neither drains nor recharges.
                        if (this.curSlowmoRechargeDelay >= this.maxSlowmoRechargeDelay) {
                            if (this.curSlowmo < this.maxSlowmo) {
                                this.curSlowmo += Time.fixedUnscaledDeltaTime;
                                // The meter is hidden once it refills completely.
                                if (this.curSlowmo >= this.maxSlowmo) {
                                    this.slowmoMeter.enabled = false;
                                }

                                this.curSlowmo = Mathf.Min(this.curSlowmo, this.maxSlowmo);
                                this.slowmoMeter.fillAmount = this.curSlowmo / this.maxSlowmo * 0.95f + defaultCharacterSize;
                            }
                        } else {
                            // Counts up to the delay and is clamped there, so the check above
                            // passes from the next step on.
                            this.curSlowmoRechargeDelay += Time.fixedUnscaledDeltaTime;
                            this.curSlowmoRechargeDelay = Mathf.Min(this.curSlowmoRechargeDelay, this.maxSlowmoRechargeDelay);
                        }
                    }
                }

                // FreezeWeapon Manager
                if (Mathf.RoundToInt(this.maxFreezeWeapon) > 0) {
                    // Same draining, waiting and refilling as slow motion, applied to the freeze
                    // meter with its own delay.
                    if (this.usingFreezeWeapons) {
                        if (!this.freezeWeaponMeter.enabled) {
                            this.freezeWeaponMeter.enabled = true;
                        }

                        this.curFreezeWeaponRechargeDelay = 0f;

                        this.curFreezeWeapon -= Time.fixedUnscaledDeltaTime;
                        this.curFreezeWeapon = Mathf.Max(this.curFreezeWeapon, 0f);
                        this.freezeWeaponMeter.fillAmount = this.curFreezeWeapon / this.maxFreezeWeapon * 0.95f + defaultCharacterSize;
                    } else if (!curControllerActionSet.FreezeWeapons.IsPressed) {
                        if (this.curFreezeWeaponRechargeDelay >= this.maxFreezeWeaponRechargeDelay) {
                            if (this.curFreezeWeapon < this.maxFreezeWeapon) {
                                this.curFreezeWeapon += Time.fixedUnscaledDeltaTime;
                                if (this.curFreezeWeapon >= this.maxFreezeWeapon) {
                                    this.freezeWeaponMeter.enabled = false;
                                }

                                this.curFreezeWeapon = Mathf.Min(this.curFreezeWeapon, this.maxFreezeWeapon);
                                this.freezeWeaponMeter.fillAmount = this.curFreezeWeapon / this.maxFreezeWeapon * 0.95f + defaultCharacterSize;
                            }
                        } else {
                            this.curFreezeWeaponRechargeDelay += Time.fixedUnscaledDeltaTime;
                            this.curFreezeWeaponRechargeDelay = Mathf.Min(this.curFreezeWeaponRechargeDelay, this.maxFreezeWeaponRechargeDelay);
                        }
                    }
                }
            }

            // Weapon Cooldown Progress
            if (this.projectileR != null && this.reloadCircleR && this.projectileRTimer < this.projectileRCooldown) {
                // Reload advances by the physics step length, in game time, whereas the meters use
                // unscaled time. With a 1.5 s cooldown and 0.02 s steps, a reload takes 75 steps.
                this.projectileRTimer += Time.fixedDeltaTime;
                this.reloadCircleR.fillAmount = this.projectileRTimer / this.projectileRCooldown;
                // When the timer overshoots, it is clamped to the cooldown and the circle is
                // hidden.
                if (this.projectileRTimer > this.projectileRCooldown) {
                    this.projectileRTimer = this.projectileRCooldown;
                    this.reloadCircleR.gameObject.SetActive(false);
                }
            }
            // Same reload progress for the left hand.
            if (this.projectileL != null && this.reloadCircleL && this.projectileLTimer < this.projectileLCooldown) {
                this.projectileLTimer += Time.fixedDeltaTime;
                this.reloadCircleL.fillAmount = this.projectileLTimer / this.projectileLCooldown;
                if (this.projectileLTimer > this.projectileLCooldown) {
                    this.projectileLTimer = this.projectileLCooldown;
                    this.reloadCircleL.gameObject.SetActive(false);
                }
            }

            // Movement Limiter
            if (this.rootRb.velocity.magnitude > this.maxVel) {
                // Speed is capped while direction is kept: a velocity of (0, 80, 0) becomes (0,
                // 50, 0).
                Vector3 targetVel = this.rootRb.velocity.normalized;
                targetVel *= this.maxVel;
                this.rootRb.velocity = targetVel;
            }

            // Offset Cam
            if (this.offsettingCamPos) {
                // Accelerating growth of the camera offset after death; see camPosOffset for the
                // numbers.
                this.camPosOffsetAccel += 0.005f;
                this.camPosOffset += this.camPosOffsetAccel;
            }
        }
    }

    void OnDrawGizmos() {
        // forcePos is set only by FixedUpdate, and rootBone only by battle-mode Initialize, so
        // nothing is drawn in setup mode.
        if (this.rootBone != null) {
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(forcePos, 0.02f);
        }
    }

    /// <summary>
    /// Builds the character once. Setup mode makes a static preview. Battle mode builds the full
    /// physics character, effects, bone controls, joints and UI markers, in an order where later
    /// steps read arrays that earlier steps fill.
    /// </summary>
    public void Initialize() {
        if (this.initialized) {
            Debug.LogWarning(this.GetType() + " has already been initialized.");
            return;
        }

        if (setupMode) {
            this.generateCharacter();
            this.setWeaponPose();

            // Disable all BoxColliders
            for (int i = 0; i < this.bones.Length; i++) {
                // Bone colliders can still exist in setup mode, because generateBody adds the
                // Human torso, head and leg colliders regardless of mode, so they are switched off
                // here.
                BoxCollider[] bodyPartColliders = this.bones[i].GetComponents<BoxCollider>();
                foreach (BoxCollider col in bodyPartColliders) {
                    col.enabled = false;
                }
            }
        } else {
            // Multiplayer replaces both meter capacities from the settings and starts both meters
            // full.
            if (BattleControl.battleMode == BattleControl.BattleMode.Multiplayer) {
                this.maxSlowmo = SettingsControl.gameSettings.multiplayerSlowmoMeter;
                this.curSlowmo = this.maxSlowmo;
                this.maxFreezeWeapon = SettingsControl.gameSettings.multiplayerFreezeWeaponMeter;
                this.curFreezeWeapon = this.maxFreezeWeapon;
            }

            // New GameObjects ---------------------------------
            projectiles = new GameObject("Projectiles");
            // Spawned projectiles and effects are grouped under these children of the character.
            projectiles.transform.parent = transform;
            effects = new GameObject("Effects");
            effects.transform.parent = transform;
            // -------------------------------------------------

            // New GameObject Parents --------------------------
            windEffect = ((GameObject)GameObject.Instantiate(Resources.Load("Effects/WindEffect"), effects.transform)).GetComponent<ParticleSystem>();
            // Cached so that ToggleWind and SetWindPosAndDir can reach the effect without lookups.
            windEffectMain = windEffect.main;
            windTransform = windEffect.transform;
            windAudio = windEffect.GetComponent<AudioSource>();
            // -------------------------------------------------

            generateCharacter();

            // Size scaling of movement, with sizeMult 2: moveSpeed is 2000 * Max(1, 1) = 2000,
            // maxSpinSpeed is 10000 * 4 = 40000, and spinAccel is 100 * 2 = 200.
            this.moveSpeed *= Mathf.Max(1, loadout.sizeMult / 2);
            this.maxSpinSpeed *= loadout.sizeMult * loadout.sizeMult;
            this.spinAccel *= loadout.sizeMult;

            // Needs bones and bodyPartLayers from generateCharacter, including the appended weapon
            // bones.
            initializeBoneControls();
            this.rootBone = this.bones[0];
            this.rootRb = this.rootBone.GetComponent<Rigidbody>();
            // Lets the root rigidbody spin at up to 200 radians per second.
            this.rootRb.maxAngularVelocity = this.maxAngVel;

            // Have to do this because it doesn't seem to work when initializing each SpringJoint's autoConfigureConnectedAnchor variable in the editor.
            for (int i = 1; i < this.bones.Length; i++) {
                // The loop starts at 1, so the root bone's joints are left as they are.
                CharacterJoint[] characterJoints = this.bones[i].GetComponents<CharacterJoint>();
                foreach (CharacterJoint joint in characterJoints) {
                    joint.autoConfigureConnectedAnchor = true;
                }

                SpringJoint[] sprintJoints = this.bones[i].GetComponents<SpringJoint>();
                foreach (SpringJoint joint in sprintJoints) {
                    joint.autoConfigureConnectedAnchor = true;
                }
            }

            // Runs after the joints above. setWeaponPose also reads the weapon joints and turns on
            // anchor auto-configuration for the weapon springs.
            setWeaponPose();
            // Capacity for one flash per bone.
            this.flashingBones = new List<BoneFlash>(this.bones.Length);

            // The marker has to exist before its meters can be fetched.
            UIControl.instance.SpawnPlayerMarker(this);
            UIControl.instance.GetPlayerMarkerMeters(this, out slowmoMeter, out freezeWeaponMeter);
            this.slowmoMeter.enabled = false;
            this.freezeWeaponMeter.enabled = false;
        }
        // Set last, so an exception partway through leaves the character uninitialized and idle.
        this.initialized = true;
    }

    // Used to set skin color after generating character mesh (and combining data with other meshes that use colors).
    public void SetSkinColor(Color32 newSkinColor) {
        // Recolors only the vertices listed as skin whose original color equals the default skin
        // color, so other colors on a skin vertex are kept.
        List<Color32> curColVerts = new List<Color32>(this.origVertexColors);
        Color32 searchSkinColor = ItemCreator.defaultSkinColor;
        for (int r = 0; r < bodyPartLayers.Length; r++) {
            for (int i = 0; i < bodyPartLayers[r].Count; i++) {
                List<int> skinVertexIndices = this.bodyPartLayers[r][i].skinVertexIndices;
                if (skinVertexIndices != null) {
                    for (int j = 0; j < skinVertexIndices.Count; j++) {
                        if (this.origVertexColors[skinVertexIndices[j]].Equals(searchSkinColor)) {
                            curColVerts[skinVertexIndices[j]] = newSkinColor;
                        }
                    }
                }
            }
        }

        this.bodyMesh.SetColors(curColVerts);
        // Outside setup mode, the result becomes origVertexColors, so later flashes fade back to
        // the new skin. In setup mode the originals stay, so repeated preview calls each start
        // from the default skin.
        if (!this.setupMode) {
            this.origVertexColors = curColVerts;
        }
    }

    public void UnlockAllNonRootBones() {
        // Index 0 is skipped; UnlockRootBone releases the root separately.
        for (int i = 1; i < this.bones.Length; i++) {
            Rigidbody rb = this.bones[i].GetComponent<Rigidbody>();
            if (rb != null) {
                rb.isKinematic = false;
            }
        }
    }

    public void UnlockRootBone() {
        this.rootRb.isKinematic = false;
    }

    public void AddBotControl() {
        if (this.botControl == null) {
            this.botControl = this.gameObject.AddComponent<BotControl>();
            // A character whose right hand has no projectile template gets a melee bot, even if
            // its left hand holds a ranged weapon.
            this.botControl.botType = (this.projectileR == null) ? BotControl.BotType.melee : BotControl.BotType.ranged;
            // The bot is initialized after botType is set.
            this.botControl.Initialize();
        } else {
            // A second call leaves the existing bot unchanged.
            Debug.LogWarning("Character already has a BotControl component attached.");
        }
    }

    public void SetSize() {
        // The scale applies to the whole character. The Armature off/on toggle that follows is the
        // same refresh that generateBody ends with.
        this.gameObject.transform.localScale = Vector3.one * this.curSize;
        this.gameObject.transform.Find("Armature").gameObject.SetActive(false);
        this.gameObject.transform.Find("Armature").gameObject.SetActive(true);
    }

    public void stopAllVelocity() {
        // Every bone must carry a Rigidbody. This holds for the bones gathered by generateBody and
        // for the weapon bones whose rigidbody addWeaponToBody configures.
        for (int i = 0; i < this.bones.Length; i++) {
            Rigidbody curBoneRB = this.bones[i].GetComponent<Rigidbody>();
            curBoneRB.velocity = Vector3.zero;
            curBoneRB.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Applies damage to a bone's current outer layer and returns whether the character is still
    /// alive. When a layer dies, the next layer takes over. When a base layer dies, the bone is
    /// deactivated and detached along with its children, and a vital bone ends the character.
    /// </summary>
    public bool DamageBone(int boneIndex, int damage, Color textColor) {
        switch(BattleControl.battleType) {
            // Free-for-all replaces the caller's text color with white.
            case BattleControl.BattleType.FreeForAll: textColor = Color.white; break;
            default: break;
        }
        // A bone with no layers left takes no damage and shows no text; neither does one whose
        // outer layer is already at or below 0.
        if (this.bodyPartLayers[boneIndex].Count > 0) {//If the bone being attacked still has HP
            BodyPartLayer curBodyPartLayer = this.bodyPartLayers[boneIndex][0];
            Stats curStats = curBodyPartLayer.stats;
            // If the current layer has HP, damage it
            if (curStats.GetCurHealth() > 0) {
                // There is no clamp, so health can go negative: 10 - 25 leaves -15.
                // CalculateRemainingHealth sums these raw values.
                curStats.SetCurHealth(curStats.GetCurHealth() - damage);
                this.setOutlineColor(boneIndex);
                UIControl.instance.SpawnDamageText(damage, this.bones[boneIndex].position, textColor);
                
                if (curStats.GetCurHealth() <= 0) {//If the current layer is already dead
                    // An outer layer broke, but the bone survives with its next layer.
                    if (this.bodyPartLayers[boneIndex].Count > 1) {//If the current layer is NOT the base layer (the bone won't be destroyed)
                        // Clearing the flash first restores the original colors of the layer's
                        // vertices before they are hidden.
                        this.removeFlashBone(boneIndex);
                        if (boneIndex > 0) {
                            // For non-root bones, only the robe pass runs here, splitting robe
                            // vertices that bridge the legs.
                            this.cutMesh(boneIndex, true);
                        }
                        // Particle burst shaped like the breaking layer's mesh, which
                        // addArmorToBody creates for armor layers in battle mode.
                        this.BreakArmor(boneIndex, 0);
                        // Layer 0's vertices collapse to the origin, and layer 1's are restored
                        // from the stored originals.
                        this.toggleBodyPartLayer(boneIndex, 0, false);
                        this.toggleBodyPartLayer(boneIndex, 1, true);
                        // Colliders were added in layer order, so the first colliderCount
                        // colliders belong to layer 0 and the next layer's follow them. Destroy
                        // takes effect at the end of the frame, so the array indices used below
                        // still line up.
                        BoxCollider[] boxColliders = this.bones[boneIndex].GetComponents<BoxCollider>();//Get the box colliders for the bone
                        int endIndex = curBodyPartLayer.colliderCount;
                        for (int i = 0; i < endIndex; i++) {//Destroy the current layer's colliders
                            Destroy(boxColliders[i]);
                        }

                        // The next layer's colliders start right after the destroyed ones; for
                        // example, at indices 2 and 3 when layer 0 had 2 colliders.
                        curBodyPartLayer = this.bodyPartLayers[boneIndex][1];
                        for (int i = 0; i < curBodyPartLayer.colliderCount; i++) {//Enable the next layer's colliders
                            boxColliders[i + endIndex].enabled = true;
                        }

                        // After the removal, the next layer is element 0, so the outline tint and
                        // mass below use its stats.
                        this.bodyPartLayers[boneIndex].RemoveAt(0);
                        this.boneControls[boneIndex].curBodyPartLayerCount = this.bodyPartLayers[boneIndex].Count;
                        this.setOutlineColor(boneIndex);
                        this.removeFlashBone(boneIndex);
                        this.bones[boneIndex].GetComponent<Rigidbody>().mass = this.bodyPartLayers[boneIndex][0].stats.GetMass();
                    } else { // If the current layer is also the base layer
                        // Base layer gone: the bone stops being active, and a non-root bone is
                        // detached under the root's parent with its mesh weights cut.
                        this.boneControls[boneIndex].SetIsActive(false);
                        if (boneIndex > 0) {
                            this.boneControls[boneIndex].CutBone(this.rootBone.parent);
                            this.cutMesh(boneIndex);
                        }
                        // Descendants, and weapons held only by this bone's subtree, go limp along
                        // with it.
                        this.disableAllChildLimbs(boneIndex);
                        
                        // Losing a vital bone kills the character. The root's base layer is set to
                        // 0 health so that its outline turns red too.
                        if (this.bones[boneIndex].GetComponent<BoneControl>().isVital) {//If the current bone is vital for this character
                            if (boneIndex > 0) {
                                this.bodyPartLayers[0][0].stats.SetCurHealth(0);
                                this.setOutlineColor(0);
                            }
                            // Disabling from bone 0 takes down every bone whose parent chain
                            // reaches the root.
                            this.disableAllChildLimbs(0);
                            this.isAlive = false;
                            this.offsettingCamPos = true;

                            // Clears any rigidbody constraints on the root so the body can tumble.
                            this.rootRb.constraints = RigidbodyConstraints.None;

                            // Reload circles of ranged hands are hidden on death.
                            if (this.projectileR != null && this.reloadCircleR != null) {
                                this.reloadCircleR.gameObject.SetActive(false);
                            }
                            if (this.projectileL != null && this.reloadCircleL != null) {
                                this.reloadCircleL.gameObject.SetActive(false);
                            }
                            // The bot is found with GetComponent here rather than through the
                            // botControl field.
                            BotControl curBotControl = this.GetComponent<BotControl>();
                            if (curBotControl != null) {
                                curBotControl.Remove();
                            }
                        }

                        // Any base-layer loss releases the freeze constraints on each weapon bone.
                        RigidbodyConstraints constraint = RigidbodyConstraints.None;
                        for (int i = 0; i < weaponIndexList.Count; i++) {
                            this.boneControls[weaponIndexList[i]].rb.constraints = constraint;
                        }
                    }
                } else {//If the current layer still has some HP left
                    // A hit that leaves the layer alive flashes the bone, but only when damage is
                    // positive; zero damage still shows text.
                    if (damage > 0) {
                        this.flashBoneMesh(boneIndex);
                    }
                }

                // Runs for any damage that reached a live layer, including the hit that destroys
                // it.
                if (this.botControl != null) {
                    this.botControl.ReactToDamage();
                }
                
            }
        }
        // Returns the state after the hit, or the unchanged state when the hit was ignored.
        return this.isAlive;
    }

    public void BreakArmor(int boneIndex, int layerIndex) {
        // The effect spawns unparented, so it stays where the armor broke while the bone moves on.
        ParticleSystem curBreakEffect = ((GameObject)Instantiate(Resources.Load("Effects/ArmorBreakEffect"))).GetComponent<ParticleSystem>();
        ParticleSystem.ShapeModule curBreakEffectShape = curBreakEffect.shape;
        // Requires the layer to have a mesh, which holds for armor layers created in battle mode;
        // base and weapon layers have none.
        curBreakEffectShape.mesh = this.bodyPartLayers[boneIndex][layerIndex].mesh;
        Transform curBreakEffectTransform = curBreakEffect.transform;
        Transform curBone = this.bones[boneIndex];
        curBreakEffectTransform.position = curBone.position;
        curBreakEffectTransform.rotation = curBone.rotation;
        // lossyScale carries the character's overall scale into the effect's shape.
        curBreakEffectTransform.localScale = curBone.lossyScale;
        Rigidbody curBoneRb = this.bones[boneIndex].GetComponent<Rigidbody>();
        Vector3 curBoneRbVelocity = curBoneRb.velocity * 10f;//The velocity of the socket is multiplied by 10x because the emitter generates particles as though they were being shot out of the center of the emitter box (doesn't include the whole box for some reason).
        ParticleSystem.VelocityOverLifetimeModule curBreakEffectVelocity = curBreakEffect.velocityOverLifetime;
        // The particles inherit the bone's motion on each axis.
        curBreakEffectVelocity.x = curBoneRbVelocity.x;
        curBreakEffectVelocity.y = curBoneRbVelocity.y;
        curBreakEffectVelocity.z = curBoneRbVelocity.z;
        curBreakEffectVelocity.enabled = true;
    }

    public void PushBone(int boneNum, Vector3 force, Vector3 position) {
        // VelocityChange ignores mass, so light and heavy bones gain the same change in speed.
        this.bones[boneNum].GetComponent<Rigidbody>().AddForceAtPosition(force, position, ForceMode.VelocityChange);
    }

    public void SetSpeedMult(float newSpeedMult) {
        // The same multiplier applies to movement and spin; 1 restores normal speed.
        moveSpeedMult = newSpeedMult;
        spinSpeedMult = newSpeedMult;
    }

    public void SetHeadSize(float newHeadSize) {
        // The Head bone is found by name, and a missing Head leaves everything unchanged. The
        // 1.001 factor matches the compensation scale that generateCharacter sets on non-root
        // bones.
        int boneIndex = System.Array.FindIndex(bones, x => x.name == "Head");
        if (boneIndex >= 0) {
            bones[boneIndex].localScale = Vector3.one * newHeadSize * 1.001f;
        }
    }

    public void SetWeaponSize(float newWeaponSize) {
        // Each weapon bone is scaled only if the loadout created it.
        int boneIndexR = System.Array.FindIndex(bones, x => x.name == "Weapon_R");
        if (boneIndexR >= 0) {
            bones[boneIndexR].localScale = Vector3.one * newWeaponSize * 1.001f;
        }
        int boneIndexL = System.Array.FindIndex(bones, x => x.name == "Weapon_L");
        if (boneIndexL >= 0) {
            bones[boneIndexL].localScale = Vector3.one * newWeaponSize * 1.001f;
        }
    }

    public void OverrideBotBehaviour(string newBehaviour) {
        // Without a bot, the call does nothing.
        if (this.botControl != null) {
            this.botControl.OverrideBehaviour(newBehaviour);
        }
    }

    public void ToggleWind(bool newValue) {
        // Turning wind on starts the sound and particles. Turning it off only stops looping, so
        // the effect finishes its current cycle while Update fades the sound to zero.
        this.windEnabled = newValue;
        if (this.windEnabled) {
            windEffect.GetComponent<AudioSource>().Play();
            windEffect.Play();
        }
        this.windEffectMain.loop = newValue;
    }

    public void SetWindPosAndDir(Vector3 newPos, Vector3 newDir) {
        // The effect is placed at newPos and faces along newDir.
        this.windTransform.position = newPos;
        this.windTransform.LookAt(newPos + newDir);
    }

    public int CalculateRemainingHealth() {
        // Sums the current health of each remaining layer of each bone, hidden inner layers
        // included; negative healths lower the total.
        int sum = 0;
        BodyPartLayer curBodyPartLayer;
        for (int i = 0; i < bodyPartLayers.Length; i++) {
            for (int j = 0; j < bodyPartLayers[i].Count; j++) {
                curBodyPartLayer = bodyPartLayers[i][j];
                sum += curBodyPartLayer.stats.curHealth;
            }
        }
        return sum;
    }

    public bool IsBoneAWeapon(int boneIndex) {
        // Expects the bone to have at least one layer left; an empty list throws.
        return bodyPartLayers[boneIndex][0].stats.itemType == ItemCreator.ItemType.Weapon;
    }

    public bool CanFireWeaponR() {
        // A hand without a projectile never advances its timer, so it reports false from the
        // start.
        return this.projectileRTimer >= this.projectileRCooldown;
    }

    public bool CanFireWeaponL() {
        return this.projectileLTimer >= this.projectileLCooldown;
    }
    
    public Transform GetProjectileR() {
        // Returns the hidden template's transform, or null for a hand without a ranged weapon.
        if(this.projectileR == null) {
            return null;
        } else {
            return this.projectileR.transform;
        }
    }

    public Transform GetProjectileL() {
        if (this.projectileL == null) {
            return null;
        } else {
            return this.projectileL.transform;
        }
    }

    public Rigidbody GetRootRb() {
        return rootRb;
    }

    public Vector3 GetRootRbPos() {
        return this.rootRb.position;
    }

    public ParticleSystem GetWindEffect() {
        return this.windEffect;
    }

    public bool GetIsAlive() {
        return this.isAlive;
    }

    public float GetCamLerp() {
        return this.camLerp;
    }

    public BodyPart[] GetBodyParts() {
        // The returned arrays are the live internal ones, so a caller's edits change this
        // character.
        return this.bodyParts;
    }

    public List<BodyPartLayer>[] GetBodyPartLayers() {
        return this.bodyPartLayers;
    }

    public Transform[] GetBones() {
        return this.bones;
    }

    public bool GetOffsettingCamPos() {
        return this.offsettingCamPos;
    }

    public void SetOffsettingCamPos(bool newValue) {
        this.offsettingCamPos = newValue;
    }

    public float GetCamPosOffset() {
        return this.camPosOffset;
    }

    public float GetCurSize() {
        return curSize;
    }

    public float GetSizeMult() {
        return this.loadout.sizeMult;
    }

    /// <summary>
    /// Fires one hand if it has a projectile and its reload is done. It clones the hidden template,
    /// flattens the shot direction toward the screen plane, pulls the clone toward z = 0, blocks
    /// hits on teammates, restarts the reload, pushes the weapon back and plays effects.
    /// </summary>
    private void fireWeapon(char weaponHand) {
        GameObject projectile;
        float projectileTimer;
        float projectileCooldown;
        // Any char other than 'R' selects the left hand.
        if (weaponHand == 'R') {
            projectile = this.projectileR;
            projectileTimer = this.projectileRTimer;
            projectileCooldown = this.projectileRCooldown;
        } else {
            projectile = this.projectileL;
            projectileTimer = this.projectileLTimer;
            projectileCooldown = this.projectileLCooldown;
        }
        if (projectile != null && projectileTimer >= projectileCooldown) {
            // The template is inactive, and Instantiate copies that state, so the clone stays
            // hidden until it has been placed.
            GameObject projectileClone = GameObject.Instantiate(projectile);
            
            ProjectileControl cloneProjectileControl = projectileClone.GetComponent<ProjectileControl>();
            ProjectileControl origProjectileControl = projectile.GetComponent<ProjectileControl>();

            // The clone's data comes from the template's component, with this character as its
            // owner.
            cloneProjectileControl.SetData(this, origProjectileControl.stats, origProjectileControl.projectileType, origProjectileControl.firingStyle, origProjectileControl.firingDirection, origProjectileControl.projectileWidth);
            cloneProjectileControl.Initialize();

            // Projectile Transform ----------------------------------------
            Transform projTransform = projectileClone.transform;
            // Squash Z-Position
            float minZRatio = 0.85f;

            // The template's world pose and scale are copied; using lossyScale makes the clone
            // match the character's size.
            projTransform.position = projectile.transform.position;
            projTransform.rotation = projectile.transform.rotation;
            projTransform.localScale = projectile.transform.lossyScale;
            projTransform.parent = projectile.transform.parent;

            // Firing direction in world space, taken from the clone's local firingDirection.
            Vector3 newDirection = projectileClone.transform.TransformDirection(cloneProjectileControl.firingDirection);
            // zRatio measures how much the shot points along world z. Below 0.85 the z part is
            // dropped; above it, z is scaled by (zRatio - 0.85) / 0.15. For (0.6, 0, 0.8), zRatio
            // is 0.8, giving (1, 0, 0) after normalizing; at zRatio 1 the direction is unchanged.
            float zRatio = Mathf.Abs(Vector3.Dot(newDirection, Vector3.forward));
            Vector3 flatDirection = newDirection;
            if(zRatio < minZRatio) {
                flatDirection.z = 0;
            } else {
                float scale = (zRatio - minZRatio) / (1f - minZRatio);
                flatDirection.z *= scale;
            }
            flatDirection = flatDirection.normalized;
            // Converted back to local space, so the rotation below can turn the local firing axis
            // onto the flattened direction.
            Vector3 newLocalDirection = projectileClone.transform.InverseTransformDirection(flatDirection);
            
            Quaternion rotTo = Quaternion.FromToRotation(cloneProjectileControl.firingDirection, newLocalDirection);
            // Composed on the right, so the turn happens in the clone's own frame.
            projTransform.localRotation = projTransform.localRotation * rotTo;
            projTransform.position = projectile.transform.position;

            Vector3 newPosition = projTransform.position;
            // Depth is pulled toward z = 0. A mostly sideways shot divides z by 4 (z = 2 becomes
            // 0.5). At zRatio 1 the divisor is 1 + 3 * 0 = 1, and halfway (t = 0.5) it is 2.5.
            if(zRatio < minZRatio) {
                newPosition.z /= 4f;
            } else {
                float t = (zRatio - minZRatio) / (1f - minZRatio);
                newPosition.z /= (1f + (3f * (1f - t)));
            }
            projTransform.position = newPosition;
            // Unparented, so the clone flies on its own and no longer follows the weapon.
            projTransform.parent = null;
            // Activated only after its pose is final.
            projectileClone.SetActive(true);
            // ----------------------------------------

            // Ignore collision between the projectile and all parts of players on the caster's team
            List<CharacterControl> characterList = BattleControl.instance.GetCharacterList();
            // Teammates, including this character, cannot be hit: each projectile collider ignores
            // each BoxCollider on each bone of each same-team character. The cost grows with
            // projectile colliders × characters × bones × colliders per bone.
            BoxCollider[] projectileColliders = projectileClone.GetComponents<BoxCollider>();
            for (int i = 0; i < projectileColliders.Length; i++) {
                for (int j = 0; j < characterList.Count; j++) {
                    if (characterList[j].loadout.teamNum == loadout.teamNum) {
                        foreach (Transform boneTransform in characterList[j].GetBones()) {
                            BoxCollider[] boneColliders = boneTransform.GetComponents<BoxCollider>();
                            for (int k = 0; k < boneColliders.Length; k++) {
                                Physics.IgnoreCollision(projectileColliders[i], boneColliders[k]);
                            }
                        }
                    }
                }
            }

            // Update Cooldown and show reload circle ----------------------------------------
            if (weaponHand == 'R') {
                // Restarts the reload, and FixedUpdate refills the timer and circle. A ranged hand
                // outside setup mode has a reload circle from addWeaponToBody.
                this.projectileRTimer = 0f;
                this.reloadCircleR.gameObject.SetActive(true);
            } else {
                this.projectileLTimer = 0f;
                this.reloadCircleL.gameObject.SetActive(true);
            }
            // ----------------------------------------

            // Update the direction that the cloned projectile is going in and push the bone in the opposite direction a bit (to make it feel more impactful when firing a shot) ----------------------------------------
            cloneProjectileControl.SetDirection(flatDirection);
            // The template is parented to its weapon bone, so the parent's name gives that bone's
            // index.
            int boneIndex = System.Array.FindIndex(this.bones, x => x.name == projectile.transform.parent.name);
            // Recoil opposite the shot, applied at the muzzle: firingKnockback × curSize × 20,
            // which is ×1 at the default size 0.05 and ×2 at 0.1.
            this.PushBone(boneIndex, flatDirection * -1f * cloneProjectileControl.stats.firingKnockback * (curSize * 20f), projTransform.position);
            // Play firing sound effect ----------------------------------------
            switch (cloneProjectileControl.firingStyle) {
                // The firing style picks the sound; cannon and wand styles also spawn a muzzle
                // effect sized by the projectile width. Other styles play nothing.
                case ItemCreator.FiringStyle.Bow: AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ProjectileShootBow, projTransform.position); break;
                case ItemCreator.FiringStyle.Cannon: AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ProjectileShootExplosive, projTransform.position); 
                    ParticleControl.instance.SpawnParticle("Combat/Muzzle/RocketMuzzleRed", projTransform.position, flatDirection, Vector3.one * cloneProjectileControl.projectileWidth); break;
                case ItemCreator.FiringStyle.Wand: AudioControl.instance.PlaySoundEffect(AudioControl.SoundEffectType.ProjectileShootMagic, projTransform.position);
                    ParticleControl.instance.SpawnParticle("Combat/Muzzle/SparkleMuzzlePurple", projTransform.position, flatDirection, Vector3.one * cloneProjectileControl.projectileWidth); break;
                default: break;
            }
            // ----------------------------------------
            BattleControl.instance.AddProjectileToList(projectileClone);
        }
    }

    /// <summary>
    /// Gives each BoneControl its owner, its own index, its parent bone index and its starting
    /// layer count. The parent index comes from the transform parent's name, so the root gets -1,
    /// and weapon bones, reparented under their joint's connected body, get that bone.
    /// </summary>
    private void initializeBoneControls() {
        this.boneControls = new BoneControl[this.bones.Length];
        BoneControl curBoneControl;
        int parentBoneNum;
        for (int i = 0; i < this.bones.Length; i++) {
            // Entries stay null for bones without a Rigidbody.
            if (this.bones[i].GetComponent<Rigidbody>() != null) {
                curBoneControl = this.bones[i].gameObject.GetComponent<BoneControl>();
                parentBoneNum = System.Array.FindIndex(this.bones, x => x.name == this.bones[i].parent.name);
                curBoneControl.Initialize(this, i, parentBoneNum, this.bodyPartLayers[i].Count);
                this.boneControls[i] = curBoneControl;
            }
        }
    }

    /// <summary>
    /// Tints the outer outline over each of the bone's layers using the health ratio of layer 0, or
    /// manualRatio when one is passed; -1 means no override. With 30 of 40 health, the ratio 0.75
    /// gives a color 75% of the way from damageColor to outlineColor; at 0 the color is fully red.
    /// </summary>
    private void setOutlineColor(int boneIndex, float manualRatio = -1f) {
        BodyPartLayer curBodyPartLayer;
        BodyPartLayer bodyPartLayer0 = this.bodyPartLayers[boneIndex][0];
        for (int i = 0; i < this.bodyPartLayers[boneIndex].Count; i++) {
            curBodyPartLayer = this.bodyPartLayers[boneIndex][i];
            Stats curStats = bodyPartLayer0.stats;
            // Casting to float keeps integer division from rounding the ratio to 0 or 1.
            float curHealthRatio = (Mathf.Approximately(manualRatio, -1f)) ? (float)curStats.GetCurHealth() / curStats.GetMaxHealth() : manualRatio;
            Color32 curColor = Color32.Lerp(damageColor, outlineColor, curHealthRatio);
            List<Color32> curOutlineColors = new List<Color32>();
            // The colors are re-read and written back once per layer.
            this.outerOutlineMesh.GetColors(curOutlineColors);
            for(int j = curBodyPartLayer.verticesStartIndex; j <= curBodyPartLayer.verticesEndIndex; j++) {
                curOutlineColors[j] = curColor;
            }
            this.outerOutlineMesh.SetColors(curOutlineColors);
        }
    }

    /// <summary>
    /// Restarts a bone's flash. An existing flash is cleared first, which restores the colors, and
    /// a new one then starts at the current time.
    /// </summary>
    private void flashBoneMesh(int boneIndex) {
        for (int i = 0; i < this.flashingBones.Count; i++) {
            if (this.flashingBones[i].boneIndex == boneIndex) {
                this.removeFlashBone(boneIndex);
                break;
            }
        }
        this.flashingBones.Add(new BoneFlash(boneIndex, this.bodyPartLayers[boneIndex]));
    }

    /// <summary>
    /// Ends a bone's flash early by restoring the original colors on its vertices; if no flash is
    /// running, it does nothing.
    /// </summary>
    private void removeFlashBone(int boneIndex) {
        int listIndex = -1;
        for (int i = 0; i < this.flashingBones.Count; i++) {
            if (this.flashingBones[i].boneIndex == boneIndex) {
                listIndex = i;
                break;
            }
        }

        if (listIndex > -1) {
            List<int> vertexIndices = this.flashingBones[listIndex].vertexIndices;
            List<Color32> bodyMeshColors = new List<Color32>();
            List<Color32> outerOutlineMeshColors = new List<Color32>();
            this.bodyMesh.GetColors(bodyMeshColors);
            this.outerOutlineMesh.GetColors(outerOutlineMeshColors);

            for (int j = 0; j < vertexIndices.Count; j++) {
                bodyMeshColors[vertexIndices[j]] = this.origVertexColors[vertexIndices[j]];
                // The outline first takes the body colors here; the health tint applied next
                // overwrites them.
                outerOutlineMeshColors[vertexIndices[j]] = this.origVertexColors[vertexIndices[j]];
            }

            this.bodyMesh.SetColors(bodyMeshColors);
            this.outerOutlineMesh.SetColors(outerOutlineMeshColors);
            // The flash never changes the outline, so it gets its health tint back.
            this.setOutlineColor(boneIndex);
            
            this.flashingBones.RemoveAt(listIndex);
        }
    }

    /// <summary>
    /// Hides a layer by collapsing its vertices to the origin in the body mesh and both outline
    /// meshes, which leaves its triangles with no area. Showing a layer copies its positions back
    /// from the stored originals. All three meshes share one vertex order, so one index range
    /// serves them all.
    /// </summary>
    private void toggleBodyPartLayer(int boneIndex, int layerIndex, bool showLayer) {
        BodyPartLayer bodyPartLayer = this.bodyPartLayers[boneIndex][layerIndex];
        List<Vector3> bodyVertices = new List<Vector3>();
        List<Vector3> innerOutlineVertices = new List<Vector3>();
        List<Vector3> outerOutlineVertices = new List<Vector3>();

        this.bodyMesh.GetVertices(bodyVertices);
        this.innerOutlineMesh.GetVertices(innerOutlineVertices);
        this.outerOutlineMesh.GetVertices(outerOutlineVertices);
        if (showLayer) {
            for (int i = bodyPartLayer.verticesStartIndex; i <= bodyPartLayer.verticesEndIndex; i++) {
                bodyVertices[i] = this.origBodyVertices[i];
                innerOutlineVertices[i] = this.origInnerOutlineVertices[i];
                outerOutlineVertices[i] = this.origOuterOutlineVertices[i];
            }
        } else {
            for (int i = bodyPartLayer.verticesStartIndex; i <= bodyPartLayer.verticesEndIndex; i++) {
                bodyVertices[i] = Vector3.zero;
                innerOutlineVertices[i] = Vector3.zero;
                outerOutlineVertices[i] = Vector3.zero;
            }
        }
        this.bodyMesh.SetVertices(bodyVertices);
        this.innerOutlineMesh.SetVertices(innerOutlineVertices);
        this.outerOutlineMesh.SetVertices(outerOutlineVertices);
    }

    /// <summary>
    /// Rebinds bone weights when a limb separates. A vertex whose second bone lies on the other
    /// side of the cut is bound wholly to its own bone, with weight0 1 and weight1 0, so the seam
    /// tears instead of stretching. With onlyCutRobes, only the robe pass runs. The result goes to
    /// all three meshes.
    /// </summary>
    private void cutMesh(int boneIndex, bool onlyCutRobes = false) {
        // Cut the mesh and outlines so that the mesh parts are bound to the deeper HP cuts.
        string curBoneName = this.bones[boneIndex].name;
        List<BoneWeight> bodyPartBoneWeights = new List<BoneWeight>();
        this.bodyMesh.GetBoneWeights(bodyPartBoneWeights);
        BoneWeight curBoneWeight;

        if (!onlyCutRobes) {
            // Here only layer 0's range of the cut bone is scanned; below, every layer of the
            // parent is scanned.
            BodyPartLayer curBodyPartLayer = this.bodyPartLayers[boneIndex][0];
            int parentBoneIndex = this.boneControls[boneIndex].GetParentBoneNum();
            for (int i = curBodyPartLayer.verticesStartIndex; i <= curBodyPartLayer.verticesEndIndex; i++) {
                curBoneWeight = bodyPartBoneWeights[i];
                // Only the second influence is checked, so a vertex weighted to the parent in
                // boneIndex0 keeps its weights.
                if (curBoneWeight.boneIndex1 == parentBoneIndex) {
                    curBoneWeight.boneIndex0 = boneIndex;
                    curBoneWeight.boneIndex1 = 0;
                    curBoneWeight.weight0 = 1;
                    curBoneWeight.weight1 = 0;
                    bodyPartBoneWeights[i] = curBoneWeight;
                }
            }

            BodyPartLayer curLayer;
            for (int i = 0; i < bodyPartLayers[parentBoneIndex].Count; i++) {
                curLayer = bodyPartLayers[parentBoneIndex][i];
                for (int j = curLayer.verticesStartIndex; j <= curLayer.verticesEndIndex; j++) {
                    curBoneWeight = bodyPartBoneWeights[j];
                    if (curBoneWeight.boneIndex1 == boneIndex) {
                        curBoneWeight.boneIndex0 = parentBoneIndex;
                        curBoneWeight.boneIndex1 = 0;
                        curBoneWeight.weight0 = 1;
                        curBoneWeight.weight1 = 0;
                        bodyPartBoneWeights[j] = curBoneWeight;
                    }
                }
            }
        }

        // Robe vertices can bridge both legs. Depending on which leg bone broke, leg vertices with
        // a second weight on the other leg, or on the bone being cut, are bound wholly to one leg
        // bone.
        if (this.boneControls[boneIndex].robePairBone != null) {
            // Bones are looked up by name on each call; the UpperLeg_L and LowerLeg_L indices are
            // stored in the _B variables and the _R ones in the _F variables.
            int upperLeg_BIndex = System.Array.FindIndex(this.bones, x => x.name == "UpperLeg_L");
            int upperLeg_FIndex = System.Array.FindIndex(this.bones, x => x.name == "UpperLeg_R");
            int lowerLeg_BIndex = System.Array.FindIndex(this.bones, x => x.name == "LowerLeg_L");
            int lowerLeg_FIndex = System.Array.FindIndex(this.bones, x => x.name == "LowerLeg_R");
            BodyPartLayer curLayer;
            // Cutting an upper leg separates the two legs at both levels: left vertices tied to
            // the right leg go to a left bone, and right vertices tied to the left leg go to a
            // right bone.
            if (curBoneName == "UpperLeg_L" || curBoneName == "UpperLeg_R") {
                for (int i = 0; i < bodyPartLayers[upperLeg_BIndex].Count; i++) {
                    curLayer = bodyPartLayers[upperLeg_BIndex][i];
                    for (int j = curLayer.verticesStartIndex; j <= curLayer.verticesEndIndex; j++) {
                        curBoneWeight = bodyPartBoneWeights[j];
                        if (curBoneWeight.boneIndex1 == upperLeg_FIndex) {
                            curBoneWeight.boneIndex0 = upperLeg_BIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        }
                    }
                }

                for (int i = 0; i < bodyPartLayers[upperLeg_FIndex].Count; i++) {
                    curLayer = bodyPartLayers[upperLeg_FIndex][i];
                    for (int j = curLayer.verticesStartIndex; j <= curLayer.verticesEndIndex; j++) {
                        curBoneWeight = bodyPartBoneWeights[j];
                        if (curBoneWeight.boneIndex1 == upperLeg_BIndex) {
                            curBoneWeight.boneIndex0 = upperLeg_FIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        }
                    }
                }

                for (int i = 0; i < bodyPartLayers[lowerLeg_BIndex].Count; i++) {
                    curLayer = bodyPartLayers[lowerLeg_BIndex][i];
                    for (int j = curLayer.verticesStartIndex; j <= curLayer.verticesEndIndex; j++) {
                        curBoneWeight = bodyPartBoneWeights[j];
                        // Lower-left vertices weighted to the right upper leg go to the left upper
                        // leg, while those weighted to the right lower leg go to the left lower
                        // leg.
                        if (curBoneWeight.boneIndex1 == upperLeg_FIndex) {
                            curBoneWeight.boneIndex0 = upperLeg_BIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        } else if (curBoneWeight.boneIndex1 == lowerLeg_FIndex) {
                            curBoneWeight.boneIndex0 = lowerLeg_BIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        }
                    }
                }

                for (int i = 0; i < bodyPartLayers[lowerLeg_FIndex].Count; i++) {
                    curLayer = bodyPartLayers[lowerLeg_FIndex][i];
                    for (int j = curLayer.verticesStartIndex; j <= curLayer.verticesEndIndex; j++) {
                        curBoneWeight = bodyPartBoneWeights[j];
                        if (curBoneWeight.boneIndex1 == upperLeg_BIndex) {
                            curBoneWeight.boneIndex0 = upperLeg_FIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        } else if (curBoneWeight.boneIndex1 == lowerLeg_BIndex) {
                            curBoneWeight.boneIndex0 = lowerLeg_FIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        }
                    }
                }
            } else if (curBoneName == "LowerLeg_L") {
                // Cutting the left lower leg binds each lower-left vertex that touches the right
                // leg bones, or that has the left upper leg in slot 0, to the left lower leg. It
                // then frees right lower-leg vertices from the left lower leg.
                for (int i = 0; i < bodyPartLayers[lowerLeg_BIndex].Count; i++) {
                    curLayer = bodyPartLayers[lowerLeg_BIndex][i];
                    for (int j = curLayer.verticesStartIndex; j <= curLayer.verticesEndIndex; j++) {
                        curBoneWeight = bodyPartBoneWeights[j];
                        if (curBoneWeight.boneIndex1 == upperLeg_FIndex) {
                            curBoneWeight.boneIndex0 = lowerLeg_BIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        } else if (curBoneWeight.boneIndex1 == lowerLeg_FIndex) {
                            curBoneWeight.boneIndex0 = lowerLeg_BIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        } else if (curBoneWeight.boneIndex0 == upperLeg_BIndex) {
                            curBoneWeight.boneIndex0 = lowerLeg_BIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        }
                    }
                }
                for (int i = 0; i < bodyPartLayers[lowerLeg_FIndex].Count; i++) {
                    curLayer = bodyPartLayers[lowerLeg_FIndex][i];
                    for (int j = curLayer.verticesStartIndex; j <= curLayer.verticesEndIndex; j++) {
                        curBoneWeight = bodyPartBoneWeights[j];
                        if (curBoneWeight.boneIndex1 == lowerLeg_BIndex) {
                            curBoneWeight.boneIndex0 = lowerLeg_FIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        }
                    }
                }
            } else if (curBoneName == "LowerLeg_R") {
                // Mirror of the left case, for the right lower leg.
                for (int i = 0; i < bodyPartLayers[lowerLeg_BIndex].Count; i++) {
                    curLayer = bodyPartLayers[lowerLeg_BIndex][i];
                    for (int j = curLayer.verticesStartIndex; j <= curLayer.verticesEndIndex; j++) {
                        curBoneWeight = bodyPartBoneWeights[j];
                        if (curBoneWeight.boneIndex1 == lowerLeg_FIndex) {
                            curBoneWeight.boneIndex0 = lowerLeg_BIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        }
                    }
                }

                for (int i = 0; i < bodyPartLayers[lowerLeg_FIndex].Count; i++) {
                    curLayer = bodyPartLayers[lowerLeg_FIndex][i];
                    for (int j = curLayer.verticesStartIndex; j <= curLayer.verticesEndIndex; j++) {
                        curBoneWeight = bodyPartBoneWeights[j];
                        if (curBoneWeight.boneIndex1 == upperLeg_BIndex) {
                            curBoneWeight.boneIndex0 = lowerLeg_FIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        } else if (curBoneWeight.boneIndex1 == lowerLeg_BIndex) {
                            curBoneWeight.boneIndex0 = lowerLeg_FIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        } else if (curBoneWeight.boneIndex0 == upperLeg_FIndex) {
                            curBoneWeight.boneIndex0 = lowerLeg_FIndex;
                            curBoneWeight.boneIndex1 = 0;
                            curBoneWeight.weight0 = 1;
                            curBoneWeight.weight1 = 0;
                            bodyPartBoneWeights[j] = curBoneWeight;
                        }
                    }
                }
            }
        }

        // Each mesh gets its own array copy of the same weights, which works because all three
        // meshes share one vertex order.
        this.bodyMesh.boneWeights = bodyPartBoneWeights.ToArray();
        this.innerOutlineMesh.boneWeights = bodyPartBoneWeights.ToArray();
        this.outerOutlineMesh.boneWeights = bodyPartBoneWeights.ToArray();
    }

    /// <summary>
    /// Puts the arms and weapons into their resting pose from the weapon data, as rotations about
    /// local Y. In battle it also sets the weapon joints' twist limits, and a two-handed right
    /// weapon gets a FixedJoint onto the left forearm so that both hands hold it.
    /// </summary>
    private void setWeaponPose() {
        // Set weapon hand posture when weapon isn't fired
        if (loadout.GetWeaponR() != null) {
            // Looked up by armature and item name; a missing entry throws.
            Weapon weaponR = ItemDatabase.instance.weaponDictionary[loadout.armatureName][loadout.GetWeaponR()];
            Transform armR = transform.Find("Armature/Chest/UpperArm_R");
            Transform forearmR = transform.Find("Armature/Chest/UpperArm_R/LowerArm_R");
            Transform weaponTransformR = transform.Find("Armature/Chest/UpperArm_R/LowerArm_R/Weapon_R");
            // Right-side angles are negated.
            armR.localEulerAngles = new Vector3(0f, weaponR.upperArmRDefaultRot * -1f, 0f);
            forearmR.localEulerAngles = new Vector3(0f, weaponR.lowerArmRDefaultRot * -1f, 0f);
            weaponTransformR.localEulerAngles = new Vector3(0f, weaponR.weaponDefaultRot * -1f, 0f);

            if (!this.setupMode) {
                CharacterJoint curCharJoint = weaponTransformR.GetComponent<CharacterJoint>();
                // SoftJointLimit is a struct, so it is copied, edited and assigned back.
                SoftJointLimit maxLimit = curCharJoint.highTwistLimit;
                maxLimit.limit = weaponR.weaponMaxRot;
                curCharJoint.highTwistLimit = maxLimit;
                SoftJointLimit minLimit = curCharJoint.lowTwistLimit;
                minLimit.limit = weaponR.weaponMinRot;
                curCharJoint.lowTwistLimit = minLimit;
                // The weapon's spring joint is set to compute its connected anchor automatically.
                curCharJoint.gameObject.GetComponent<SpringJoint>().autoConfigureConnectedAnchor = true;
            }

            // A two-handed right weapon also poses the left arm, with angles that are not negated.
            if (weaponR.stats.isTwoHanded) {
                Transform armL = transform.Find("Armature/Chest/UpperArm_L");
                Transform forearmL = transform.Find("Armature/Chest/UpperArm_L/LowerArm_L");
                armL.localEulerAngles = new Vector3(0f, weaponR.upperArmLDefaultRot, 0f);
                forearmL.localEulerAngles = new Vector3(0f, weaponR.lowerArmLDefaultRot, 0f);

                if (!this.setupMode) {
                    // disableAllChildLimbs later counts this joint when it removes a weapon's
                    // joints one at a time.
                    FixedJoint newFixedJoint = weaponTransformR.gameObject.AddComponent<FixedJoint>();
                    newFixedJoint.connectedBody = forearmL.gameObject.GetComponent<Rigidbody>();
                }
            }
        }

        if (loadout.GetWeaponL() != null) {
            Weapon weaponL = ItemDatabase.instance.weaponDictionary[loadout.armatureName][loadout.GetWeaponL()];
            Transform armL = transform.Find("Armature/Chest/UpperArm_L");
            Transform forearmL = transform.Find("Armature/Chest/UpperArm_L/LowerArm_L");
            Transform weaponTransformL = transform.Find("Armature/Chest/UpperArm_L/LowerArm_L/Weapon_L");
            armL.localEulerAngles = new Vector3(0f, weaponL.upperArmRDefaultRot * -1f, 0f);
            forearmL.localEulerAngles = new Vector3(0f, weaponL.lowerArmRDefaultRot * -1f, 0f);
            weaponTransformL.localEulerAngles = new Vector3(0f, weaponL.weaponDefaultRot, 0f);

            if (!this.setupMode) {
                CharacterJoint curCharJoint = weaponTransformL.GetComponent<CharacterJoint>();
                SoftJointLimit maxLimit = curCharJoint.highTwistLimit;
                maxLimit.limit = weaponL.weaponMaxRot;
                curCharJoint.highTwistLimit = maxLimit;
                SoftJointLimit minLimit = curCharJoint.lowTwistLimit;
                minLimit.limit = weaponL.weaponMinRot;
                curCharJoint.lowTwistLimit = minLimit;
                curCharJoint.gameObject.GetComponent<SpringJoint>().autoConfigureConnectedAnchor = true;
            }
        }
    }

    private void generateCharacter() {
        if(this.setupMode) {
            // Setup previews use the base size; battle mode multiplies it by sizeMult.
            this.curSize = defaultCharacterSize;
        } else {
            this.curSize = defaultCharacterSize * loadout.sizeMult;
        }
        this.generateBody();

        // SetSize runs after generateBody, so the bind poses taken there reflect the pose before
        // this scaling.
        this.SetSize();

        for (int i = 1; i < this.bones.Length; i++) {
            // This loop also covers the appended weapon bones.
            this.bones[i].localScale = Vector3.one * 1.001f;//Compensate for the scale decrease that comes from a parent bone having a scale of zero (The scale of a parent bone affects scale of child bones)
        }

        if (this.setupMode) {
            // Puts the body and both outlines on the WorldUI layer for the preview.
            this.gameObject.transform.Find("Mesh").gameObject.layer = LayerMask.NameToLayer("WorldUI");
            this.gameObject.transform.Find("Mesh/InnerOutline").gameObject.layer = LayerMask.NameToLayer("WorldUI");
            this.gameObject.transform.Find("Mesh/OuterOutline").gameObject.layer = LayerMask.NameToLayer("WorldUI");
        }
    }

    /// <summary>
    /// Gathers the bones and builds the per-bone layer lists. It appends armor and base limb meshes
    /// for each bone, then weapon meshes as new bones, into one MeshData, and turns that into the
    /// body mesh and outline meshes. Finally it hides inner layers, applies the skin color, adds
    /// the Human colliders and turns off collisions between the character's own bones.
    /// </summary>
    private void generateBody() {
        Armor curArmor = null;
        Weapon curWeapon = null;

        GameObject bodyPartMeshes = new GameObject("Meshes");
        bodyPartMeshes.transform.parent = transform;
        bodyPartMeshes.transform.localPosition = Vector3.zero;
        bodyPartMeshes.transform.localRotation = Quaternion.identity;
        bodyPartMeshes.transform.localScale = Vector3.one;
        
        MeshData combinedMeshData = new MeshData();

        // Finds all child transforms of the gameObject but only adds transforms that actually have a rigidbody on them.
        Rigidbody[] tempBones = this.transform.Find("Armature").GetChild(0).GetComponentsInChildren<Rigidbody>();
        // bones, bodyParts and bodyPartLayers start with the same length; addWeaponToBody grows
        // all three by one per weapon.
        this.bones = new Transform[tempBones.Length];
        for (int i = 0; i < tempBones.Length; i++) {
            this.bones[i] = tempBones[i].transform;
        }
        this.origBoneCount = this.bones.Length;
        this.bodyParts = new BodyPart[this.origBoneCount];
        this.bodyPartLayers = new List<BodyPartLayer>[this.origBoneCount];
        for (int i = 0; i < this.bodyPartLayers.Length; i++) {
            this.bodyPartLayers[i] = new List<BodyPartLayer>();
        }

        this.weaponIndexList = new List<int>();

        // The "No Armor" entry supplies the bare limb meshes for each bone.
        string blankArmorName = "No Armor";
        Armor blankArmor = ItemDatabase.instance.armorDictionary[loadout.armatureName][blankArmorName];
        for (int i = 0; i < this.bodyParts.Length; i++) {
            switch (this.bones[i].GetComponent<BoneControl>().boneType) {
                // The bone type picks which loadout armor slot applies; the "No Armor" name leaves
                // curArmor null.
                case BoneControl.BoneType.Head: { curArmor = (loadout.GetHeadArmor() == blankArmorName) ? null : ItemDatabase.instance.armorDictionary[loadout.armatureName][loadout.GetHeadArmor()]; break; }
                case BoneControl.BoneType.UpperBody: { curArmor = (loadout.GetUpperBodyArmor() == blankArmorName) ? null : ItemDatabase.instance.armorDictionary[loadout.armatureName][loadout.GetUpperBodyArmor()]; break; }
                case BoneControl.BoneType.LowerBody: { curArmor = (loadout.GetLowerBodyArmor() == blankArmorName) ? null : ItemDatabase.instance.armorDictionary[loadout.armatureName][loadout.GetLowerBodyArmor()]; break; }
                default: { break; }
            }

            if(curArmor != null) {
                // Armor is added before the base limb, so the armor becomes layer 0 and the limb
                // layer 1.
                this.addArmorToBody(curArmor, i, combinedMeshData);
            }
            this.addLimbToBody(blankArmor, i, combinedMeshData);
        }

        // Right Weapon
        if (loadout.GetWeaponR() != null) {
            // Weapons are added after all the limbs, so their bones and vertices come last; the
            // left weapon is mirrored.
            curWeapon = ItemDatabase.instance.weaponDictionary[loadout.armatureName][loadout.GetWeaponR()];
            this.addWeaponToBody(curWeapon, "Weapon_R", combinedMeshData);
        }

        // Left Weapon
        if (loadout.GetWeaponL() != null) {
            curWeapon = ItemDatabase.instance.weaponDictionary[loadout.armatureName][loadout.GetWeaponL()];
            this.addWeaponToBody(curWeapon, "Weapon_L", combinedMeshData, true);
        }

        Matrix4x4[] bindPoses = new Matrix4x4[this.bones.Length];
        for (int i = 0; i < bindPoses.Length; i++) {
            // Bind poses come from the current world-to-local matrices and include the weapon
            // bones.
            bindPoses[i] = this.bones[i].worldToLocalMatrix;
        }

        // Set mesh on mesh renderer
        SkinnedMeshRenderer bodySkinMeshRenderer = transform.Find("Mesh").GetComponent<SkinnedMeshRenderer>();
        bodySkinMeshRenderer.updateWhenOffscreen = true;

        Mesh theBodyMesh = new Mesh();
        // Marked dynamic because vertices, colors and bone weights are rewritten during battle.
        theBodyMesh.MarkDynamic();

        // Set Mesh Variables ---------------------------------------
        theBodyMesh.subMeshCount = 2;
        // Submesh 0 holds the opaque triangles and submesh 1 the transparent ones, matching the
        // two materials below.
        theBodyMesh.bindposes = bindPoses;
        theBodyMesh.SetVertices(combinedMeshData.vertices);
        theBodyMesh.SetTriangles(combinedMeshData.triangles.ToArray(), 0);
        theBodyMesh.SetTriangles(combinedMeshData.transparentTriangles.ToArray(), 1);
        theBodyMesh.SetColors(combinedMeshData.vertexColors);
        theBodyMesh.SetUVs(0, combinedMeshData.uvs);
        theBodyMesh.boneWeights = combinedMeshData.boneWeights.ToArray();
        // Calculate Mesh Variables ---------------------------------
        theBodyMesh.RecalculateBounds();
        theBodyMesh.RecalculateNormals();
        theBodyMesh.RecalculateTangents();
        // ----------------------------------------------------------

        // Set Values on SkinnedMeshRenderer --------------------------------------
        bodySkinMeshRenderer.bones = this.bones;
        bodySkinMeshRenderer.rootBone = this.bones[0];
        bodySkinMeshRenderer.sharedMesh = theBodyMesh;
        bodySkinMeshRenderer.sharedMaterials = new Material[]{
            (Material)Resources.Load("Materials/Voxel_Mat"),
            (Material)Resources.Load("Materials/VoxelTransparent_Mat")
        };
        // ------------------------------------------------------------------------

        this.generateOutlines(combinedMeshData, bindPoses);

        // Set Vertex Colors and IDs on mesh ---
        this.origBodyVertices = new List<Vector3>(combinedMeshData.vertices);
        // This is the same list object as combinedMeshData.vertexColors, not a copy.
        this.origVertexColors = combinedMeshData.vertexColors;

        this.bodyMesh = theBodyMesh;
        
        // Update visible outline and empty limbs and layers that aren't visible
        for (int i = 0; i < this.bodyPartLayers.Length; i++) {
            // For a bone with armor, the last layer (the base limb) starts hidden; DamageBone
            // shows layer 1 when layer 0 breaks.
            if (this.bodyPartLayers[i].Count > 1) {
                this.toggleBodyPartLayer(i, this.bodyPartLayers[i].Count - 1, false);
            }
        }

        // Runs after origVertexColors is set, because SetSkinColor reads it.
        this.SetSkinColor(loadout.skinColor);

        // Add colliders to torso and head
        if (loadout.armatureName == "Human") {
            // Fixed colliders for the Human armature, in bone-local units. The bones are found by
            // name, and a missing one throws. These colliders come after the layer colliders in
            // component order.
            BoxCollider torso = System.Array.Find<Transform>(bones, x => x.name == "Chest").gameObject.AddComponent<BoxCollider>();
            torso.center = new Vector3(0f, 6f, 0f);
            torso.size = new Vector3(6f, 12f, 6f);

            BoxCollider head = System.Array.Find<Transform>(bones, x => x.name == "Head").gameObject.AddComponent<BoxCollider>();
            head.center = new Vector3(0f, 5f, 0f);
            head.size = new Vector3(10f, 10f, 10f);

            BoxCollider hips = System.Array.Find<Transform>(bones, x => x.name == "Hips").gameObject.AddComponent<BoxCollider>();
            hips.center = new Vector3(0f, 2f, 0f);
            hips.size = new Vector3(6f, 4f, 6f);

            BoxCollider leftUpperLeg = System.Array.Find<Transform>(bones, x => x.name == "UpperLeg_L").gameObject.AddComponent<BoxCollider>();
            leftUpperLeg.center = new Vector3(0f, -4.5f, 0f);
            leftUpperLeg.size = new Vector3(6f, 9f, 6f);
            BoxCollider leftLowerLeg = System.Array.Find<Transform>(bones, x => x.name == "LowerLeg_L").gameObject.AddComponent<BoxCollider>();
            leftLowerLeg.center = new Vector3(0f, -5f, 0f);
            leftLowerLeg.size = new Vector3(6f, 10f, 6f);

            BoxCollider rightUpperLeg = System.Array.Find<Transform>(bones, x => x.name == "UpperLeg_R").gameObject.AddComponent<BoxCollider>();
            rightUpperLeg.center = new Vector3(0f, -4.5f, 0f);
            rightUpperLeg.size = new Vector3(6f, 9f, 6f);
            BoxCollider rightLowerLeg = System.Array.Find<Transform>(bones, x => x.name == "LowerLeg_R").gameObject.AddComponent<BoxCollider>();
            rightLowerLeg.center = new Vector3(0f, -5f, 0f);
            rightLowerLeg.size = new Vector3(6f, 10f, 6f);
        }

        //Ignore collisions between bones that have colliders
        for (int i = 0; i < this.bones.Length; i++) {
            // Marks the bones that received a Human collider above.
            bool playerBodyPart = ((this.bones[i].name == "Chest") || (this.bones[i].name == "Head") || (this.bones[i].name == "Hips") || (this.bones[i].name == "UpperLeg_L") || (this.bones[i].name == "LowerLeg_L") || (this.bones[i].name == "UpperLeg_R") || (this.bones[i].name == "LowerLeg_R"));
            BoxCollider[] colsI = this.bones[i].GetComponents<BoxCollider>();
            // Each pair of bones is visited once (j > i).
            for (int j = i + 1; j < this.bones.Length; j++) {
                if (i != j) {
                    BoxCollider[] colsJ = this.bones[j].GetComponents<BoxCollider>();
                    if ((loadout.armatureName == "Human") && (playerBodyPart && this.bones[j].name.Contains("Weapon"))) {
                        // For a Human body part paired with a weapon bone, the body part's last
                        // BoxCollider is left out, so it can still collide with the character's
                        // own weapons.
                        for (int g = 0; g < colsI.Length - 1; g++) {
                            for (int h = 0; h < colsJ.Length; h++) {
                                Physics.IgnoreCollision(colsI[g], colsJ[h]);
                            }
                        }
                    } else {
                        for (int g = 0; g < colsI.Length; g++) {
                            for (int h = 0; h < colsJ.Length; h++) {
                                Physics.IgnoreCollision(colsI[g], colsJ[h]);
                            }
                        }
                    }
                }
            }
        }

        // Meshes aren't scaled, and their UVs aren't up to date unless these lines are called.
        transform.Find("Armature").gameObject.SetActive(false);
        transform.Find("Armature").gameObject.SetActive(true);
    }

    /// <summary>
    /// Alternative build that gives each limb, armor piece and weapon its own SkinnedMeshRenderer
    /// under "Meshes" and deactivates the shared Mesh object. Layers built this way store no vertex
    /// ranges or skin indices.
    /// </summary>
    private void generateBodyIndividually() {
        Armor curArmor = null;
        Weapon curWeapon = null;

        GameObject bodyPartMeshes = new GameObject("Meshes");
        bodyPartMeshes.transform.parent = transform;
        bodyPartMeshes.transform.localPosition = Vector3.zero;
        bodyPartMeshes.transform.localRotation = Quaternion.identity;
        bodyPartMeshes.transform.localScale = Vector3.one;

        GameObject meshGO = transform.Find("Mesh").gameObject;
        // The shared Mesh object is turned off, because each part renders through its own object.
        meshGO.SetActive(false);
        SkinnedMeshRenderer bodySkinMeshRenderer = meshGO.GetComponent<SkinnedMeshRenderer>();

        // Gathers the bones the same way generateBody does.
        Rigidbody[] tempBones = this.transform.Find("Armature").GetChild(0).GetComponentsInChildren<Rigidbody>();
        this.bones = new Transform[tempBones.Length];
        for (int i = 0; i < tempBones.Length; i++) {
            this.bones[i] = tempBones[i].transform;
        }
        this.origBoneCount = this.bones.Length;
        this.bodyParts = new BodyPart[this.origBoneCount];
        this.bodyPartLayers = new List<BodyPartLayer>[this.origBoneCount];
        for (int i = 0; i < this.bodyPartLayers.Length; i++) {
            this.bodyPartLayers[i] = new List<BodyPartLayer>();
        }

        string blankArmorName = "No Armor";
        Armor blankArmor = ItemDatabase.instance.armorDictionary[loadout.armatureName][blankArmorName];
        for (int i = 0; i < this.bodyParts.Length; i++) {
            switch (this.bones[i].GetComponent<BoneControl>().boneType) {
                case BoneControl.BoneType.Head: { curArmor = (loadout.GetHeadArmor() == blankArmorName) ? null : ItemDatabase.instance.armorDictionary[loadout.armatureName][loadout.GetHeadArmor()]; break; }
                case BoneControl.BoneType.UpperBody: { curArmor = (loadout.GetUpperBodyArmor() == blankArmorName) ? null : ItemDatabase.instance.armorDictionary[loadout.armatureName][loadout.GetUpperBodyArmor()]; break; }
                case BoneControl.BoneType.LowerBody: { curArmor = (loadout.GetLowerBodyArmor() == blankArmorName) ? null : ItemDatabase.instance.armorDictionary[loadout.armatureName][loadout.GetLowerBodyArmor()]; break; }
                default: { break; }
            }

            if (curArmor != null) {
                this.addArmorToBodyIndividually(curArmor, i);
            }
            this.addLimbToBodyIndividually(blankArmor, i);
        }

        // Right Weapon
        if (loadout.GetWeaponR() != null) {
            curWeapon = ItemDatabase.instance.weaponDictionary[loadout.armatureName][loadout.GetWeaponR()];
            this.addWeaponToBodyIndividually(curWeapon, "Weapon_R");
        }

        // Left Weapon
        if (loadout.GetWeaponL() != null) {
            curWeapon = ItemDatabase.instance.weaponDictionary[loadout.armatureName][loadout.GetWeaponL()];
            this.addWeaponToBodyIndividually(curWeapon, "Weapon_L", true);
        }

        // Ignore collisions between bones that have colliders
        for (int i = 0; i < this.bones.Length; i++) {
            BoxCollider[] colsI = this.bones[i].GetComponents<BoxCollider>();
            for (int j = i + 1; j < this.bones.Length; j++) {
                if (i != j) {
                    BoxCollider[] colsJ = this.bones[j].GetComponents<BoxCollider>();
                    if (this.bones[j].name.Contains("Weapon")) {
                        for (int g = 0; g < colsI.Length; g++) {
                            for (int h = 0; h < colsJ.Length; h++) {
                                Bounds iBounds = colsI[g].bounds;
                                Bounds jBounds = colsJ[h].bounds;
                                // Bounds are doubled before the overlap test, so collision between
                                // a bone and a weapon is ignored only when their doubled boxes
                                // overlap. Two 1-unit boxes qualify when their centres are within
                                // 2 units on every axis.
                                iBounds.size *= 2f;
                                jBounds.size *= 2f;
                                if (iBounds.Intersects(jBounds)) {
                                    Physics.IgnoreCollision(colsI[g], colsJ[h]);
                                }
                            }
                        }
                    } else {
                        for (int g = 0; g < colsI.Length; g++) {
                            for (int h = 0; h < colsJ.Length; h++) {
                                Physics.IgnoreCollision(colsI[g], colsJ[h]);
                            }
                        }
                    }
                }
            }
        }

        // Meshes aren't scaled, and their UVs aren't up to date unless these lines are called.
        transform.Find("Armature").gameObject.SetActive(false);
        transform.Find("Armature").gameObject.SetActive(true);
    }

    /// <summary>
    /// Builds both outline meshes from the combined data. Each vertex moves along the direction
    /// from its position to its outline vertex, scaled per outline. The vertex order matches the
    /// body mesh, so layer ranges and bone weights apply unchanged. Opaque and transparent
    /// triangles share a single submesh here.
    /// </summary>
    private void generateOutlines(MeshData meshData, Matrix4x4[] bindPoses) {
        List<Vector3> origVerts = meshData.vertices;
        List<Vector3> outlineVertices = meshData.outlineVertices;
        List<Vector3> innerOutlineVertices = new List<Vector3>();
        List<Vector3> outerOutlineVertices = new List<Vector3>();

        GameObject innerOutlineMeshGO = new GameObject("InnerOutline");
        GameObject outerOutlineMeshGO = new GameObject("OuterOutline");

        Vector3 outlineDir;
        for (int i = 0; i < origVerts.Count; i++) {
            outlineDir = outlineVertices[i] - origVerts[i];
            // With an outline direction of (1, 0, 0), the inner vertex moves 0.015 / 0.05 = 0.3
            // units and the outer vertex 0.9 units.
            innerOutlineVertices.Add(origVerts[i] + (outlineDir * CharacterControl.innerOutlineThickness / defaultCharacterSize));
            outerOutlineVertices.Add(origVerts[i] + (outlineDir * CharacterControl.outerOutlineThickness / defaultCharacterSize));
        }
        
        // Combine triangles into one list.
        List<int> combinedTriangles = new List<int>();
        combinedTriangles.AddRange(meshData.triangles);
        combinedTriangles.AddRange(meshData.transparentTriangles);

        // Add the inner MeshRenderer and Collider Components to the GameObject
        SkinnedMeshRenderer innerMeshRenderer = innerOutlineMeshGO.AddComponent<SkinnedMeshRenderer>();
        innerMeshRenderer.receiveShadows = false;
        innerMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        innerMeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        innerMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        innerMeshRenderer.skinnedMotionVectors = false;
        innerMeshRenderer.updateWhenOffscreen = true;
        innerOutlineMeshGO.transform.parent = transform.Find("Mesh");
        innerOutlineMeshGO.transform.localPosition = Vector3.zero;
        innerOutlineMeshGO.transform.localRotation = Quaternion.identity;
        innerOutlineMeshGO.transform.localScale = Vector3.one;

        this.innerOutlineMesh = new Mesh();
        // Both outlines are vertex-edited during battle, like the body.
        this.innerOutlineMesh.MarkDynamic();
        // Set Mesh Variables ---------------------------------------
        this.innerOutlineMesh.bindposes = bindPoses;
        this.innerOutlineMesh.SetVertices(innerOutlineVertices);
        this.innerOutlineMesh.SetTriangles(combinedTriangles, 0);
        this.innerOutlineMesh.SetNormals(meshData.normals);
        // Uses the same bone weights as the body, so the outlines deform with it.
        this.innerOutlineMesh.boneWeights = meshData.boneWeights.ToArray();
        // Calculate Mesh Variables ---------------------------------
        this.innerOutlineMesh.RecalculateBounds();
        this.innerOutlineMesh.RecalculateNormals();
        this.innerOutlineMesh.RecalculateTangents();
        // ----------------------------------------------------------

        innerMeshRenderer.sharedMaterial = (Material)Resources.Load("Materials/InnerOutline_Mat");
        
        // Set Values on SkinnedMeshRenderer --------------------------------------
        innerMeshRenderer.bones = this.bones;
        innerMeshRenderer.rootBone = this.bones[0];
        innerMeshRenderer.sharedMesh = this.innerOutlineMesh;
        // ------------------------------------------------------------------------

        this.origInnerOutlineVertices = new List<Vector3>(innerOutlineVertices);

        // Add the outer MeshRenderer and Collider Components to the GameObject
        SkinnedMeshRenderer outerMeshRenderer = outerOutlineMeshGO.AddComponent<SkinnedMeshRenderer>();
        outerMeshRenderer.receiveShadows = false;
        outerMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        outerMeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        outerMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        outerMeshRenderer.skinnedMotionVectors = false;
        outerMeshRenderer.updateWhenOffscreen = true;
        outerOutlineMeshGO.transform.parent = transform.Find("Mesh");
        outerOutlineMeshGO.transform.localPosition = Vector3.zero;
        outerOutlineMeshGO.transform.localRotation = Quaternion.identity;
        outerOutlineMeshGO.transform.localScale = Vector3.one;

        // Only the outer outline gets vertex colors, since setOutlineColor tints only that mesh.
        int numberOfVertices = outerOutlineVertices.Count;
        curOutlineVertexColors = new List<Color32>(numberOfVertices);
        for (int i = 0; i < numberOfVertices; i++) {
            curOutlineVertexColors.Add(outlineColor);
        }

        this.outerOutlineMesh = new Mesh();
        this.outerOutlineMesh.MarkDynamic();
        // Set Mesh Variables ---------------------------------------
        this.outerOutlineMesh.bindposes = bindPoses;
        this.outerOutlineMesh.SetVertices(outerOutlineVertices);
        this.outerOutlineMesh.SetTriangles(combinedTriangles, 0);
        this.outerOutlineMesh.SetNormals(meshData.normals);
        this.outerOutlineMesh.SetColors(curOutlineVertexColors);
        this.outerOutlineMesh.boneWeights = meshData.boneWeights.ToArray();
        // Calculate Mesh Variables ---------------------------------
        this.outerOutlineMesh.RecalculateBounds();
        this.outerOutlineMesh.RecalculateNormals();
        this.outerOutlineMesh.RecalculateTangents();
        // ----------------------------------------------------------

        outerMeshRenderer.sharedMaterial = (Material)Resources.Load("Materials/OuterOutline_Mat");
        
        // Set Values on SkinnedMeshRenderer --------------------------------------
        outerMeshRenderer.bones = this.bones;
        outerMeshRenderer.rootBone = this.bones[0];
        outerMeshRenderer.sharedMesh = this.outerOutlineMesh;
        // ------------------------------------------------------------------------

        this.origOuterOutlineVertices = new List<Vector3>(outerOutlineVertices);
    }

    /// <summary>
    /// Per-part outline builder used by the individual variants. It reads vertices and weights from
    /// the part's renderer and divides the thickness by curSize, so at curSize 0.1 the outer factor
    /// is 0.045 / 0.1 = 0.45.
    /// </summary>
    private void generateOutlinesNew(GameObject meshGO, List<Vector3> outlineVertices) {
        SkinnedMeshRenderer bodySkinMeshRenderer = meshGO.GetComponent<SkinnedMeshRenderer>();
        
        // outlineVertices must have the same count and order as this mesh's vertices.
        List<Vector3> origVerts = bodySkinMeshRenderer.sharedMesh.vertices.ToList();
        List<Vector3> innerOutlineVertices = new List<Vector3>();
        List<Vector3> outerOutlineVertices = new List<Vector3>();

        GameObject innerOutlineMeshGO = new GameObject("InnerOutline");
        GameObject outerOutlineMeshGO = new GameObject("OuterOutline");

        for (int i = 0; i < origVerts.Count; i++) {
            Vector3 outlineDir = outlineVertices[i] - origVerts[i];
            innerOutlineVertices.Add(origVerts[i] + (outlineDir * CharacterControl.innerOutlineThickness / this.curSize));
            outerOutlineVertices.Add(origVerts[i] + (outlineDir * CharacterControl.outerOutlineThickness / this.curSize));
        }

        SkinnedMeshRenderer innerMeshRenderer = innerOutlineMeshGO.AddComponent<SkinnedMeshRenderer>();
        innerMeshRenderer.receiveShadows = false;
        innerMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        innerMeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        innerMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        innerMeshRenderer.skinnedMotionVectors = false;
        innerMeshRenderer.updateWhenOffscreen = true;
        innerOutlineMeshGO.transform.parent = meshGO.transform;
        innerOutlineMeshGO.transform.localPosition = Vector3.zero;
        innerOutlineMeshGO.transform.localRotation = Quaternion.identity;
        innerOutlineMeshGO.transform.localScale = Vector3.one;
        
        this.innerOutlineMesh = new Mesh();
        this.innerOutlineMesh.bindposes = bodySkinMeshRenderer.sharedMesh.bindposes;
        this.innerOutlineMesh.SetVertices(innerOutlineVertices);
        // A single submesh copied from the part's triangles.
        this.innerOutlineMesh.SetTriangles(bodySkinMeshRenderer.sharedMesh.triangles, 0);
        this.innerOutlineMesh.boneWeights = bodySkinMeshRenderer.sharedMesh.boneWeights;
        this.innerOutlineMesh.RecalculateBounds();
        this.innerOutlineMesh.RecalculateNormals();
        this.innerOutlineMesh.RecalculateTangents();

        innerMeshRenderer.sharedMaterial = (Material)Resources.Load("Materials/InnerOutline_Mat");
        innerMeshRenderer.bones = this.bones;
        innerMeshRenderer.rootBone = this.bones[0];
        innerMeshRenderer.sharedMesh = this.innerOutlineMesh;

        // Outline 2 ---------------------------------------------------------------- 
        SkinnedMeshRenderer outerMeshRenderer = outerOutlineMeshGO.AddComponent<SkinnedMeshRenderer>();
        outerMeshRenderer.receiveShadows = false;
        outerMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        outerMeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        outerMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        outerMeshRenderer.skinnedMotionVectors = false;
        outerMeshRenderer.updateWhenOffscreen = true;
        outerOutlineMeshGO.transform.parent = meshGO.transform;
        outerOutlineMeshGO.transform.localPosition = Vector3.zero;
        outerOutlineMeshGO.transform.localRotation = Quaternion.identity;
        outerOutlineMeshGO.transform.localScale = Vector3.one;

        int numberOfVertices = outerOutlineVertices.Count;
        curOutlineVertexColors = new List<Color32>(numberOfVertices);
        for (int i = 0; i < numberOfVertices; i++) {
            curOutlineVertexColors.Add(CharacterControl.outlineColor);
        }

        this.outerOutlineMesh = new Mesh();
        this.outerOutlineMesh.bindposes = bodySkinMeshRenderer.sharedMesh.bindposes;
        this.outerOutlineMesh.SetVertices(outerOutlineVertices);
        this.outerOutlineMesh.SetTriangles(bodySkinMeshRenderer.sharedMesh.triangles, 0);
        this.outerOutlineMesh.SetColors(curOutlineVertexColors);
        this.outerOutlineMesh.boneWeights = bodySkinMeshRenderer.sharedMesh.boneWeights;
        this.outerOutlineMesh.RecalculateBounds();
        this.outerOutlineMesh.RecalculateNormals();
        this.outerOutlineMesh.RecalculateTangents();

        outerMeshRenderer.sharedMaterial = (Material)Resources.Load("Materials/OuterOutline_Mat");
        outerMeshRenderer.bones = this.bones;
        outerMeshRenderer.rootBone = this.bones[0];
        outerMeshRenderer.sharedMesh = this.outerOutlineMesh;
    }

    /// <summary>
    /// Builds unskinned outlines for a MeshFilter object; used for projectile templates. Positions
    /// come from the filter's mesh, which is already recentred and mirrored, while directions come
    /// from the raw mesh data.
    /// </summary>
    private void generateOutlineMeshRend(GameObject meshGO, MeshData meshData, bool flipMesh = false) {
        MeshFilter bodyMeshFilter = meshGO.GetComponent<MeshFilter>();
        Mesh bodyMesh = bodyMeshFilter.sharedMesh;

        GameObject innerOutlineMeshGO = new GameObject("InnerOutline");
        GameObject outerOutlineMeshGO = new GameObject("OuterOutline");

        // Combine triangles into one list.
        List<int> combinedTriangles = new List<int>();
        combinedTriangles.AddRange(meshData.triangles);
        combinedTriangles.AddRange(meshData.transparentTriangles);

        List<Vector3> origVerts = bodyMesh.vertices.ToList();
        List<Vector3> finalOrigVerts = meshData.vertices;
        List<Vector3> finalOutlineVerts = meshData.outlineVertices;
        List<Vector3> innerOutlineVertices = new List<Vector3>();
        List<Vector3> outerOutlineVertices = new List<Vector3>();

        for (int i = 0; i < origVerts.Count; i++) {
            Vector3 outlineDir = finalOutlineVerts[i] - finalOrigVerts[i];

            if (flipMesh) {
                // A mirrored mesh needs its outline directions mirrored on x as well.
                outlineDir.x *= -1;
            }

            innerOutlineVertices.Add(origVerts[i] + (outlineDir * CharacterControl.innerOutlineThickness / this.curSize));
            outerOutlineVertices.Add(origVerts[i] + (outlineDir * CharacterControl.outerOutlineThickness / this.curSize));
        }

        if (flipMesh) {
            // Mirroring flips face winding. Reversing the whole index list reverses each triangle:
            // (0,1,2)(3,4,5) becomes (5,4,3)(2,1,0).
            combinedTriangles.Reverse();
        }

        // Add the inner MeshRenderer and Collider Components to the GameObject
        MeshFilter innerMeshFilter = innerOutlineMeshGO.AddComponent<MeshFilter>();
        MeshRenderer innerMeshRenderer = innerOutlineMeshGO.AddComponent<MeshRenderer>();
        innerMeshRenderer.receiveShadows = false;
        innerMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        innerMeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        innerMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        innerOutlineMeshGO.transform.parent = meshGO.transform;
        innerOutlineMeshGO.transform.localPosition = Vector3.zero;
        innerOutlineMeshGO.transform.localRotation = Quaternion.identity;
        innerOutlineMeshGO.transform.localScale = Vector3.one;
        this.innerOutlineMesh = new Mesh();
        this.innerOutlineMesh.bindposes = bodyMesh.bindposes;
        this.innerOutlineMesh.SetVertices(innerOutlineVertices);
        this.innerOutlineMesh.SetTriangles(combinedTriangles, 0);
        this.innerOutlineMesh.boneWeights = bodyMesh.boneWeights;
        this.innerOutlineMesh.RecalculateBounds();
        this.innerOutlineMesh.RecalculateNormals();
        this.innerOutlineMesh.RecalculateTangents();
        innerMeshRenderer.sharedMaterial = (Material)Resources.Load("Materials/InnerOutline_Mat");
        innerMeshFilter.sharedMesh = this.innerOutlineMesh;

        // Outline 2 ---------------------------------------------------------------- 
        // Add the outer MeshRenderer and Collider Components to the GameObject
        MeshFilter outerMeshFilter = outerOutlineMeshGO.AddComponent<MeshFilter>();
        MeshRenderer outerMeshRenderer = outerOutlineMeshGO.AddComponent<MeshRenderer>();
        outerMeshRenderer.receiveShadows = false;
        outerMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        outerMeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        outerMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        outerOutlineMeshGO.transform.parent = meshGO.transform;
        outerOutlineMeshGO.transform.localPosition = Vector3.zero;
        outerOutlineMeshGO.transform.localRotation = Quaternion.identity;
        outerOutlineMeshGO.transform.localScale = Vector3.one;

        int numberOfVertices = outerOutlineVertices.Count;
        curOutlineVertexColors = new List<Color32>(numberOfVertices);
        for (int i = 0; i < numberOfVertices; i++) {
            curOutlineVertexColors.Add(CharacterControl.outlineColor);
        }

        this.outerOutlineMesh = new Mesh();
        this.outerOutlineMesh.bindposes = bodyMesh.bindposes;
        this.outerOutlineMesh.SetVertices(outerOutlineVertices);
        this.outerOutlineMesh.SetTriangles(combinedTriangles, 0);
        this.outerOutlineMesh.SetColors(curOutlineVertexColors);
        this.outerOutlineMesh.boneWeights = bodyMesh.boneWeights;
        this.outerOutlineMesh.RecalculateBounds();
        this.outerOutlineMesh.RecalculateNormals();
        this.outerOutlineMesh.RecalculateTangents();
        
        outerMeshRenderer.sharedMaterial = (Material)Resources.Load("Materials/OuterOutline_Mat");
        outerMeshFilter.sharedMesh = this.outerOutlineMesh;
    }

    /// <summary>
    /// Appends one bone's base limb mesh to the combined data and records it as that bone's last
    /// layer. Indices are shifted by the vertex count before the append: with 120 vertices already
    /// present, triangle (0, 1, 2) becomes (120, 121, 122), and a 40-vertex limb covers 120..159.
    /// </summary>
    private void addLimbToBody(Armor armor, int boneIndex, MeshData combinedMeshData) {
        MeshData curMeshData = armor.meshData[boneIndex];
        Transform curBone = this.bones[boneIndex];
        // The stats are scaled by sizeMult.
        Stats limbStats = new Stats(armor.stats, loadout.sizeMult);

        BoxColliderData[] boneBoxColliderData = curMeshData.boxColliderData.ToArray();

        int vertexCount = combinedMeshData.vertices.Count;
        List<Vector3> curMeshVertices = new List<Vector3>(curMeshData.vertices);
        List<Vector3> curMeshOutlineVertices = new List<Vector3>(curMeshData.outlineVertices);
        List<int> curMeshTriangles = new List<int>(curMeshData.triangles);
        List<int> curMeshTransparentTriangles = new List<int>(curMeshData.transparentTriangles);
        List<Color32> curMeshVertexColors = new List<Color32>(curMeshData.vertexColors);
        List<Vector2> curMeshUVs = new List<Vector2>(curMeshData.uvs);
        List<BoneWeight> curMeshBoneWeights = new List<BoneWeight>(curMeshData.boneWeights);
        List<int> skinVertices = new List<int>(curMeshData.skinVertexIndices);
        for (int i = 0; i < skinVertices.Count; i++) {
            skinVertices[i] += vertexCount;
        }

        combinedMeshData.vertices.AddRange(curMeshVertices);
        combinedMeshData.outlineVertices.AddRange(curMeshOutlineVertices);
        for (int i = 0; i < curMeshTriangles.Count; i++) {
            combinedMeshData.triangles.Add(curMeshTriangles[i] + vertexCount);
        }
        for (int i = 0; i < curMeshTransparentTriangles.Count; i++) {
            combinedMeshData.transparentTriangles.Add(curMeshTransparentTriangles[i] + vertexCount);
        }
        combinedMeshData.vertexColors.AddRange(curMeshVertexColors);
        combinedMeshData.uvs.AddRange(curMeshUVs);
        combinedMeshData.boneWeights.AddRange(curMeshBoneWeights);

        // The inclusive range start..end of this layer in the combined vertex order; skin indices
        // were shifted by the same amount for SetSkinColor.
        var newBodyPartLayer = new BodyPartLayer { stats = limbStats, colliderCount = boneBoxColliderData.Length, vertexColors = curMeshVertexColors, verticesStartIndex = vertexCount, verticesEndIndex = combinedMeshData.vertices.Count - 1, skinVertexIndices = skinVertices };
        this.bodyPartLayers[boneIndex].Add(newBodyPartLayer);

        // Mass and drag come from the first layer added, so an armored bone keeps the armor's mass
        // until the armor breaks.
        if (this.bodyPartLayers[boneIndex].Count <= 1) {//Set default layer mass
            Rigidbody curRigidbody = this.bones[boneIndex].GetComponent<Rigidbody>();
            curRigidbody.mass = limbStats.GetMass();
            curRigidbody.drag = defaultCharacterSize;
            curRigidbody.angularDrag = defaultCharacterSize;
        }

        if (!this.setupMode) {
            //Add box colliders to the bone's GameObject
            BoxCollider newBoxCollider;
            for (int j = 0; j < boneBoxColliderData.Length; j++) {
                newBoxCollider = curBone.gameObject.AddComponent<BoxCollider>();
                newBoxCollider.size = boneBoxColliderData[j].size;
                newBoxCollider.center = boneBoxColliderData[j].center;

                // Colliders of later layers start disabled; DamageBone enables them when the layer
                // above breaks.
                if (this.bodyPartLayers[boneIndex].Count > 1) {//If the BoxCollider is not on the default layer, it should be disabled initially
                    newBoxCollider.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Per-part variant of addLimbToBody, with its own GameObject, renderer and outlines. The mass
    /// is scaled by curSize * 20 (×1 at 0.05), and a non-first layer starts inactive.
    /// </summary>
    private void addLimbToBodyIndividually(Armor armor, int boneIndex) {
        MeshData curMeshData = armor.meshData[boneIndex];
        Transform curBone = this.bones[boneIndex];
        Stats limbStats = new Stats(armor.stats, loadout.sizeMult);

        BoxColliderData[] boneBoxColliderData = curMeshData.boxColliderData.ToArray();

        List<Vector3> curMeshVertices = new List<Vector3>(curMeshData.vertices);
        List<Vector3> curMeshOutlineVertices = new List<Vector3>(curMeshData.outlineVertices);
        List<int> curMeshTriangles = new List<int>(curMeshData.triangles);
        List<Color32> curMeshVertexColors = new List<Color32>(curMeshData.vertexColors);
        List<Vector2> curMeshUVs = new List<Vector2>(curMeshData.uvs);
        List<BoneWeight> curMeshBoneWeights = new List<BoneWeight>(curMeshData.boneWeights);

        Matrix4x4[] bindPoses = new Matrix4x4[this.bones.Length];
        for (int i = 0; i < bindPoses.Length; i++) {
            bindPoses[i] = this.bones[i].worldToLocalMatrix;
        }

        GameObject bodyPartMesh = new GameObject(curBone.name + "_Base");
        bodyPartMesh.transform.parent = transform.Find("Meshes");
        // Set mesh on mesh renderer
        SkinnedMeshRenderer bodyPartSkinMeshRenderer = bodyPartMesh.AddComponent<SkinnedMeshRenderer>();
        bodyPartSkinMeshRenderer.updateWhenOffscreen = true;

        Mesh theBodyPartMesh = new Mesh();
        // Set Mesh Variables ---------------------------------------
        theBodyPartMesh.bindposes = bindPoses;
        theBodyPartMesh.SetVertices(curMeshVertices);
        theBodyPartMesh.SetTriangles(curMeshTriangles.ToArray(), 0);
        theBodyPartMesh.SetColors(curMeshVertexColors);
        theBodyPartMesh.SetUVs(0, curMeshUVs);
        theBodyPartMesh.boneWeights = curMeshBoneWeights.ToArray();
        // Calculate Mesh Variables ---------------------------------
        theBodyPartMesh.RecalculateBounds();
        theBodyPartMesh.RecalculateNormals();
        theBodyPartMesh.RecalculateTangents();
        // ----------------------------------------------------------

        // Set Values on SkinnedMeshRenderer --------------------------------------
        bodyPartSkinMeshRenderer.bones = this.bones;
        bodyPartSkinMeshRenderer.rootBone = this.bones[0];
        bodyPartSkinMeshRenderer.sharedMesh = theBodyPartMesh;
        bodyPartSkinMeshRenderer.sharedMaterial = (Material)Resources.Load("Materials/Voxel_Mat");
        // ------------------------------------------------------------------------

        this.generateOutlinesNew(bodyPartMesh, curMeshData.outlineVertices);

        var newBodyPartLayer = new BodyPartLayer { stats = limbStats, colliderCount = boneBoxColliderData.Length, vertexColors = curMeshVertexColors };
        this.bodyPartLayers[boneIndex].Add(newBodyPartLayer);

        if (this.bodyPartLayers[boneIndex].Count <= 1) {//Set default layer mass
            Rigidbody curRigidbody = (Rigidbody)this.bones[boneIndex].GetComponent(typeof(Rigidbody));
            curRigidbody.mass = limbStats.GetMass() * (curSize * 20);
            curRigidbody.drag = defaultCharacterSize;
            curRigidbody.angularDrag = defaultCharacterSize;
        } else {
            bodyPartMesh.SetActive(false);
        }

        if (!this.setupMode) {
            //Add box colliders to the bone's GameObject
            BoxCollider newBoxCollider;
            for (int j = 0; j < boneBoxColliderData.Length; j++) {
                newBoxCollider = curBone.gameObject.AddComponent<BoxCollider>();
                newBoxCollider.size = boneBoxColliderData[j].size;
                newBoxCollider.center = boneBoxColliderData[j].center;

                if (this.bodyPartLayers[boneIndex].Count > 1) {//If the BoxCollider is not on the default layer, it should be disabled initially
                    newBoxCollider.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Adds an armor layer for a bone. Rendering uses meshDataArmorWithSkin, but the layer is
    /// skipped unless the bone-specific armor mesh in meshData has vertices. In battle it also
    /// builds a standalone mesh that shapes the break particles.
    /// </summary>
    private void addArmorToBody(Armor armor, int boneIndex, MeshData combinedMeshData) {
        MeshData curMeshData = armor.meshDataArmorWithSkin[boneIndex];
        Stats armorStats = new Stats(armor.stats, loadout.sizeMult);
        Transform curBone = this.bones[boneIndex];
        
        BoxColliderData[] boneBoxColliderData = curMeshData.boxColliderData.ToArray();

        int vertexCount = combinedMeshData.vertices.Count;
        List<Vector3> curMeshVertices = new List<Vector3>(curMeshData.vertices);
        List<Vector3> curMeshOutlineVertices = new List<Vector3>(curMeshData.outlineVertices);
        List<int> curMeshTriangles = new List<int>(curMeshData.triangles);
        List<int> curMeshTransparentTriangles = new List<int>(curMeshData.transparentTriangles);
        List<Color32> curMeshVertexColors = new List<Color32>(curMeshData.vertexColors);
        List<Vector2> curMeshUVs = new List<Vector2>(curMeshData.uvs);
        List<BoneWeight> curMeshBoneWeights = new List<BoneWeight>(curMeshData.boneWeights);
        List<int> skinVertices = new List<int>(curMeshData.skinVertexIndices);
        
        // An armor with no geometry for this bone adds no layer, so the bone keeps only its base
        // limb.
        if (armor.meshData[boneIndex].vertices.Count > 0) {//If the bone-specific mesh actually exists
            for (int i = 0; i < skinVertices.Count; i++) {
                skinVertices[i] += vertexCount;
            }

            combinedMeshData.vertices.AddRange(curMeshVertices);
            combinedMeshData.outlineVertices.AddRange(curMeshOutlineVertices);
            for (int i = 0; i < curMeshTriangles.Count; i++) {
                combinedMeshData.triangles.Add(curMeshTriangles[i] + vertexCount);
            }
            for (int i = 0; i < curMeshTransparentTriangles.Count; i++) {
                combinedMeshData.transparentTriangles.Add(curMeshTransparentTriangles[i] + vertexCount);
            }
            combinedMeshData.vertexColors.AddRange(curMeshVertexColors);
            combinedMeshData.uvs.AddRange(curMeshUVs);
            combinedMeshData.boneWeights.AddRange(curMeshBoneWeights);

            // Same range and skin-index bookkeeping as a limb layer.
            var newBodyPartLayer = new BodyPartLayer { stats = armorStats, colliderCount = boneBoxColliderData.Length, vertexColors = curMeshVertexColors, verticesStartIndex = vertexCount, verticesEndIndex = combinedMeshData.vertices.Count - 1, skinVertexIndices = skinVertices };
            this.bodyPartLayers[boneIndex].Add(newBodyPartLayer);

            if (this.bodyPartLayers[boneIndex].Count <= 1) {//Set default layer mass
                Rigidbody curRigidbody = this.bones[boneIndex].GetComponent<Rigidbody>();
                curRigidbody.mass = armorStats.GetMass();
                curRigidbody.drag = defaultCharacterSize;
                curRigidbody.angularDrag = defaultCharacterSize;
            }

            if (!this.setupMode) {
                //Add box colliders to the bone's GameObject
                BoxCollider newBoxCollider;
                for (int j = 0; j < boneBoxColliderData.Length; j++) {
                    newBoxCollider = curBone.gameObject.AddComponent<BoxCollider>();
                    newBoxCollider.size = boneBoxColliderData[j].size;
                    newBoxCollider.center = boneBoxColliderData[j].center;

                    if (this.bodyPartLayers[boneIndex].Count > 1) {//If the BoxCollider is not on the default layer, it should be disabled initially
                        newBoxCollider.enabled = false;
                    }
                }

                // Create mesh dropped when limb breaks
                MeshData curMeshDataBase = armor.meshData[boneIndex];
                List<Vector3> curMeshVerticesBase = curMeshDataBase.vertices;
                List<int> curMeshTrianglesBase = curMeshDataBase.triangles;
                List<int> curMeshTransparentTrianglesBase = curMeshDataBase.transparentTriangles;
                List<Color32> curMeshVertexColorsBase = curMeshDataBase.vertexColors;
                List<Vector2> curMeshUVsBase = curMeshDataBase.uvs;

                // Vertices are made relative to the bone's world position at build time, before
                // the character is scaled.
                Vector3 localBoneOffset = bones[boneIndex].position;
                List<Vector3> localMeshVerticesBase = new List<Vector3>();
                for (int i = 0; i < curMeshVerticesBase.Count; i++) {
                    localMeshVerticesBase.Add(curMeshVerticesBase[i] - localBoneOffset);
                }

                Mesh curBonePartMesh = new Mesh();
                // Set Mesh Variables ---------------------------------------
                curBonePartMesh.subMeshCount = 2;
                curBonePartMesh.SetVertices(localMeshVerticesBase);
                curBonePartMesh.SetTriangles(curMeshTrianglesBase.ToArray(), 0);
                curBonePartMesh.SetTriangles(curMeshTransparentTrianglesBase.ToArray(), 1);
                curBonePartMesh.SetColors(curMeshVertexColorsBase);
                curBonePartMesh.SetUVs(0, curMeshUVsBase);
                // Calculate Mesh Variables ---------------------------------
                curBonePartMesh.RecalculateBounds();
                curBonePartMesh.RecalculateNormals();
                curBonePartMesh.RecalculateTangents();
                // ----------------------------------------------------------

                newBodyPartLayer.mesh = curBonePartMesh;
            }
        }
    }

    /// <summary>
    /// Per-part variant of addArmorToBody; it sets the mass from the armor directly.
    /// </summary>
    private void addArmorToBodyIndividually(Armor armor, int boneIndex) {
        MeshData curMeshData = armor.meshData[boneIndex];
        Stats armorStats = new Stats(armor.stats, loadout.sizeMult);
        Transform curBone = this.bones[boneIndex];

        BoxColliderData[] boneBoxColliderData = curMeshData.boxColliderData.ToArray();
        Rigidbody curRigidbody = this.bones[boneIndex].GetComponent<Rigidbody>();
        curRigidbody.mass = armorStats.GetMass() * (curSize * 20);
        curRigidbody.drag = defaultCharacterSize;
        curRigidbody.angularDrag = defaultCharacterSize;

        List<Vector3> curMeshVertices = new List<Vector3>(curMeshData.vertices);
        List<Vector3> curMeshOutlineVertices = new List<Vector3>(curMeshData.outlineVertices);
        List<int> curMeshTriangles = new List<int>(curMeshData.triangles);
        List<Color32> curMeshVertexColors = new List<Color32>(curMeshData.vertexColors);
        List<Vector2> curMeshUVs = new List<Vector2>(curMeshData.uvs);
        List<BoneWeight> curMeshBoneWeights = new List<BoneWeight>(curMeshData.boneWeights);
        
        Matrix4x4[] bindPoses = new Matrix4x4[this.bones.Length];
        for (int i = 0; i < bindPoses.Length; i++) {
            bindPoses[i] = this.bones[i].worldToLocalMatrix;
        }
        
        GameObject bodyPartMesh = new GameObject(curBone.name);
        bodyPartMesh.transform.parent = transform.Find("Meshes");
        // Set mesh on mesh renderer
        SkinnedMeshRenderer bodyPartSkinMeshRenderer = bodyPartMesh.AddComponent<SkinnedMeshRenderer>();
        bodyPartSkinMeshRenderer.updateWhenOffscreen = true;

        Mesh theBodyPartMesh = new Mesh();
        // Set Mesh Variables ---------------------------------------
        theBodyPartMesh.bindposes = bindPoses;
        theBodyPartMesh.SetVertices(curMeshVertices);
        theBodyPartMesh.SetTriangles(curMeshTriangles.ToArray(), 0);
        theBodyPartMesh.SetColors(curMeshVertexColors);
        theBodyPartMesh.SetUVs(0, curMeshUVs);
        theBodyPartMesh.boneWeights = curMeshBoneWeights.ToArray();
        // Calculate Mesh Variables ---------------------------------
        theBodyPartMesh.RecalculateBounds();
        theBodyPartMesh.RecalculateNormals();
        theBodyPartMesh.RecalculateTangents();
        // ----------------------------------------------------------

        // Set Values on SkinnedMeshRenderer --------------------------------------
        bodyPartSkinMeshRenderer.bones = this.bones;
        bodyPartSkinMeshRenderer.rootBone = this.bones[0];
        bodyPartSkinMeshRenderer.sharedMesh = theBodyPartMesh;
        bodyPartSkinMeshRenderer.sharedMaterial = (Material)Resources.Load("Materials/Voxel_Mat");
        // ------------------------------------------------------------------------

        this.generateOutlinesNew(bodyPartMesh, curMeshData.outlineVertices);

        var newBodyPartLayer = new BodyPartLayer { stats = armorStats, colliderCount = boneBoxColliderData.Length, vertexColors = curMeshVertexColors };
        this.bodyPartLayers[boneIndex].Add(newBodyPartLayer);
        
        if (this.bodyPartLayers[boneIndex].Count > 1) {
            bodyPartMesh.SetActive(false);
        }

        if (!this.setupMode) {
            //Add box colliders to the bone's GameObject
            BoxCollider newBoxCollider;
            for (int j = 0; j < boneBoxColliderData.Length; j++) {
                newBoxCollider = curBone.gameObject.AddComponent<BoxCollider>();
                newBoxCollider.size = boneBoxColliderData[j].size;
                newBoxCollider.center = boneBoxColliderData[j].center;

                if (this.bodyPartLayers[boneIndex].Count > 1) {//If the BoxCollider is not on the default layer, it should be disabled initially
                    newBoxCollider.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Adds a weapon as a new bone at the end of bones. It reparents the weapon transform and, for
    /// ranged weapons, creates the projectile template. It adds non-trigger colliders, sets mass
    /// and trail, merges the weapon mesh (and optionally the projectile) into the combined data
    /// with weights on the weapon bone, and adds a single layer. flipMesh mirrors everything on x
    /// for the left hand.
    /// </summary>
    private void addWeaponToBody(Weapon weapon, string boneName, MeshData combinedMeshData, bool flipMesh = false) {
        MeshData weaponMeshData = weapon.meshData[0];
        Stats weaponStats = new Stats(weapon.stats, loadout.sizeMult);

        System.Array.Resize(ref this.bones, this.bones.Length + 1);
        // bodyParts grows together with bones to keep the same indexing.
        System.Array.Resize(ref this.bodyParts, this.bodyParts.Length + 1);

        //New bone is weapon
        int boneIndex = this.bones.Length - 1;

        Transform curWeaponBone = transform.Find("Secondary Bones").Find(boneName);
        CharacterJoint curWeaponBoneCharJoint = curWeaponBone.GetComponent<CharacterJoint>();
        // Moved under the joint's connected body, so initializeBoneControls reads that bone as its
        // parent.
        curWeaponBone.parent = curWeaponBoneCharJoint.connectedBody.transform;

        this.bones[this.bones.Length - 1] = curWeaponBone;
        this.weaponIndexList.Add(boneIndex);

        Transform boneWeapon = this.bones[boneIndex];
        BoxColliderData[] boneBoxColliderData = weaponMeshData.boxColliderData.ToArray();
        
        if (weapon.stats.isRanged) {
            // A ranged weapon needs a mesh entry whose bone name contains "Projectile"; without
            // one the index is -1 and the lookup throws.
            int projectileMeshDataIndex = System.Array.FindIndex(weapon.meshData, x => x.boneName.Contains("Projectile"));
            MeshData projectileMeshData = weapon.meshData[projectileMeshDataIndex];

            if (weapon.showProjectile) {
                // A visible projectile also adds its collider boxes to the weapon bone.
                boneBoxColliderData = boneBoxColliderData.Concat(projectileMeshData.boxColliderData).ToArray();
            }

            this.generateProjectile(weapon, boneName, projectileMeshData, weaponStats, flipMesh);
        } else if (weapon.stats.isTwoHanded) {
            // A two-handed melee weapon clears both hands' projectiles; a one-handed one clears
            // only its own hand's.
            this.projectileR = null;
            this.projectileL = null;
        } else {
            if (flipMesh == false) {
                this.projectileR = null;
            } else {
                this.projectileL = null;
            }
        }

        if (!this.setupMode) {
            //Add box colliders to the bone's GameObject
            for (int j = 0; j < boneBoxColliderData.Length; j++) {
                // Trigger boxes are skipped.
                if (boneBoxColliderData[j].isTrigger) continue;
                BoxCollider newBoxCollider = boneWeapon.gameObject.AddComponent<BoxCollider>();
                if (flipMesh) {
                    newBoxCollider.size = boneBoxColliderData[j].size;
                    // Left-hand collider mirrored: the x of its centre is negated.
                    newBoxCollider.center = new Vector3(boneBoxColliderData[j].center.x * -1, boneBoxColliderData[j].center.y, boneBoxColliderData[j].center.z);
                } else {
                    newBoxCollider.size = boneBoxColliderData[j].size;
                    newBoxCollider.center = boneBoxColliderData[j].center;
                }
            }
        }

        Rigidbody curWeaponRb = this.bones[boneIndex].GetComponent<Rigidbody>();
        curWeaponRb.mass = weaponStats.GetMass();
        curWeaponRb.drag = defaultCharacterSize;
        curWeaponRb.angularDrag = defaultCharacterSize;

        if (!this.setupMode && weapon.showWeaponTrail) {
            // A trail needs two distinct points; the left hand mirrors them on x.
            if (weapon.trailStartPos != weapon.trailEndPos) {
                WeaponTrail weaponTrail = this.bones[boneIndex].gameObject.AddComponent<WeaponTrail>();
                Vector3 weaponPos = curWeaponBone.transform.position;
                weaponTrail.pointA = weapon.trailStartPos;
                weaponTrail.pointB = weapon.trailEndPos;
                if (flipMesh) {
                    weaponTrail.pointA.Scale(new Vector3(-1, 1, 1));
                    weaponTrail.pointB.Scale(new Vector3(-1, 1, 1));
                }
            }
        }

        List<Vector3> curMeshVertices = new List<Vector3>(weaponMeshData.vertices);
        List<Vector3> curMeshOutlineVertices = new List<Vector3>(weaponMeshData.outlineVertices);
        List<int> curMeshTriangles = new List<int>(weaponMeshData.triangles);
        List<int> curMeshTransparentTriangles = new List<int>(weaponMeshData.transparentTriangles);
        List<Color32> curMeshVertexColors = new List<Color32>(weaponMeshData.vertexColors);
        List<Vector2> curMeshUVs = new List<Vector2>(weaponMeshData.uvs);
        List<BoneWeight> curMeshBoneWeights = new List<BoneWeight>(weaponMeshData.boneWeights);

        if (weapon.stats.isRanged) {
            int projectileMeshDataIndex = System.Array.FindIndex(weapon.meshData, x => x.boneName.Contains("Projectile"));
            MeshData projectileMeshData = weapon.meshData[projectileMeshDataIndex];
            List<Vector3> curProjVertices = new List<Vector3>(projectileMeshData.vertices);
            List<Vector3> curProjOutlineVertices = new List<Vector3>(projectileMeshData.outlineVertices);
            List<int> curProjTriangles = new List<int>(projectileMeshData.triangles);
            List<int> curProjTransparentTriangles = new List<int>(projectileMeshData.transparentTriangles);
            List<Color32> curProjVertColors = new List<Color32>(projectileMeshData.vertexColors);
            List<Vector2> curProjUVs = new List<Vector2>(projectileMeshData.uvs);
            List<BoneWeight> curProjBoneWeights = new List<BoneWeight>(projectileMeshData.boneWeights);
            

            if (weapon.showProjectile) {
                for (int i = 0; i < curProjTriangles.Count; i++) {
                    // Projectile indices are shifted past the weapon's own vertices before the
                    // lists are joined.
                    curProjTriangles[i] += curMeshVertices.Count;
                }
                for (int i = 0; i < curProjTransparentTriangles.Count; i++) {
                    curProjTransparentTriangles[i] += curMeshVertices.Count;
                }
                curMeshVertices.AddRange(curProjVertices);
                curMeshOutlineVertices.AddRange(curProjOutlineVertices);
                curMeshTriangles.AddRange(curProjTriangles);
                curMeshTransparentTriangles.AddRange(curProjTransparentTriangles);
                for (int i = 0; i < curProjBoneWeights.Count; i++) {
                    BoneWeight curBoneWeight = curProjBoneWeights[i];
                    curBoneWeight.boneIndex0 = this.bones.Length - 1;
                    curProjBoneWeights[i] = curBoneWeight;
                }
                curMeshBoneWeights.AddRange(curProjBoneWeights);
                curMeshVertexColors.AddRange(curProjVertColors);
                curMeshUVs.AddRange(curProjUVs);

            }
        } else if (weapon.stats.isTwoHanded) {
            this.projectileR = null;
            this.projectileL = null;
        } else {
            if (flipMesh == false) {
                this.projectileR = null;
            } else {
                this.projectileL = null;
            }
        }

        if (flipMesh) {
            for (int i = 0; i < curMeshVertices.Count; i++) {
                // Mirrors x only; the reversal below restores face orientation, as in
                // generateOutlineMeshRend.
                curMeshVertices[i] = new Vector3(curMeshVertices[i].x * -1, curMeshVertices[i].y, curMeshVertices[i].z);
                curMeshOutlineVertices[i] = new Vector3(curMeshOutlineVertices[i].x * -1, curMeshOutlineVertices[i].y, curMeshOutlineVertices[i].z);
            }
            curMeshTriangles.Reverse();
            curMeshTransparentTriangles.Reverse();
        }

        // Each vertex is tied to the weapon bone in slot 0; the weights are kept as the data gives
        // them.
        for (int i = 0; i < curMeshBoneWeights.Count; i++) {
            BoneWeight curBoneWeight = curMeshBoneWeights[i];
            curBoneWeight.boneIndex0 = this.bones.Length - 1;
            curMeshBoneWeights[i] = curBoneWeight;
        }

        // Same offset-and-append as limb layers; verticesStartIndex records the offset.
        int vertexCount = combinedMeshData.vertices.Count;
        combinedMeshData.vertices.AddRange(curMeshVertices);
        combinedMeshData.outlineVertices.AddRange(curMeshOutlineVertices);
        for (int i = 0; i < curMeshTriangles.Count; i++) {
            combinedMeshData.triangles.Add(curMeshTriangles[i] + vertexCount);
        }
        for (int i = 0; i < curMeshTransparentTriangles.Count; i++) {
            combinedMeshData.transparentTriangles.Add(curMeshTransparentTriangles[i] + vertexCount);
        }
        combinedMeshData.vertexColors.AddRange(curMeshVertexColors);
        combinedMeshData.uvs.AddRange(curMeshUVs);
        combinedMeshData.boneWeights.AddRange(curMeshBoneWeights);

        // bodyPartLayers grows by one, so its last index is the weapon bone.
        System.Array.Resize(ref this.bodyPartLayers, this.bodyPartLayers.Length + 1);
        this.bodyPartLayers[boneIndex] = new List<BodyPartLayer>();
        // No skin indices are set, so SetSkinColor skips weapons.
        var newBodyPartLayer = new BodyPartLayer { stats = weaponStats, colliderCount = boneBoxColliderData.Length, vertexColors = curMeshVertexColors, verticesStartIndex = vertexCount, verticesEndIndex = combinedMeshData.vertices.Count - 1 };
        this.bodyPartLayers[boneIndex].Add(newBodyPartLayer);
        // The reload circle follows the weapon's rigidbody.
        if (weapon.stats.isRanged && !this.setupMode) {
            if (flipMesh == false) {
                this.reloadCircleR = UIControl.instance.SpawnReloadCircle(curWeaponRb);
            } else {
                this.reloadCircleL = UIControl.instance.SpawnReloadCircle(curWeaponRb);
            }
        }
    }

    /// <summary>
    /// Per-part variant of addWeaponToBody that builds its own renderer and outlines.
    /// </summary>
    private void addWeaponToBodyIndividually(Weapon weapon, string boneName, bool flipMesh = false) {
        MeshData weaponMeshData = weapon.meshData[0];
        Stats weaponStats = new Stats(weapon.stats, loadout.sizeMult);

        System.Array.Resize(ref this.bones, this.bones.Length + 1);
        System.Array.Resize(ref this.bodyParts, this.bodyParts.Length + 1);

        //New bone is weapon
        int boneIndex = this.bones.Length - 1;
        Transform curWeaponBone = transform.Find("Secondary Bones").Find(boneName);
        CharacterJoint curWeaponBoneCharJoint = curWeaponBone.GetComponent<CharacterJoint>();
        curWeaponBone.parent = curWeaponBoneCharJoint.connectedBody.transform;

        this.bones[this.bones.Length - 1] = curWeaponBone;

        Transform boneWeapon = this.bones[boneIndex];
        Vector3[] curMeshVertices = weaponMeshData.vertices.ToArray();
        Vector3[] curMeshOutlineVertices = weaponMeshData.outlineVertices.ToArray();
        int[] curMeshTriangles = weaponMeshData.triangles.ToArray();
        BoneWeight[] curMeshBoneWeights = weaponMeshData.boneWeights.ToArray();
        BoxColliderData[] boneBoxColliderData = weaponMeshData.boxColliderData.ToArray();

        if (weapon.stats.isRanged) {
            int projectileMeshDataIndex = System.Array.FindIndex(weapon.meshData, x => x.boneName.Contains("Projectile"));
            MeshData projectileMeshData = weapon.meshData[projectileMeshDataIndex];

            if (weapon.showProjectile) {
                curMeshVertices = curMeshVertices.Concat(projectileMeshData.vertices).ToArray();
                curMeshOutlineVertices = curMeshOutlineVertices.Concat(projectileMeshData.outlineVertices).ToArray();
                curMeshTriangles = curMeshTriangles.Concat(projectileMeshData.triangles).ToArray();
                // The projectile's triangle indices are shifted past the weapon's vertices in the
                // joined array.
                for (int i = weaponMeshData.triangles.Count; i < curMeshTriangles.Length; i++) {
                    curMeshTriangles[i] += weaponMeshData.vertices.Count;
                }
                curMeshBoneWeights = curMeshBoneWeights.Concat(projectileMeshData.boneWeights).ToArray();//Add bone weights after.
                for (int i = weaponMeshData.boneWeights.Count; i < curMeshBoneWeights.Length; i++) {
                    curMeshBoneWeights[i].boneIndex0 -= 1;
                }

                boneBoxColliderData = boneBoxColliderData.Concat(projectileMeshData.boxColliderData).ToArray();
            }

            this.generateProjectile(weapon, boneName, projectileMeshData, weaponStats, flipMesh);
        } else if (weapon.stats.isTwoHanded) {
            this.projectileR = null;
            this.projectileL = null;
        } else {
            if (flipMesh == false) {
                this.projectileR = null;
            } else {
                this.projectileL = null;
            }
        }

        if (!this.setupMode) {
            //Add box colliders to the bone's GameObject
            for (int j = 0; j < boneBoxColliderData.Length; j++) {
                if (boneBoxColliderData[j].isTrigger) continue;
                BoxCollider newBoxCollider = boneWeapon.gameObject.AddComponent<BoxCollider>();
                if (flipMesh) {
                    newBoxCollider.size = boneBoxColliderData[j].size;
                    newBoxCollider.center = new Vector3(boneBoxColliderData[j].center.x * -1, boneBoxColliderData[j].center.y, boneBoxColliderData[j].center.z);
                } else {
                    newBoxCollider.size = boneBoxColliderData[j].size;
                    newBoxCollider.center = boneBoxColliderData[j].center;
                }
            }
        }

        Rigidbody curWeaponRb = this.bones[boneIndex].GetComponent<Rigidbody>();
        // The mass is scaled by curSize * 20, as in the other per-part builders.
        curWeaponRb.mass = weaponStats.GetMass() * (curSize * 20);
        curWeaponRb.drag = defaultCharacterSize;
        curWeaponRb.angularDrag = defaultCharacterSize;

        if (!this.setupMode && weapon.trailStartPos != weapon.trailEndPos) {
            WeaponTrail weaponTrail = this.bones[boneIndex].gameObject.AddComponent<WeaponTrail>();
            Vector3 weaponPos = curWeaponBone.transform.position;
            weaponTrail.pointA = weapon.trailStartPos;
            weaponTrail.pointB = weapon.trailEndPos;
            if (flipMesh) {
                weaponTrail.pointA.Scale(new Vector3(-1, 1, 1));
                weaponTrail.pointB.Scale(new Vector3(-1, 1, 1));
            }
        }

        List<Vector3> curMeshVerticesList = new List<Vector3>(weaponMeshData.vertices);
        List<Vector3> curMeshOutlineVerticesList = new List<Vector3>(weaponMeshData.outlineVertices);
        List<int> curMeshTrianglesList = new List<int>(weaponMeshData.triangles);
        List<Color32> curMeshVertexColorsList = new List<Color32>(weaponMeshData.vertexColors);
        List<Vector2> curMeshUVsList = new List<Vector2>(weaponMeshData.uvs);
        List<BoneWeight> curMeshBoneWeightsList = new List<BoneWeight>(weaponMeshData.boneWeights);

        if (weapon.stats.isRanged) {
            int projectileMeshDataIndex = System.Array.FindIndex(weapon.meshData, x => x.boneName.Contains("Projectile"));
            MeshData projectileMeshData = weapon.meshData[projectileMeshDataIndex];
            List<Vector3> curProjVerticesList = new List<Vector3>(projectileMeshData.vertices);
            List<Vector3> curProjOutlineVerticesList = new List<Vector3>(projectileMeshData.outlineVertices);
            List<int> curProjTrianglesList = new List<int>(projectileMeshData.triangles);
            List<Color32> curProjVertColorsList = new List<Color32>(projectileMeshData.vertexColors);
            List<Vector2> curProjUVsList = new List<Vector2>(projectileMeshData.uvs);
            List<BoneWeight> curProjBoneWeightsList = new List<BoneWeight>(projectileMeshData.boneWeights);
            
            if (weapon.showProjectile) {
                for (int i = 0; i < curProjTrianglesList.Count; i++) {
                    curProjTrianglesList[i] += curMeshVerticesList.Count;
                }
                curMeshVerticesList.AddRange(curProjVerticesList);
                curMeshOutlineVerticesList.AddRange(curProjOutlineVerticesList);
                curMeshTrianglesList.AddRange(curProjTrianglesList);
                for (int i = 0; i < curProjBoneWeightsList.Count; i++) {
                    BoneWeight curBoneWeight = curProjBoneWeightsList[i];
                    curBoneWeight.boneIndex0 = this.bones.Length - 1;
                    curProjBoneWeightsList[i] = curBoneWeight;
                }
                curMeshBoneWeightsList.AddRange(curProjBoneWeightsList);
                curMeshVertexColorsList.AddRange(curProjVertColorsList);
                curMeshUVsList.AddRange(curProjUVsList);
            }
        } else if (weapon.stats.isTwoHanded) {
            this.projectileR = null;
            this.projectileL = null;
        } else {
            if (flipMesh == false) {
                this.projectileR = null;
            } else {
                this.projectileL = null;
            }
        }

        if (flipMesh) {
            for (int i = 0; i < curMeshVertices.Length; i++) {
                curMeshVerticesList[i] = new Vector3(curMeshVerticesList[i].x * -1, curMeshVerticesList[i].y, curMeshVerticesList[i].z);
                curMeshOutlineVerticesList[i] = new Vector3(curMeshOutlineVerticesList[i].x * -1, curMeshOutlineVerticesList[i].y, curMeshOutlineVerticesList[i].z);
            }
            curMeshTrianglesList.Reverse();
        }

        for (int i = 0; i < curMeshBoneWeightsList.Count; i++) {
            BoneWeight curBoneWeight = curMeshBoneWeightsList[i];
            curBoneWeight.boneIndex0 = this.bones.Length - 1;
            curMeshBoneWeightsList[i] = curBoneWeight;
        }

        Matrix4x4[] bindPoses = new Matrix4x4[this.bones.Length];
        for (int i = 0; i < bindPoses.Length; i++) {
            bindPoses[i] = this.bones[i].worldToLocalMatrix;
        }

        // A separate object named after the weapon bone, under "Meshes".
        GameObject weaponMesh = new GameObject(curWeaponBone.name);
        weaponMesh.transform.parent = transform.Find("Meshes");
        // Set mesh on mesh renderer
        SkinnedMeshRenderer bodyPartSkinMeshRenderer = weaponMesh.AddComponent<SkinnedMeshRenderer>();
        bodyPartSkinMeshRenderer.updateWhenOffscreen = true;

        Mesh theWeaponMesh = new Mesh();
        // Set Mesh Variables ---------------------------------------
        theWeaponMesh.bindposes = bindPoses;
        theWeaponMesh.SetVertices(curMeshVerticesList);
        theWeaponMesh.SetTriangles(curMeshTrianglesList.ToArray(), 0);
        theWeaponMesh.SetColors(curMeshVertexColorsList);
        theWeaponMesh.SetUVs(0, curMeshUVsList);
        theWeaponMesh.boneWeights = curMeshBoneWeightsList.ToArray();
        // Calculate Mesh Variables ---------------------------------
        theWeaponMesh.RecalculateBounds();
        theWeaponMesh.RecalculateNormals();
        theWeaponMesh.RecalculateTangents();
        // ----------------------------------------------------------

        // Set Values on SkinnedMeshRenderer --------------------------------------
        bodyPartSkinMeshRenderer.bones = this.bones;
        bodyPartSkinMeshRenderer.rootBone = this.bones[0];
        bodyPartSkinMeshRenderer.sharedMesh = theWeaponMesh;
        bodyPartSkinMeshRenderer.sharedMaterial = (Material)Resources.Load("Materials/Voxel_Mat");
        // ------------------------------------------------------------------------

        this.generateOutlinesNew(weaponMesh, curMeshOutlineVerticesList);

        // bodyPartLayers grows by one to match the appended bone.
        System.Array.Resize(ref this.bodyPartLayers, this.bodyPartLayers.Length + 1);
        this.bodyPartLayers[boneIndex] = new List<BodyPartLayer>();
        var newBodyPartLayer = new BodyPartLayer { stats = weaponStats, colliderCount = boneBoxColliderData.Length, vertexColors = curMeshVertexColorsList };
        this.bodyPartLayers[boneIndex].Add(newBodyPartLayer);
        if (weapon.stats.isRanged && !this.setupMode) {
            if (flipMesh == false) {
                this.reloadCircleR = UIControl.instance.SpawnReloadCircle(curWeaponRb);
            } else {
                this.reloadCircleL = UIControl.instance.SpawnReloadCircle(curWeaponRb);
            }
        }
    }

    /// <summary>
    /// Builds the hidden template projectile under the weapon bone; fireWeapon clones it. It sets
    /// that hand's cooldown and recentres the mesh on the weapon's projectileCenter, mirrored for
    /// the left hand. It then adds disabled mesh colliders plus one enabled hit collider, outlines,
    /// a trail socket at the rear, and a ProjectileControl carrying the weapon's data.
    /// </summary>
    private void generateProjectile(Weapon weapon, string boneName, MeshData projectileMeshData, Stats stats, bool flipMesh = false) {
        GameObject curProjectile = new GameObject("Projectile");
        // Any bone name other than Weapon_R is treated as the left hand.
        if (boneName == "Weapon_R") {
            this.projectileR = curProjectile;
            projectileRCooldown = stats.reloadTime;
        } else {
            this.projectileL = curProjectile;
            projectileLCooldown = stats.reloadTime;
        }

        // Parented to the weapon bone and made inactive, so it is neither visible nor simulated.
        curProjectile.transform.parent = this.bones[System.Array.FindIndex(this.bones, x => x.name == boneName)];
        curProjectile.SetActive(false);

        // Set mesh on mesh renderer
        MeshFilter curProjectileFilter = curProjectile.AddComponent<MeshFilter>();
        MeshRenderer curProjectileRenderer = curProjectile.AddComponent<MeshRenderer>();
        Mesh projectileMesh = new Mesh();
        List<Vector3> projectileVertices = new List<Vector3>();
        projectileVertices.AddRange(projectileMeshData.vertices);
        List<int> projectileTriangles = new List<int>();
        projectileTriangles.AddRange(projectileMeshData.triangles);
        List<int> projectileTransparentTriangles = new List<int>();
        projectileTransparentTriangles.AddRange(projectileMeshData.transparentTriangles);

        // Create a projectile that is rotated and properly positioned depending on the weapon hand
        Vector3 offset = curProjectile.transform.localPosition;
        // offset is the template's local position right after parenting; projectileCenter is the
        // projectile's centre in that bone's space.
        Vector3 origCenter = weapon.projectileCenter;
        if (flipMesh) {
            origCenter.Scale(new Vector3(-1, 1, 1));
        }
        Vector3 projectileCenter = origCenter + offset;
        
        if (flipMesh) {
            for (int i = 0; i < projectileVertices.Count; i++) {
                projectileVertices[i] = new Vector3(projectileVertices[i].x * -1, projectileVertices[i].y, projectileVertices[i].z);
                // Shifting vertices by offset - projectileCenter, which equals -origCenter, and
                // then moving the transform to offset + origCenter leaves the mesh where it was
                // but pivoting at its centre. With origCenter (0, 10, 0) and zero offset, the
                // vertices move down 10 and the transform moves up 10.
                projectileVertices[i] += offset - projectileCenter;
            }
            projectileTriangles.Reverse();
            projectileTransparentTriangles.Reverse();
        } else {
            for (int i = 0; i < projectileVertices.Count; i++) {
                projectileVertices[i] += offset - projectileCenter;
            }
        }
        
        curProjectile.transform.localPosition = offset + (origCenter);

        projectileMesh.subMeshCount = 2;
        projectileMesh.SetVertices(projectileVertices);
        projectileMesh.SetTriangles(projectileTriangles, 0);
        projectileMesh.SetTriangles(projectileTransparentTriangles, 1);
        projectileMesh.SetUVs(0, projectileMeshData.uvs);
        projectileMesh.SetColors(projectileMeshData.vertexColors);
        projectileMesh.RecalculateBounds();
        projectileMesh.RecalculateNormals();
        projectileMesh.RecalculateTangents();
        
        curProjectileFilter.sharedMesh = projectileMesh;
        curProjectileRenderer.sharedMaterials = new Material[2]{
            (Material)Resources.Load("Materials/Voxel_Mat"), 
            (Material)Resources.Load("Materials/VoxelTransparent_Mat")
        };

        // Adding Rigidbody data to Projectile
        Rigidbody curProjectileRb = curProjectile.AddComponent<Rigidbody>();
        // Fixed mass, independent of the character's size.
        curProjectileRb.mass = 10f;
        curProjectileRb.drag = defaultCharacterSize;
        curProjectileRb.angularDrag = defaultCharacterSize;

        // Adding BoxCollider data to Projectile
        BoxCollider curBoxCollider;
        BoxColliderData boundsData;
        for (int i = 0; i < projectileMeshData.boxColliderData.Count; i++) {
            boundsData = projectileMeshData.boxColliderData[i];
            curBoxCollider = curProjectile.AddComponent<BoxCollider>();
            // The mesh-derived boxes start disabled; the collider added below is the active one.
            curBoxCollider.enabled = false;
            curBoxCollider.size = boundsData.size;
            if(flipMesh) {
                Vector3 newCenter = boundsData.center;
                newCenter.x *= -1;
                curBoxCollider.center = newCenter;
                curBoxCollider.center -= projectileCenter;
            } else {
                curBoxCollider.center = boundsData.center - projectileCenter;
            }
        }

        // Hit collider taken from the weapon's projectileCollider, shifted by the same recentring
        // as the vertices.
        curBoxCollider = curProjectile.AddComponent<BoxCollider>();
        curBoxCollider.size = weapon.projectileCollider.size;
        if (flipMesh) {
            Vector3 newCenter = weapon.projectileCollider.center;
            newCenter.x *= -1;
            curBoxCollider.center = newCenter;
            curBoxCollider.center += (offset - projectileCenter);
        } else {
            curBoxCollider.center = (weapon.projectileCollider.center) + (offset - projectileCenter);
        }

        generateOutlineMeshRend(curProjectile, projectileMeshData, flipMesh);

        Vector3 firingDirection = weapon.firingDirection;
        if (flipMesh) {
            firingDirection.x *= -1;
        }
        // Picks the bounds axis the shot points along: x if |x| is about 1, otherwise y if |y| is
        // about 1, otherwise z. A firing direction of (0, -1, 0) gives 1.
        int trailDirIndex = (Mathf.Approximately(Mathf.Abs(firingDirection.x), 1f)) ? 0 : (Mathf.Approximately(Mathf.Abs(firingDirection.y), 1f)) ? 1 : 2;

        GameObject trailSocketObject = new GameObject();
        Transform trailSocket = trailSocketObject.transform;
        trailSocketObject.name = "Trail";
        trailSocketObject.layer = LayerMask.NameToLayer("Particle");
        trailSocket.parent = curProjectile.transform;
        // The socket sits at the rear face: the centre minus the firing direction times the extent
        // on that axis. With centre (0, 0, 0), y extent 3 and direction (0, 1, 0), it sits at (0,
        // -3, 0).
        trailSocket.localPosition = projectileMesh.bounds.center - firingDirection * projectileMesh.bounds.extents[trailDirIndex];
        trailSocket.localRotation = Quaternion.identity;
        trailSocket.localScale = Vector3.one;

        // The width is the larger of the two other bounds sizes times 0.05; sizes 4 and 6 give
        // 0.3.
        float projectileMeshBoundMax = Mathf.Max(projectileMesh.bounds.size[(trailDirIndex + 1) % 3], projectileMesh.bounds.size[(trailDirIndex + 2) % 3]) * defaultCharacterSize;
        if (weapon.projectileType == ItemCreator.ProjectileType.Slash || weapon.projectileType == ItemCreator.ProjectileType.Blunt) {
            // Slash and blunt projectiles get a white trail that fades out over 0.5 seconds and
            // tapers linearly from full width to 0.
            TrailRenderer trailRenderer = trailSocketObject.AddComponent<TrailRenderer>();
            trailRenderer.sharedMaterial = (Material)Resources.Load("Materials/Trail_Mat");
            trailRenderer.time = 0.5f;
            trailRenderer.startColor = new Color32(255, 255, 255, 255);
            trailRenderer.endColor = new Color32(255, 255, 255, 000);
            trailRenderer.widthCurve = AnimationCurve.Linear(0f, projectileMeshBoundMax, 1f, 0f);
        } else if (weapon.projectileType == ItemCreator.ProjectileType.Magic) {
            // Magic projectiles carry a particle trail instead, parented so that it moves with the
            // template and its clones.
            GameObject trailObject = ParticleControl.instance.SpawnParticle("Combat/Trail/MagicTrail", curProjectile.transform.position, curProjectile.transform.rotation, Vector3.one * projectileMeshBoundMax);
            trailObject.name = "ParticleEffect";
            trailObject.transform.parent = curProjectile.transform;
        }
        // fireWeapon copies this data from the template into each clone.
        curProjectile.AddComponent<ProjectileControl>().SetData(this, stats, weapon.projectileType, weapon.firingStyle, firingDirection, projectileMeshBoundMax);
    }

    /// <summary>
    /// Disables each bone whose parent chain reaches boneNum, and handles weapons by their joints.
    /// A weapon loses each joint whose connected body lies in the cut subtree, and it is disabled
    /// and detached only when none remain; a two-handed weapon still joined to the other forearm
    /// stays. Each bone handled here loses its SpringJoint.
    /// </summary>
    private void disableAllChildLimbs(int boneNum) {
        int parentBoneNum;
        SpringJoint springJointController;
        for (int i = 1; i < this.bones.Length; i++) {
            // Bones with no layers left are already gone and are skipped.
            if (i != boneNum && bodyPartLayers[i].Count > 0) {
                parentBoneNum = this.boneControls[i].GetParentBoneNum();

                // Climbs parents until it reaches boneNum or an index of 0 or less; a chain that
                // ends at the root counts only when boneNum is 0.
                while (parentBoneNum > 0 && parentBoneNum != boneNum) {
                    parentBoneNum = this.boneControls[parentBoneNum].GetParentBoneNum();
                }

                if (parentBoneNum == boneNum || this.boneControls[i].boneType == BoneControl.BoneType.Weapon) {
                    if (this.boneControls[i].boneType == BoneControl.BoneType.Weapon) {
                        Joint[] weaponJoints = this.bones[i].GetComponents<Joint>();
                        int weaponJointsCount = weaponJoints.Length;
                        for (int j = 0; j < weaponJoints.Length; j++) {
                            //Get connected joint's bone index
                            parentBoneNum = System.Array.FindIndex(this.bones, x => x.transform == weaponJoints[j].connectedBody.transform);
                            //Iterate through the bone control component until it matches the searched for bone
                            while (parentBoneNum > 0 && parentBoneNum != boneNum) {
                                parentBoneNum = this.boneControls[parentBoneNum].GetParentBoneNum();
                            }
                            if (parentBoneNum == boneNum) {//If the connected body is the bone being cut off, then remove the character joint from the script
                                this.boneControls[i].RemoveJoint(weaponJoints[j]);
                                weaponJointsCount--;
                                // Once every joint of the weapon has been removed, the weapon goes
                                // limp and moves under the root's parent.
                                if (weaponJointsCount == 0) {//If we've cut off all joints connected to the weapon, then disable the weapon itself
                                    this.disableChildLimb(i);
                                    this.bones[i].parent = this.rootBone.parent;
                                }
                            }
                        }
                    } else {
                        this.disableChildLimb(i);
                    }
                    springJointController = this.bones[i].GetComponent<SpringJoint>();
                    if (springJointController != null) Destroy(springJointController);
                }
            }
        }
    }

    private void disableChildLimb(int boneIndex) {
        if (this.bodyPartLayers[boneIndex].Count > 0) {
            // A layer without stats gets a manual ratio of 0, so its outline is set to damageColor
            // without touching health.
            Stats curStats = this.bodyPartLayers[boneIndex][0].stats;
            if (curStats != null) {
                curStats.SetCurHealth(0);
                this.setOutlineColor(boneIndex);
            } else {
                this.setOutlineColor(boneIndex, 0f);
            }
        }

        // Expects a BoneControl at this index.
        this.boneControls[boneIndex].SetIsActive(false);
    }

    private bool isSameColor(Color c1, Color c2) {
        // Float channels are compared with Mathf.Approximately.
        if (Mathf.Approximately(c1.r, c2.r) && Mathf.Approximately(c1.g, c2.g) && Mathf.Approximately(c1.b, c2.b) && Mathf.Approximately(c1.a, c2.a)) {
            return true;
        }
        return false;
    }

    private bool isSameColor32(Color32 c1, Color32 c2) {
        // Byte channels are compared exactly.
        if (c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a) {
            return true;
        }
        return false;
    }
}

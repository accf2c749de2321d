/*
 * Moves a perspective camera so every live fighter stays in view. Each physics step it recomputes
 * a target position from the fighters' bounding box and the stage's camera bounds, eases toward
 * it, and adds a decaying horizontal shake on top. The damped position is kept apart from the
 * shake, so shaking never feeds back into the easing, and an optional child audio listener follows
 * the unshaken position. Initialize must run first, and UpdateCharacterList must fill the fighter
 * list before framing has anything to track.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraControl : MonoBehaviour
{
    /// <summary>
    /// The first instance registers itself; any later one destroys its own GameObject in Awake.
    /// </summary>
    public static CameraControl instance;
    public float radiusAtStage;
    private Vector3 targetCamPos = Vector3.zero;
    private Vector3 velocity = Vector3.zero;
    private const float limit = 1000f;
    private const float dampTime = 0.1f;
    private const float minZoom = 10f;
    private bool initialized;
    private float shakeDuration = 0.3f;
    private Vector2 shakeTarget = Vector2.zero;
    private Vector2 shakeOffset = Vector2.zero;
    /// <summary>
    /// Starts empty in Initialize and is only filled by UpdateCharacterList.
    /// </summary>
    private List<CharacterControl> characters;
    private Camera cam;
    private float halfAngleTan;
    /// <summary>
    /// Counts down from shakeDuration to zero; a value of zero means no shake is active.
    /// </summary>
    private float shakeTimer;
    private float shakeMagnitude;
    private float shakeFrequency;
    private Transform camTransform;
    /// <summary>
    /// This is the eased camera position without shake; the transform gets this value plus
    /// shakeOffset.
    /// </summary>
    private Vector3 curPos;
    private CameraBounds camBounds;
    private Vector2 camBoundsMin;
    private Vector2 camBoundsMax;
    private Transform audioListenerTransform;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.LogWarning("A second " + GetType() + " was instantiated. It has been destroyed.");
            Destroy(gameObject);
        }
    }

    private void Start()
    {

    }

    private void FixedUpdate()
    {
        // Framing stops while the battle is paused, so the camera holds still.
        if (initialized && BattleControl.instance != null && !BattleControl.instance.paused)
        {
            if (shakeTimer > 0f)
            {
                // The sine wave's amplitude shrinks linearly as the timer runs out. For example,
                // with magnitude 2, frequency 2 and a timer at a quarter of the duration,
                // sin(0.5π) = 1, giving an offset of 2 × 0.25 = 0.5.
                shakeOffset = Vector2.right * Mathf.Sin(shakeFrequency * Mathf.PI * (shakeTimer / shakeDuration)) * shakeMagnitude * (shakeTimer / shakeDuration);
                // Unscaled time keeps the shake length the same under slow motion.
                shakeTimer -= Time.fixedUnscaledDeltaTime;
                if (shakeTimer < 0f)
                {
                    shakeTimer = 0f;
                    shakeOffset = Vector3.zero;
                }
            }

            // The bounds are recomputed every step from the current camera position and are needed
            // before calculateTargetCamPos runs.
            camBoundsMin = camBounds.CalculateCamBounds(camTransform.position, false);
            camBoundsMax = camBounds.CalculateCamBounds(camTransform.position, true);
            calculateTargetCamPos();
            curPos = Vector3.SmoothDamp(curPos, targetCamPos, ref velocity, dampTime);
            camTransform.position = curPos + (Vector3)shakeOffset;

            if (audioListenerTransform != null)
            {
                Vector3 audioListenerPos = curPos;
                // The listener sits on the z = 0 plane under the camera.
                audioListenerPos.z = 0f;
                audioListenerTransform.position = audioListenerPos;
            }
        }
    }

    private void OnDrawGizmos()
    {
        if (characters != null)
        {
            for (int i = 0; i < characters.Count; i++)
            {
                CharacterControl curChar = characters[i];
                Vector3 rootRbPos = curChar.GetRootRbPos();

                Gizmos.color = Color.red;
                // The cube's edge is 5 × sizeMult, which is twice the 2.5 × sizeMult radius used
                // for framing.
                Gizmos.DrawWireCube(rootRbPos, Vector3.one * 5 * curChar.loadout.sizeMult);
            }
        }
    }

    private IEnumerator prepareForInitialization()
    {
        while (!BattleControl.IsInitialized())
        {
            yield return null;
        }

        Initialize();
    }

    public static bool IsInitialized()
    {
        return instance != null && instance.initialized;
    }

    public void Initialize()
    {
        if (!initialized)
        {
            audioListenerTransform = transform.Find("AudioListener");
            characters = new List<CharacterControl>();
            camTransform = transform;
            cam = GetComponent<Camera>();
            cam.depthTextureMode = DepthTextureMode.DepthNormals;
            // This is the tangent of half the vertical field of view; the framing code turns
            // half-extents into camera distance with it.
            halfAngleTan = Mathf.Tan(cam.fieldOfView / 2f * Mathf.Deg2Rad);
            // This requires StageControl.instance and its CameraBounds child to exist already.
            camBounds = StageControl.instance.transform.Find("CameraBounds").GetComponent<CameraBounds>();
            shakeOffset = Vector2.zero;
            initialized = true;
        }
        else
        {
            Debug.LogWarning(GetType() + " has already been initialized.");
        }
    }

    public void UpdateCharacterList()
    {
        characters = BattleControl.instance.GetCharacterList();
    }

    public void ShakeCamera(float magnitude, float frequency, float duration)
    {
        shakeDuration = duration;
        shakeMagnitude = magnitude;
        shakeFrequency = frequency;
        shakeTimer = shakeDuration;
    }

    public Camera GetCamera()
    {
        return cam;
    }

    public Vector3 GetCameraWorldPos()
    {
        return camTransform.position;
    }

    /// <summary>
    /// left_x starts at the right bound and shrinks to the leftmost fighter edge, while right_x
    /// starts at the left bound and grows to the rightmost edge. The result is the span of all
    /// fighters, widened to at least the bounds box.
    /// </summary>
    private void calculateTargetCamPos()
    {
        float radius;
        float left_x = camBoundsMax.x;
        float right_x = camBoundsMin.x;
        float bottom_y = camBoundsMax.y;
        float top_y = camBoundsMin.y;
        Vector3 rootRbPos;
        float screen_x, screen_y, center_x, center_y, relative_y;
        float radius_x, radius_y;
        int onStageCount = 0;
        for (int i = 0; i < characters.Count; i++)
        {
            CharacterControl curChar = characters[i];
            radius = 2.5f * curChar.loadout.sizeMult;
            if (curChar.GetIsAlive() || curChar.GetOffsettingCamPos())
            {
                if (curChar.GetIsAlive())
                {
                    rootRbPos = curChar.GetRootRbPos();
                    onStageCount++;
                }
                else
                {
                    // A fighter that is dead but still offsetting counts from a point slid from
                    // its body toward the current target by GetCamPosOffset. Once that point comes
                    // within 0.01 of the target, the flag is cleared and the fighter stops
                    // counting.
                    rootRbPos = Vector3.MoveTowards(curChar.GetRootRbPos(), targetCamPos, curChar.GetCamPosOffset());
                    if (Vector3.Distance(rootRbPos, targetCamPos) < 0.01f)
                    {
                        curChar.SetOffsettingCamPos(false);
                    }
                }

                if (rootRbPos.x - radius < left_x)
                {
                    left_x = rootRbPos.x - radius;
                }
                if (rootRbPos.x + radius > right_x)
                {
                    right_x = rootRbPos.x + radius;
                }
                if (rootRbPos.y - radius < bottom_y)
                {
                    bottom_y = rootRbPos.y - radius;
                }
                if (rootRbPos.y + radius > top_y)
                {
                    top_y = rootRbPos.y + radius;
                }
            }
        }

        // With no live fighters, targetCamPos keeps its previous value and the camera settles
        // there.
        if (onStageCount > 0)
        {
            center_x = (left_x + right_x) / 2;
            center_y = (bottom_y + top_y) / 2;
            // These give the distance needed to fit the half-extents. Dividing by the aspect ratio
            // accounts for the wider horizontal view: at a 60° field of view, a half-height of 10
            // needs 10 / 0.577 ≈ 17.3 units.
            screen_x = (center_x - left_x) / halfAngleTan / cam.aspect;
            screen_y = (center_y - bottom_y) / halfAngleTan;
            float zoom_target = Mathf.Max(screen_x, screen_y);
            zoom_target = Mathf.Clamp(zoom_target, CameraControl.minZoom, CameraControl.limit);

            center_x = Mathf.Max(center_x, camBoundsMin.x);
            center_x = Mathf.Min(center_x, camBoundsMax.x);
            center_y = Mathf.Max(center_y, camBoundsMin.y);
            center_y = Mathf.Min(center_y, camBoundsMax.y);

            // The camera is placed zoom_target units in front of the z = 0 plane.
            targetCamPos = new Vector3(center_x, center_y, -zoom_target);
            // This is the visible half-width at z = 0, or the half-height on screens taller than
            // they are wide.
            radiusAtStage = zoom_target * halfAngleTan * Mathf.Max(cam.aspect, 1f);
        }
    }
}

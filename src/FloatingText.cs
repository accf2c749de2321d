/*
 * Keeps a TextMeshPro label over the world point where it spawned, then fades it out and destroys
 * it. Start caches that point, with z set to zero, along with the camera. Each FixedUpdate
 * projects the point to screen coordinates and moves the label there. Unless the battle is paused,
 * it then counts down the wait and lowers alpha using unscaled time.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FloatingText : MonoBehaviour {
    private float waitTimeBeforeFade = .5f;
    private float fadeRate = 2f;

    private bool fadeText;
    private Vector3 worldPos;
    private Vector3 tempPos;
    private Vector3 screenPos;
    private Camera worldCam;
    private Transform damageTextCanvas;
    private TextMeshProUGUI tmp;

    void Start() {
        tmp = GetComponent<TextMeshProUGUI>();
        fadeText = true;
        // The world point is captured once, because the transform is overwritten with screen
        // coordinates every step and cannot be read back as a world position.
        worldPos = transform.position;
        worldPos.z = 0;

        worldCam = CameraControl.instance.GetCamera();
        damageTextCanvas = UIControl.instance.GetDamageTextCanvas();
    }

    void FixedUpdate() {
        screenPos = worldCam.WorldToScreenPoint(worldPos);
        screenPos.z = 0;
        transform.position = screenPos;

        if(!BattleControl.instance.paused) {
            if(fadeText) {
                if(waitTimeBeforeFade > 0) {
                    // Unscaled time makes the wait and the fade ignore Time.timeScale; only the
                    // paused flag above stops them.
                    waitTimeBeforeFade -= Time.unscaledDeltaTime;
                    return;
                }

                Color c;
                bool done = false;
                
                c = tmp.color;
                // At a fadeRate of 2 per second, an opaque label reaches zero alpha about 0.5 s
                // after the wait ends.
                c.a -= Time.unscaledDeltaTime * fadeRate;
                if(c.a <= 0) {
                    done = true;
                }
                tmp.color = c;

                if(done) {
                    Destroy(gameObject);
                }
            }
        }
    }
}

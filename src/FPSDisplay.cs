/*
 * Shows a frame rate averaged over windows of just over 0.25 seconds of unscaled time, so time
 * scale changes don't skew it, and colors it by the first threshold met.
 */
using UnityEngine;
using TMPro;

public class FPSDisplay : MonoBehaviour
{
    private int frameCount = 0;
    private float elapsedTime = 0.0f;
    private float fps = 0.0f;
    private float updateInterval = 0.25f;
    private Color[] colors = {
        Color.white,
        Color.yellow,
        new Color(1, 0.5f, 0f),
        Color.red
    };
    private float[] minFPS = { 55.0f, 45.0f, 30.0f, 0 };
    private TextMeshProUGUI fpsText;


    // Use this for initialization
    void Start () {
        fpsText = GetComponent<TextMeshProUGUI>();
    }
    
    // Update is called once per frame
    void Update () {
        frameCount++;
        elapsedTime += Time.unscaledDeltaTime;
        if (elapsedTime > updateInterval){
            fps = frameCount / elapsedTime;
            frameCount = 0;
            elapsedTime = 0;
            fpsText.text = fps.ToString("n2") + " FPS";
            // Thresholds are checked from highest down: 50 fps fails 55 but passes 45 and gives
            // yellow, while the final 0 catches anything lower.
            for (int i = 0; i < colors.Length; i++) {
                if (fps >= minFPS[i]) {
                    fpsText.color = colors[i];
                    break;
                }
            }
        }
    }
}

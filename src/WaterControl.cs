using UnityEngine;

/// <summary>
/// Sits on a stage's Water object. The water shader refracts what lies behind it by reading the
/// camera's depth, so Initialize makes the main camera render its depth texture.
/// </summary>
public class WaterControl : MonoBehaviour
{
    private bool initialized;

    public void Initialize()
    {
        if (!initialized)
        {
            GameObject mainCamera = GameObject.Find("Main Camera");
            if (mainCamera != null)
            {
                mainCamera.GetComponent<Camera>().depthTextureMode = DepthTextureMode.DepthNormals;
            }
            initialized = true;
        }
        else
        {
            Debug.LogWarning(GetType() + " has already been initialized.");
        }
    }
}

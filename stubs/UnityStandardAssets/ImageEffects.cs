// Stand-in for UnityStandardAssets.ImageEffects (Unity's Standard Assets image effects): plain value holders.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class CameraMotionBlur : MonoBehaviour
    {
        public Vector3 previewScale = Vector3.one;
    }

    public class BlurOptimized : MonoBehaviour
    {
    }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity;
        public float chromaticAberration;
    }
}

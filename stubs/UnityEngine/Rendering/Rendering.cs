// Stand-in for UnityEngine.Rendering (the Unity engine): rendering enums.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }

    public enum LightProbeUsage { Off, BlendProbes }

    public enum ReflectionProbeUsage { Off, BlendProbes }
}

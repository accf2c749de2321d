// Stand-in for UnityEngine.PlayerLoop (the Unity engine): nothing of it is called; a type keeps the namespace for `using`.
namespace UnityEngine.PlayerLoop
{
    internal static class PlayerLoopNamespace
    {
    }
}

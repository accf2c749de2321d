// Stand-in for UnityEngine.Networking (the Unity engine): nothing of it is called; a type keeps the namespace for `using`.
namespace UnityEngine.Networking
{
    internal static class NetworkingNamespace
    {
    }
}

// Stand-in for the UnityEngine.Audio namespace (Unity engine); the game names it but uses nothing in it.
namespace UnityEngine.Audio
{
    internal static class AudioNamespace
    {
    }
}

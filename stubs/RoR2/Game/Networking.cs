// Stand-in of the game's networking namespace (not the game's code): the callers name it but call
// nothing in it, so it holds only an empty marker.
namespace RoR2.Networking
{
    internal static class NamespaceMarker { }
}

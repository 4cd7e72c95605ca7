// Stand-in of the game's HG helper library (not its code): the callers name the namespace but call
// nothing in it, so it holds only an empty marker.
namespace HG
{
    internal static class NamespaceMarker { }
}

// Stand-in of the game's utilities and physics layers (not the game's code), written from the callers.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class Util
    {
        /// <summary>The stand-in's host is the server, which holds authority over every object.</summary>
        public static bool HasEffectiveAuthority(GameObject gameObject) => gameObject && NetworkServer.active;
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        /// <summary>The layer of the level's geometry.</summary>
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
    }
}

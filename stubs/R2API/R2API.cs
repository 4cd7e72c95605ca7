// Stand-in of R2API (not its code), written from the callers: language tokens, prefab clones that
// stay dormant, and the network compatibility attribute.
using System;
using UnityEngine;

namespace R2API
{
    public static class LanguageAPI
    {
        /// <summary>Puts the token's text into the game's language.</summary>
        public static void Add(string key, string value) { RoR2.Language.strings[key] = value; }
    }

    public static class PrefabAPI
    {
        static GameObject holder;

        /// <summary>
        /// A copy of the object named nameToSet, kept under an inactive holder so that it never
        /// runs and can serve as a prefab.
        /// </summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            if (!holder) { holder = new GameObject("PrefabAPI clones"); holder.SetActive(false); }
            GameObject clone = UnityEngine.Object.Instantiate(g, holder.transform, false);
            clone.name = nameToSet;
            return clone;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { }
    }
}

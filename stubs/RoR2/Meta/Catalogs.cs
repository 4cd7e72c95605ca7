// Stand-in of the game's catalogs and their defs (not the game's code), written from the callers:
// each catalog holds the loaded content in order, gives indices and finds entries by name.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum EffectIndex { Invalid = -1 }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab, displayPrefab;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName, nameToken;
        public Sprite achievementIcon;
    }

    /// <summary>The game's texts by token; a missing token reads as itself.</summary>
    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string text) ? text : token;
    }

    /// <summary>Body prefabs by index; each prefab's body is given its index.</summary>
    public static class BodyCatalog
    {
        static GameObject[] bodyPrefabs = new GameObject[0];

        internal static void Init(IEnumerable<GameObject> prefabs)
        {
            bodyPrefabs = prefabs.ToArray();
            for (int i = 0; i < bodyPrefabs.Length; i++) bodyPrefabs[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
        }

        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)Array.FindIndex(bodyPrefabs, prefab => prefab.name == bodyName);
        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) => bodyIndex >= 0 && (int)bodyIndex < bodyPrefabs.Length ? bodyPrefabs[(int)bodyIndex] : null;
    }

    public static class SurvivorCatalog
    {
        static SurvivorDef[] survivorDefs = new SurvivorDef[0];
        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivorDefs;
        internal static void Init(IEnumerable<SurvivorDef> defs) { survivorDefs = defs.ToArray(); }
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => survivorDefs.FirstOrDefault(def => def.bodyPrefab == body);
    }

    public static class SkillCatalog
    {
        public static SkillDef[] allSkillDefs { get; private set; } = new SkillDef[0];
        public static SkillFamily[] allSkillFamilies { get; private set; } = new SkillFamily[0];
        internal static void Init(IEnumerable<SkillDef> skillDefs, IEnumerable<SkillFamily> skillFamilies) { allSkillDefs = skillDefs.ToArray(); allSkillFamilies = skillFamilies.ToArray(); }
    }

    public static class EntityStateCatalog
    {
        static Type[] stateTypes = new Type[0];
        internal static void Init(IEnumerable<Type> types) { stateTypes = types.ToArray(); }
        /// <summary>-1 when the state type was not registered.</summary>
        public static int GetStateIndex(Type entityStateType) => Array.IndexOf(stateTypes, entityStateType);
    }

    /// <summary>Buffs by index.</summary>
    public static class BuffCatalog
    {
        static BuffDef[] buffDefs = new BuffDef[0];
        internal static void Init(IEnumerable<BuffDef> defs) { buffDefs = defs.ToArray(); }
        public static BuffIndex FindBuffIndex(string buffName) => (BuffIndex)Array.FindIndex(buffDefs, def => def.name == buffName);
    }

    public static class EffectCatalog
    {
        static EffectDef[] effectDefs = new EffectDef[0];
        internal static void Init(IEnumerable<EffectDef> defs) { effectDefs = defs.ToArray(); }
        public static EffectIndex FindEffectIndexFromPrefab(GameObject effectPrefab) => (EffectIndex)Array.FindIndex(effectDefs, def => def.prefab == effectPrefab);
    }

    public static class UnlockableCatalog
    {
        static readonly Dictionary<string, UnlockableDef> byName = new Dictionary<string, UnlockableDef>();

        internal static void Init(IEnumerable<UnlockableDef> defs)
        {
            byName.Clear();
            foreach (UnlockableDef def in defs) byName[def.cachedName] = def;
        }

        public static UnlockableDef GetUnlockableDef(string name) => name != null && byName.TryGetValue(name, out UnlockableDef def) ? def : null;
    }
}

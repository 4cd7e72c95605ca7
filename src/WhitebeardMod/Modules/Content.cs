using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace WhitebeardMod.Modules
{
    /// <summary>
    /// Everything the mod adds to the game, gathered during plug-in start. ContentPacks hands these
    /// lists to the game when it loads content.
    /// </summary>
    internal static class Content
    {
        internal static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static readonly List<Type> entityStates = new List<Type>();
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        internal static readonly List<EffectDef> effectDefs = new List<EffectDef>();
        internal static readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();

        internal static void AddCharacterBodyPrefab(GameObject bodyPrefab) { bodyPrefabs.Add(bodyPrefab); }
        internal static void AddSurvivorDef(SurvivorDef survivorDef) { survivorDefs.Add(survivorDef); }
        internal static void AddSkillDef(SkillDef skillDef) { skillDefs.Add(skillDef); }
        internal static void AddSkillFamily(SkillFamily skillFamily) { skillFamilies.Add(skillFamily); }
        internal static void AddEntityState(Type entityState) { entityStates.Add(entityState); }
        internal static void AddBuffDef(BuffDef buffDef) { buffDefs.Add(buffDef); }
        internal static void AddUnlockableDef(UnlockableDef unlockableDef) { unlockableDefs.Add(unlockableDef); }

        /// <summary>
        /// Registers the prefab as an effect, so EffectManager can spawn it by its EffectComponent.
        /// </summary>
        internal static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            EffectDef effectDef = new EffectDef(effectPrefab);
            effectDefs.Add(effectDef);
            return effectDef;
        }
    }
}

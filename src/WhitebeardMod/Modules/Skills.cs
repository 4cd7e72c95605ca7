/*
 * Helpers that build a body's skill slots. A slot is first made with an empty family and hooked
 * into the SkillLocator. Skill defs are then built from a SkillDefInfo and appended to a slot's
 * family through the locator's field for that slot. Slots must exist before skills are added to
 * them, because the add methods follow the locator to the family. Both the families and the defs
 * are stored in Content, which ContentPacks later hands to the game.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace WhitebeardMod.Modules
{
    internal static class Skills
    {
        /// <summary>
        /// Adds a skill slot with its own empty family to the body and points the body's
        /// SkillLocator at it for that slot.
        /// </summary>
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, SkillSlot skillSlot, bool hidden)
        {
            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            // The names come from the prefab and the slot: WhitebeardBody with Primary gives
            // WhitebeardBodyPrimary, and its family WhitebeardBodyPrimaryFamily.
            skill.skillName = targetPrefab.name + skillSlot;
            skill.hideInCharacterSelect = hidden;
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = skill.skillName + "Family";
            // An empty array rather than null, so AddSkillsToFamily can read its length and copy
            // from it on the first add.
            family.variants = new SkillFamily.Variant[0];
            skill._skillFamily = family;
            Content.AddSkillFamily(family);
            // Any other slot value, such as None, leaves the locator unchanged; the skill is still
            // added to the prefab and returned.
            switch (skillSlot)
            {
                case SkillSlot.Primary: skillLocator.primary = skill; break;
                case SkillSlot.Secondary: skillLocator.secondary = skill; break;
                case SkillSlot.Utility: skillLocator.utility = skill; break;
                case SkillSlot.Special: skillLocator.special = skill; break;
            }
            return skill;
        }

        /// <summary>
        /// Makes a skill def of type T from the info and adds it to the mod's content.
        /// </summary>
        public static T CreateSkillDef<T>(SkillDefInfo info) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            // Both the asset's own name and the def's skillName take info.skillName.
            skillDef.name = info.skillName;
            skillDef.skillName = info.skillName;
            skillDef.skillNameToken = info.skillNameToken;
            skillDef.skillDescriptionToken = info.skillDescriptionToken;
            skillDef.icon = info.skillIcon;
            skillDef.activationState = info.activationState;
            skillDef.activationStateMachineName = info.activationStateMachineName;
            skillDef.interruptPriority = info.interruptPriority;
            skillDef.baseRechargeInterval = info.baseRechargeInterval;
            skillDef.baseMaxStock = info.baseMaxStock;
            skillDef.rechargeStock = info.rechargeStock;
            skillDef.requiredStock = info.requiredStock;
            skillDef.stockToConsume = info.stockToConsume;
            skillDef.resetCooldownTimerOnUse = info.resetCooldownTimerOnUse;
            skillDef.fullRestockOnAssign = info.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = info.dontAllowPastMaxStocks;
            skillDef.mustKeyPress = info.mustKeyPress;
            skillDef.beginSkillCooldownOnSkillEnd = info.beginSkillCooldownOnSkillEnd;
            skillDef.isCombatSkill = info.isCombatSkill;
            skillDef.canceledFromSprinting = info.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = info.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = info.forceSprintDuringState;
            Content.AddSkillDef(skillDef);
            return skillDef;
        }

        public static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            // The primary slot must already be made by CreateGenericSkillWithSkillFamily, or the
            // locator's primary is not this family's slot.
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        }

        public static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        }

        public static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        }

        public static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        }

        /// <summary>
        /// Appends the skills as variants after the family's existing ones; the first variant is
        /// the slot's default.
        /// </summary>
        private static void AddSkillsToFamily(SkillFamily family, SkillDef[] skillDefs)
        {
            // A family holding 1 variant with 2 new defs gives an array of 3: the old variant
            // stays at 0, and the new ones go to 1 and 2 in argument order.
            SkillFamily.Variant[] variants = new SkillFamily.Variant[family.variants.Length + skillDefs.Length];
            family.variants.CopyTo(variants, 0);
            for (int i = 0; i < skillDefs.Length; i++)
                variants[family.variants.Length + i] = new SkillFamily.Variant { skillDef = skillDefs[i] };
            // The family gets a new array rather than a changed one, so adding again later keeps
            // every earlier variant in place.
            family.variants = variants;
        }
    }

    /// <summary>
    /// The settings of a new skill def. Defaults are those of a plain SkillDef: one charge, spent
    /// on use, refilled when assigned.
    /// </summary>
    internal class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite skillIcon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;
        public float baseRechargeInterval;
        /// <summary>
        /// One charge, and each use needs and spends one; a def that sets requiredStock and
        /// stockToConsume to 0, as the bisento does, never uses charges.
        /// </summary>
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool mustKeyPress;
        public bool beginSkillCooldownOnSkillEnd;
        /// <summary>
        /// Counts as combat use and stops sprinting unless a skill sets otherwise.
        /// </summary>
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
    }
}

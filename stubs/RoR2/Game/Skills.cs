// Stand-in of the game's skills (not the game's code), written from the callers: skill defs and
// families, the skill slots on a body with stock and cooldown, and the locator of the four slots.
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool resetCooldownTimerOnUse, fullRestockOnAssign = true, dontAllowPastMaxStocks, mustKeyPress, beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill = true, canceledFromSprinting, cancelSprintingOnActivation = true, forceSprintDuringState;

        /// <summary>Enough stock for one use.</summary>
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        /// <summary>Ready, and the slot's state machine can be interrupted at this skill's priority.</summary>
        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [System.Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants = new Variant[0];
        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[0].skillDef : null;
    }
}

namespace RoR2
{
    public enum SkillSlot { Primary, Secondary, Utility, Special }

    /// <summary>
    /// One skill slot of a body. Its skill is the family's default; stock recharges each fixed step
    /// (not while this slot's state runs when the skill begins its cooldown at the end).
    /// </summary>
    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public bool hideInCharacterSelect;
        public SkillFamily _skillFamily;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef { get; private set; }
        public int stock;
        public float rechargeStopwatch;

        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public EntityStateMachine stateMachine => skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;

        void Awake()
        {
            skillDef = _skillFamily ? _skillFamily.defaultSkillDef : null;
            if (skillDef && skillDef.fullRestockOnAssign) stock = maxStock;
        }

        void FixedUpdate()
        {
            if (!skillDef || stock >= maxStock) return;
            if (skillDef.beginSkillCooldownOnSkillEnd && stateMachine && stateMachine.state is BaseSkillState running && running.activatorSkillSlot == this) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch < skillDef.baseRechargeInterval) return;
            rechargeStopwatch -= skillDef.baseRechargeInterval;
            stock = Mathf.Min(stock + skillDef.rechargeStock, maxStock);
        }

        /// <summary>When the skill def allows it: sets the slot's state machine to a new activation state and spends stock.</summary>
        public bool ExecuteIfReady()
        {
            if (!skillDef || !skillDef.CanExecute(this)) return false;
            EntityState next = skillDef.activationState.Instantiate();
            if (next is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            stateMachine.SetInterruptState(next, skillDef.interruptPriority);
            stock -= skillDef.stockToConsume;
            if (skillDef.resetCooldownTimerOnUse) rechargeStopwatch = 0f;
            CharacterBody body = GetComponent<CharacterBody>();
            if (skillDef.cancelSprintingOnActivation && body) body.isSprinting = false;
            return true;
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
    }
}

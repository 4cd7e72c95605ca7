// Stand-in of the game's entity states (not the game's code), written from the callers: the base
// state with its shortcuts to the body's parts, the state type reference and interrupt priorities.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Stun, Frozen, Death }

    /// <summary>A state type kept by reference, as skill defs and state machines hold it.</summary>
    [Serializable]
    public struct SerializableEntityStateType
    {
        public Type stateType { get; set; }
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
        internal EntityState Instantiate() => stateType == null ? null : (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        /// <summary>Advanced by the machine before each FixedUpdate of the state.</summary>
        public float fixedAge;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        public InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        public SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        public ModelLocator modelLocator => outer.GetComponent<ModelLocator>();
        public bool isAuthority => Util.HasEffectiveAuthority(gameObject);

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { }
        public virtual void Update() { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        public T GetComponent<T>() where T : Component => outer.GetComponent<T>();
        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        public Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }
    }

    /// <summary>Reads the body's stats on entry.</summary>
    public class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat, moveSpeedStat, critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            moveSpeedStat = characterBody.moveSpeed;
            critStat = characterBody.crit;
        }

        public Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        /// <summary>A crit happens with the body's crit chance in percent.</summary>
        public bool RollCrit() => UnityEngine.Random.value * 100f < critStat;
        public TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);

        /// <summary>The stand-in keeps no aim timer.</summary>
        public void StartAimMode(float duration) { }

        /// <summary>The model's hit box group with this name, or null.</summary>
        public HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform model = GetModelTransform();
            if (!model) return null;
            foreach (HitBoxGroup group in model.GetComponents<HitBoxGroup>())
                if (group.groupName == groupName) return group;
            return null;
        }
    }

    /// <summary>A state started by a skill, which it knows as its activator.</summary>
    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
    }
}

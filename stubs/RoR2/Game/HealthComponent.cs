// Stand-in of the game's health, damage, death and stun (not the game's code), written from the
// callers: damage lowers health, a body at 0 dies into its death state, hidden invincibility blocks it.
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class HealthComponent : MonoBehaviour
    {
        public float health;

        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 0f;
        public bool alive => health > 0f;

        void Awake() { health = fullHealth; }

        /// <summary>A crit deals double; at 0 health the death behaviour runs.</summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive || damageInfo.rejected) return;
            if (body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) { damageInfo.rejected = true; return; }
            health = Mathf.Max(0f, health - damageInfo.damage * (damageInfo.crit ? 2f : 1f));
            CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
            if (!alive && death) death.OnDeath();
        }
    }

    /// <summary>Puts the body's state machine into its death state.</summary>
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));

        public void OnDeath() { if (deathStateMachine) deathStateMachine.SetNextState(deathState.Instantiate()); }
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public bool canBeStunned = true;

        /// <summary>Stuns the body for the duration unless its state outranks a stun.</summary>
        public void SetStun(float duration)
        {
            if (targetStateMachine) targetStateMachine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Stun);
        }
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient = 1f;
        public bool crit, rejected;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
    }

    [System.Flags]
    public enum DamageType : uint { Generic = 0 }

    public struct DamageTypeCombo
    {
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo();
        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo();
    }
}

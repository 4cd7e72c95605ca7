// Stand-in of the game's character body and team (not the game's code), written from the callers:
// stats, buffs (timed ones expire in FixedUpdate), the body's parts and the list of live bodies.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = instancesList.AsReadOnly();
        /// <summary>Fired from Start of every body.</summary>
        public static event Action<CharacterBody> onBodyStartGlobal;

        /// <summary>Half the height of the body's capsule; the transform sits at its centre.</summary>
        const float HalfHeight = 1f;

        public string baseNameToken, subtitleNameToken;
        public float maxHealth = 110f, damage = 12f, attackSpeed = 1f, moveSpeed = 7f, jumpPower = 15f, crit = 1f;
        public int maxJumpCount = 1;
        /// <summary>Set when the body catalog fills.</summary>
        public BodyIndex bodyIndex = BodyIndex.None;
        public uint skinIndex;
        public bool isPlayerControlled, isSprinting, isFlying;

        struct TimedBuff { public BuffDef buffDef; public float timer; }
        readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();

        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(gameObject);
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position + Vector3.down * HalfHeight;

        void OnEnable() { instancesList.Add(this); }
        void OnDisable() { instancesList.Remove(this); }
        void Start() { onBodyStartGlobal?.Invoke(this); }

        public int GetBuffCount(BuffDef buffDef) => buffDef && buffs.TryGetValue(buffDef, out int count) ? count : 0;
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        /// <summary>A buff that does not stack is held at most once.</summary>
        public void AddBuff(BuffDef buffDef)
        {
            if (!buffDef || (!buffDef.canStack && HasBuff(buffDef))) return;
            buffs[buffDef] = GetBuffCount(buffDef) + 1;
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (HasBuff(buffDef)) buffs[buffDef]--;
        }

        /// <summary>Each stack lasts its duration; a buff that does not stack has its time refreshed instead.</summary>
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef) return;
            if (!buffDef.canStack)
                for (int i = 0; i < timedBuffs.Count; i++)
                    if (timedBuffs[i].buffDef == buffDef)
                    {
                        timedBuffs[i] = new TimedBuff { buffDef = buffDef, timer = Mathf.Max(timedBuffs[i].timer, duration) };
                        return;
                    }
            timedBuffs.Add(new TimedBuff { buffDef = buffDef, timer = duration });
            AddBuff(buffDef);
        }

        void FixedUpdate()
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff buff = timedBuffs[i];
                buff.timer -= Time.fixedDeltaTime;
                if (buff.timer > 0f) { timedBuffs[i] = buff; continue; }
                timedBuffs.RemoveAt(i);
                RemoveBuff(buff.buffDef);
            }
        }
    }

    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Neutral;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public bool canStack, isDebuff, isHidden;
        public Color buffColor = Color.white;
    }
}

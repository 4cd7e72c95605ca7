using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using WhitebeardVFX.Runtime;

namespace WhitebeardMod.Survivors.Whitebeard.SkillStates
{
    /// <summary>
    /// The Gura punch: one server-side blast ahead of the body, sized and scaled by the charge
    /// tier, with the release effect and a Gura impact on each hit.
    /// </summary>
    public sealed class GuraRelease : GuraStateBase
    {
        public const float Duration = 0.5f, Reach = 5f, BaseRadius = 6f, RadiusPerTier = 2f;
        public int tier;

        public override void OnEnter()
        {
            base.OnEnter();
            tier = Mathf.Clamp(tier, 0, GuraCharge.MaxTier);
            Ray aim = GetAimRay();
            Pose("GuraRelease", 0.03f);
            WBSfx.Play("GuraRelease", transform.position, null, 0.9f, 180f);
            WBGuraVFX.Spawn(characterBody, aim, tier);
            GuraShake(0.4f + 0.2f * tier, 0.4f, 16f);
            if (!NetworkServer.active || !characterBody) return;
            // Centred where WBGuraVFX.Spawn centres the release effect: 1 m up and 5 m ahead of
            // the core. Tier 2 hits within 10 m for 16 × 3 / 4 = 12 × damage.
            Vector3 direction = aim.direction.sqrMagnitude > .0001f ? aim.direction.normalized : characterBody.transform.forward;
            BlastAttack.Result result = new BlastAttack
            {
                attacker = gameObject, inflictor = gameObject, teamIndex = GetTeam(),
                position = characterBody.corePosition + Vector3.up + direction * Reach, radius = BaseRadius + RadiusPerTier * tier,
                baseDamage = damageStat * WhitebeardStaticValues.bombDamageCoefficient * (tier + 1) / 4f, crit = RollCrit(), procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None, attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
            for (int i = 0; i < result.hitCount; i++)
                WBImpactVFX.GuraHit(characterBody, result.hitPoints[i].hitPosition, direction, tier);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= Duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.PrioritySkill; }

        /// <summary>
        /// The write order must match OnDeserialize exactly.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(tier);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            tier = reader.ReadInt32();
        }
    }
}

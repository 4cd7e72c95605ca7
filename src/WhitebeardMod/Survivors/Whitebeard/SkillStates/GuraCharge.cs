using EntityStates;
using UnityEngine;
using WhitebeardVFX.Runtime;

namespace WhitebeardMod.Survivors.Whitebeard.SkillStates
{
    /// <summary>
    /// Charges the Gura punch while secondary is held, up to MaxChargeTime, then hands the reached
    /// tier to GuraRelease.
    /// </summary>
    public sealed class GuraCharge : GuraStateBase
    {
        public const float MaxChargeTime = 15f, TierSeconds = 3f;
        public const int MaxTier = 3;
        private WBGuraChargeFx chargeFx;
        private WBSfx.Voice chargeVoice;

        /// <summary>
        /// The tier a charge time reaches, shared with WBGuraChargeFx.SetTime: one tier per 3 s,
        /// capped at 3, with an epsilon so a time a hair under a boundary still reaches that tier.
        /// </summary>
        public static int Tier(float chargeTime)
        {
            return Mathf.Clamp(Mathf.FloorToInt((Mathf.Clamp(chargeTime, 0f, MaxChargeTime) + 0.0001f) / TierSeconds), 0, MaxTier);
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Pose("GuraCharge", 0.05f);
            // No main state runs meanwhile, so the last move input would keep walking the body.
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            chargeFx = WBGuraChargeFx.Begin(characterBody);
            chargeVoice = WBSfx.Play("GuraCharge", transform.position, transform, 0.8f, 90f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (chargeFx) chargeFx.SetTime(fixedAge);
            if (isAuthority && (!inputBank || !inputBank.skill2.down || fixedAge >= MaxChargeTime))
                outer.SetNextState(new GuraRelease { tier = Tier(fixedAge) });
        }

        public override void OnExit()
        {
            if (chargeFx) { chargeFx.Stop(); chargeFx = null; }
            if (chargeVoice != null) { chargeVoice.stopped = true; chargeVoice = null; }
            // The charge pose loops: hand the Body layer back to movement (GuraRelease re-poses it).
            Pose("Idle", 0.08f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.PrioritySkill; }
    }
}

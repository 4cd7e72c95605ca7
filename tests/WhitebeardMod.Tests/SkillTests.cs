using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using WhitebeardMod.Survivors.Whitebeard.Components;
using WhitebeardMod.Survivors.Whitebeard.SkillStates;
using WhitebeardVFX.Runtime;
using Xunit;

namespace WhitebeardMod.Tests
{
    public sealed class SkillTests : Host
    {
        const float Full = 10000f, Step = 1f / 60f;

        /// <summary>Whitebeard without crits, so damage is exact.</summary>
        static CharacterBody Caster(Vector3 at)
        {
            CharacterBody wb = Whitebeard(at);
            wb.crit = 0f;
            return wb;
        }

        /// <summary>An enemy that survives every hit here.</summary>
        static CharacterBody Target(Vector3 at)
        {
            CharacterBody target = Enemy(at);
            target.healthComponent.health = Full;
            return target;
        }

        static AnimatorStateInfo Pose(CharacterBody body) => body.modelLocator.modelTransform.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        static float Lost(CharacterBody body) => Full - body.healthComponent.health;

        static void Until(CharacterBody wb, Func<bool> done)
        {
            for (int i = 0; i < 1200 && !done(); i++) Hold(wb, Step);
        }

        /// <summary>
        /// Runs fixed steps with primary pressed as press(step) says and lists each Body state
        /// entered with the damage the target took while it ran.
        /// </summary>
        static List<(EntityState state, float damage)> Swings(CharacterBody wb, int steps, Func<int, bool> press, CharacterBody target = null)
        {
            var states = new List<(EntityState state, float damage)>();
            for (int i = 0; i < steps; i++)
            {
                float before = target ? target.healthComponent.health : 0f;
                Hold(wb, Step, primary: press(i));
                EntityState state = BodyState(wb);
                if (states.Count == 0 || states[^1].state != state) states.Add((state, 0f));
                if (target) states[^1] = (state, states[^1].damage + before - target.healthComponent.health);
            }
            return states;
        }

        /// <summary>Holds the body still at the point; true, for a held button.</summary>
        static bool Keep(CharacterBody body, Vector3 at)
        {
            body.transform.position = at;
            body.characterMotor.velocity = Vector3.zero;
            return true;
        }

        static int[] Indices(List<(EntityState state, float damage)> states) =>
            states.Select(s => s.state is BisentoCombo swing ? swing.swingIndex : -1).ToArray();

        [Fact]
        public void BisentoGroundAndAirSwingsDealTheirDamage()
        {
            CharacterBody wb = Caster(Vector3.zero);
            CharacterBody target = Target(new Vector3(0f, 0f, 2.5f));
            // The stand-in's bodies don't block each other, so the target keeps pace with the steps.
            var ground = Swings(wb, 240, i => Keep(target, wb.transform.position + 2.5f * Vector3.forward), target);
            Assert.Equal(new[] { 0, 1, 2, 0 }, Indices(ground).Take(4));
            Assert.Equal(new[] { 3f, 3f, 5f, 3f }.Select(c => c * wb.damage), ground.Take(4).Select(s => s.damage));

            CharacterBody flier = Caster(new Vector3(50f, 80f, 0f));
            CharacterBody aloft = Target(new Vector3(50f, 80f, 30f));
            Transform blade = flier.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("BisentoHitbox");
            // The airborne target is kept on the blade, the only box of an air swing.
            var air = Swings(flier, 125, i => Keep(aloft, blade.position), aloft);
            Assert.False(flier.characterMotor.isGrounded);
            Assert.Equal(new[] { 0, 1, 0 }, Indices(air).Take(3));
            Assert.Equal(new[] { 3f, 3f, 3f }.Select(c => c * flier.damage), air.Take(3).Select(s => s.damage));
        }

        [Fact]
        public void BisentoComboBuffersRemembersPausesAndRestarts()
        {
            CharacterBody wb = Caster(Vector3.zero);
            CharacterBody target = Target(new Vector3(0f, 0f, 2.5f));
            // A tap, then a fresh press in the swing's last 0.3 s chains straight to swing 2.
            var buffered = Swings(wb, 60, i => i < 2 || i == 40 || i == 41, target);
            Assert.Equal(new[] { 0, 1 }, Indices(buffered));
            Assert.Equal(3f * wb.damage, buffered[0].damage);
            // Pressed again 20 steps after a swing ended, within the 0.35 s grace, the combo
            // resumes at the next swing; 22 steps after, it starts over.
            Until(wb, () => BodyState(wb) is GenericCharacterMain);
            Assert.Equal(new[] { -1, 2 }, Indices(Swings(wb, 21, i => i == 19)));
            target.transform.position = new Vector3(0f, 1f, 40f);
            Until(wb, () => BodyState(wb) is GenericCharacterMain);
            var late = Swings(wb, 23, i => i == 21);
            Assert.Equal(new[] { -1, 0 }, Indices(late));
            Until(wb, () => BodyState(wb) is GenericCharacterMain);
            // Hit-stop held the swing clock for three steps of a swing that hit.
            Assert.Equal(19f / 24f, late[1].state.fixedAge, 1.5f * Step);
            Assert.Equal(late[1].state.fixedAge + 3f * Step, buffered[0].state.fixedAge, 1e-3f);

            // An air swing that lands chains to ground swing 1, not to swing 2.
            CharacterBody hopper = Caster(new Vector3(50f, 1f, 0f));
            var landing = Swings(hopper, 60, i => true);
            Assert.True(hopper.characterMotor.isGrounded);
            Assert.Equal(new[] { 0, 0 }, Indices(landing).Take(2));
            Assert.Equal(15f / 24f, landing[0].state.fixedAge, 1.5f * Step);
        }

        [Fact]
        public void GuraHeldSevenSecondsReleasesTierTwo()
        {
            CharacterBody wb = Caster(Vector3.zero);
            CharacterBody target = Target(new Vector3(0f, 0f, 6f));
            // Pressed while walking, then the stick let go: the body stays put while charging.
            wb.inputBank.moveVector = Vector3.forward;
            Hold(wb, Step, secondary: true);
            wb.inputBank.moveVector = Vector3.zero;
            Hold(wb, 7f - Step, secondary: true);
            Assert.IsType<GuraCharge>(BodyState(wb));
            Assert.True(wb.transform.position.z < 0.1f);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<WBGuraChargeFx>());
            Hold(wb, Step);
            Assert.Equal(2, Assert.IsType<GuraRelease>(BodyState(wb)).tier);
            Assert.Equal(12f * wb.damage, Lost(target));
            GameObject impact = GameObject.Find("WB_GuraImpact_0_2(Clone)");
            Assert.NotNull(impact);
            Assert.NotNull(impact.GetComponent<EffectComponent>().effectData);
            Hold(wb, Step);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<WBGuraChargeFx>());
            // A stun cuts a charge off: the Body layer leaves the looping charge pose.
            Hold(wb, 1f);
            wb.GetComponent<SkillLocator>().secondary.stock = 1;
            Hold(wb, 1f, secondary: true);
            wb.GetComponent<SetStateOnHurt>().SetStun(1f);
            Hold(wb, 2f);
            Assert.True(Pose(wb).IsName("Body.Idle"));
        }

        [Fact]
        public void GuraTierRisesEveryThreeSecondsUpToThreeAndChargeEndsAtFifteen()
        {
            CharacterBody wb = Caster(Vector3.zero);
            foreach ((float held, int tier) in new[] { (2.9f, 0), (3f, 1), (9f, 3) })
            {
                wb.GetComponent<SkillLocator>().secondary.stock = 1;
                Hold(wb, held, secondary: true);
                Hold(wb, Step);
                Assert.Equal(tier, Assert.IsType<GuraRelease>(BodyState(wb)).tier);
                Hold(wb, 1f);
            }
            wb.GetComponent<SkillLocator>().secondary.stock = 1;
            Hold(wb, 15f, secondary: true);
            Assert.IsType<GuraCharge>(BodyState(wb));
            Hold(wb, 2f * Step, secondary: true);
            Assert.Equal(3, Assert.IsType<GuraRelease>(BodyState(wb)).tier);
        }

        [Fact]
        public void LeapLaunchesJumpsOnceDivesAndSlams()
        {
            CharacterBody wb = Caster(Vector3.zero);
            CharacterMotor motor = wb.characterMotor;
            Hold(wb, Step, utility: true);
            Until(wb, () => motor.velocity.z > 0f);
            // Launched at (0, 23, 44), less the motor's first step.
            Assert.Equal(44f, motor.velocity.z, 1.5f);
            Assert.Equal(23f, motor.velocity.y, 1f);
            Assert.Equal(0f, motor.velocity.x);
            Until(wb, () => BodyState(wb) is GenericCharacterMain);
            Assert.False(motor.isGrounded);
            // The first air press is the leap's jump (85% of jump power), taken by the hook.
            Hold(wb, Step, jump: true);
            Assert.Equal(0, motor.jumpCount);
            Assert.Equal(0.85f * wb.jumpPower - 30f * Step, motor.velocity.y, 3);
            Hold(wb, Step);
            // A second press is not: it reaches the game's own jump.
            Hold(wb, Step, jump: true);
            Assert.Equal(1, motor.jumpCount);
            Until(wb, () => motor.isGrounded);

            wb.GetComponent<SkillLocator>().utility.stock = 1;
            Hold(wb, Step, utility: true);
            Hold(wb, 0.3f, primary: true);
            Until(wb, () => !(BodyState(wb) is WhitebeardLeap));
            Assert.IsType<WhitebeardLeapDive>(BodyState(wb));
            Until(wb, () => motor.isGrounded);
            Vector3 at = wb.footPosition;
            CharacterBody near = Target(new Vector3(at.x + 13.5f, 0f, at.z));
            CharacterBody far = Target(new Vector3(at.x - 14.5f, 0f, at.z));
            Hold(wb, Step);
            Assert.IsType<WhitebeardLeapImpact>(BodyState(wb));
            Assert.Equal(8f * wb.damage, Lost(near));
            Assert.Equal(0f, Lost(far));

            // A stun cuts a dive off: the Body layer leaves the dive pose.
            Until(wb, () => BodyState(wb) is GenericCharacterMain);
            wb.GetComponent<SkillLocator>().utility.stock = 1;
            Hold(wb, Step, utility: true);
            Hold(wb, 0.3f, primary: true);
            Until(wb, () => BodyState(wb) is WhitebeardLeapDive);
            Assert.IsType<WhitebeardLeapDive>(BodyState(wb));
            wb.GetComponent<SetStateOnHurt>().SetStun(1f);
            Hold(wb, 2f);
            Assert.True(Pose(wb).IsName("Body.Idle"));
        }

        [Fact]
        public void WorldTiltOnlyFromGroundHitsOnceLaunchesStunsAndLowersGravity()
        {
            CharacterBody wb = Caster(new Vector3(0f, 3f, 0f));
            GenericSkill special = wb.GetComponent<SkillLocator>().special;
            Hold(wb, Step, special: true);
            Hold(wb, Step);
            Assert.False(wb.characterMotor.isGrounded);
            Assert.IsType<GenericCharacterMain>(BodyState(wb));
            Assert.Equal(1, special.stock);
            Until(wb, () => wb.characterMotor.isGrounded);

            // Launched from 14.95 m, the near enemy rises into the second ring's band.
            CharacterBody near = Target(new Vector3(0f, 0f, 14.95f));
            CharacterBody far = Target(new Vector3(0f, 0f, -61f));
            CharacterBody player = Whitebeard(new Vector3(20f, 0f, 0f));
            Hold(wb, Step, special: true);
            Hold(wb, Step);
            Assert.IsType<WorldTilt>(BodyState(wb));
            Assert.True(wb.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Until(wb, () => near.HasBuff(WorldTiltContent.LowGravityBuff));
            float ring = Time.fixedTime;
            Hold(wb, 0.5f);
            Assert.True(near.transform.position.y > 3f);
            Assert.Equal(12f * wb.damage, Lost(near));
            Assert.True(near.HasBuff(WorldTiltContent.LaunchBuff));
            Assert.Equal(10f, Assert.IsType<StunState>(BodyState(near)).stunDuration);
            Assert.True(player.HasBuff(WorldTiltContent.LowGravityBuff));
            Assert.Equal(player.maxHealth, player.healthComponent.health);
            Assert.False(far.HasBuff(WorldTiltContent.LowGravityBuff));
            Assert.Equal(0f, Lost(far));
            Until(wb, () => !(BodyState(wb) is WorldTilt));
            Assert.False(wb.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            // The low gravity lasts 15 s from the ring.
            Hold(wb, ring + 14.9f - Time.fixedTime);
            Assert.True(near.HasBuff(WorldTiltContent.LowGravityBuff));
            Hold(wb, 0.2f);
            Assert.False(near.HasBuff(WorldTiltContent.LowGravityBuff));
        }
    }
}

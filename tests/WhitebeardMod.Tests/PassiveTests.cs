/*
 * Checks Whitebeard's passive behaviour through the Host helpers: landings whose dust and blast
 * grow with the drop, footstep events, the death and jump sounds, the animator's speed parameters
 * and the aim tilt of chest and weapon. Each test spawns bodies and advances the engine with
 * Engine.Run, Engine.Frame or Hold. It then inspects the audio sources returned by Playing, the
 * dust effects and the enemies' health. Boxes made by Ledge are kept in a list and destroyed in
 * Dispose before the base teardown, so each ledge lasts no longer than its test.
 */
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace WhitebeardMod.Tests
{
    public sealed class PassiveTests : Host
    {
        readonly List<GameObject> ledges = new List<GameObject>();

        /// <summary>A world box whose top is at the point; destroyed with the test's bodies.</summary>
        GameObject Ledge(Vector3 top, float size)
        {
            GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.layer = LayerIndex.world.intVal;
            // A cube primitive is one unit on each side, so with y left at 1 a centre half a unit
            // below the point puts the top face exactly at it.
            box.transform.localScale = new Vector3(size, 1f, size);
            box.transform.position = top + Vector3.down * 0.5f;
            ledges.Add(box);
            return box;
        }

        static Animator AnimatorOf(CharacterBody body) => body.modelLocator.modelTransform.GetComponent<Animator>();
        /// <summary>
        /// Only horizontal distance counts, because the offset is projected onto the ground plane.
        /// A sound or dust at any height within 1.5 units sideways of the point is near it.
        /// </summary>
        static bool Near(Component c, Vector3 at) => Vector3.Distance(Vector3.ProjectOnPlane(c.transform.position - at, Vector3.up), Vector3.zero) < 1.5f;
        /// <summary>
        /// Picks footstep dust by its exact object name; callers subtract an earlier snapshot to
        /// keep only the new ones.
        /// </summary>
        static EffectComponent[] Dust() => Object.FindObjectsOfType<EffectComponent>().Where(e => e.name == "GenericFootstepDust(Clone)(Clone)").ToArray();

        [Fact]
        public void LandingsScaleWithTheDropAndHeavyOnesBlast()
        {
            // Ledge tops at y 5 and 12 give drops of 5 and 12 down to the ground where the enemies
            // stand; nothing is put under the air point.
            Vector3 low = new Vector3(-40, 5, 0), high = new Vector3(0, 12, 0), air = new Vector3(40, 6, 0);
            GameObject lowLedge = Ledge(low, 3f), highLedge = Ledge(high, 3f);
            Whitebeard(low);
            CharacterBody highWb = Whitebeard(high);
            CharacterBody beside = Enemy(new Vector3(-40, 0, 3)), close = Enemy(new Vector3(0, 0, 4)), edge = Enemy(new Vector3(0, 0, 8.5f)), outside = Enemy(new Vector3(0, 0, 9.5f));
            EffectComponent[] oldDust = Dust();
            // Read from one enemy and compared against all four, which are spawned the same way.
            float full = close.healthComponent.fullHealth;
            // Lets both bodies settle on their ledges, so they are first seen grounded before the
            // ledges vanish and they fall. The third body is spawned only after this, already in
            // the air.
            Engine.Run(0.2f);
            Object.Destroy(lowLedge);
            Object.Destroy(highLedge);
            Whitebeard(air);
            Engine.Run(1f);

            // Drop 5: a landing with dust 3 × Lerp(1, 2.5, 0.3), no blast. Drop 12: dust at the cap.
            EffectComponent[] dust = Dust().Except(oldDust).ToArray();
            // Worked: 3 × Lerp(1, 2.5, 0.3) = 3 × 1.45 = 4.35, while the cap is 3 × 2.5 = 7.5.
            Assert.Single(Playing("Landing"), s => Near(s, low));
            Assert.Equal(4.35f, Assert.Single(dust, d => Near(d, low)).transform.localScale.x, 0.001f);
            // beside stands 3 units from the low landing, so its untouched health shows a drop of
            // 5 makes no blast.
            Assert.Equal(full, beside.healthComponent.health);
            Assert.Single(Playing("Landing"), s => Near(s, high));
            Assert.Equal(7.5f, Assert.Single(dust, d => Near(d, high)).transform.localScale.x, 0.001f);
            // A body first seen in the air lands silently.
            Assert.DoesNotContain(Playing("Landing"), s => Near(s, air));
            Assert.DoesNotContain(dust, d => Near(d, air));

            // Drop 12: scale 4/17, radius Lerp(8, 12), damage Lerp(2, 5) × damage, linear falloff.
            float scale = 4f / 17f, radius = 8f + 4f * scale, damage = highWb.damage * (2f + 3f * scale);
            // Worked: radius = 8 + 16/17 ≈ 8.94 and damage ≈ 2.71 × highWb.damage. close, at 4
            // units, loses damage × (1 − 4/8.94), about 0.55 of it.
            Assert.Equal(full - damage * (1f - 4f / radius), close.healthComponent.health, 0.01f);
            // edge at 8.5 lies inside the 8.94 radius and outside at 9.5 lies beyond it, which
            // pins the radius between the two.
            Assert.True(edge.healthComponent.health < full);
            Assert.Equal(full, outside.healthComponent.health);
        }

        [Fact]
        public void EachFootstepEventMakesAStepDustAndCameraPulse()
        {
            CharacterBody wb = Whitebeard(new Vector3(0, 0, -20));
            // Settles the body before the dust snapshot, so dust from spawning is excluded.
            Engine.Run(0.2f);
            EffectComponent[] oldDust = Dust();
            // Sets gather distinct objects over all frames, so a source or effect seen on several
            // frames counts once.
            HashSet<AudioSource> steps = new HashSet<AudioSource>();
            HashSet<EffectComponent> dust = new HashSet<EffectComponent>();
            HashSet<ShakeEmitter> pulses = new HashSet<ShakeEmitter>();
            wb.inputBank.moveVector = Vector3.forward;
            for (int frame = 0; frame < 60; frame++)
            {
                Hold(wb, Time.fixedDeltaTime);
                steps.UnionWith(Playing("WalkRun"));
                dust.UnionWith(Dust().Except(oldDust));
                // Only shakes with amplitude 0.055 count as footstep pulses.
                pulses.UnionWith(ShakeEmitter.instances.Where(s => s.wave.amplitude == 0.055f));
            }
            // One second of Walk passes its events at 0.25 and 0.75.
            Assert.True(AnimatorOf(wb).GetCurrentAnimatorStateInfo(0).IsName("Body.Walk"));
            Assert.Equal(2, steps.Count);
            Assert.Equal(2, dust.Count);
            Assert.All(dust, d => Assert.Equal(1.6f, d.transform.localScale.x, 0.001f));
            Assert.Equal(2, pulses.Count);

            // Two events in the same instant make one step.
            wb.modelLocator.modelTransform.gameObject.SendMessage("WBFootstep");
            wb.modelLocator.modelTransform.gameObject.SendMessage("WBFootstep");
            Assert.Single(Playing("WalkRun").Except(steps));
        }

        [Fact]
        public void DeathSoundOnlyForWhitebeard()
        {
            CharacterBody wb = Whitebeard(Vector3.zero), enemy = Enemy(new Vector3(10, 0, 0));
            Engine.Run(0.2f);
            // 1000 damage kills at once, and the frame after it lets the state machine enter the
            // death state before the check.
            enemy.healthComponent.TakeDamage(new DamageInfo { damage = 1000f });
            Engine.Frame();
            Assert.IsType<GenericCharacterDeath>(BodyState(enemy));
            Assert.Empty(Playing("WB_Death"));
            wb.healthComponent.TakeDamage(new DamageInfo { damage = 1000f });
            Engine.Frame();
            Assert.IsType<GenericCharacterDeath>(BodyState(wb));
            // The single WB_Death source must sit at Whitebeard's position.
            Assert.Equal(wb.transform.position, Assert.Single(Playing("WB_Death")).transform.position);
        }

        [Fact]
        public void JumpCrossfadesToJumpChargeWithTheJumpSound()
        {
            CharacterBody wb = Whitebeard(Vector3.zero);
            Animator animator = AnimatorOf(wb);
            // 0.3 s without input leaves the body in Idle, where the crossfade starts.
            Hold(wb, 0.3f);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Body.Idle"));
            Hold(wb, 0.1f, jump: true);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Body.JumpCharge"));
            Assert.Single(Playing("Jump"));
        }

        [Fact]
        public void WalkingOffALedgeLoopsAndSpeedParametersFollowTheGroundSpeed()
        {
            // A 100-wide ledge with its top at y 3. The body starts at its centre, about 50 units
            // from the edge.
            Ledge(new Vector3(0, 3, 0), 100f);
            CharacterBody wb = Whitebeard(new Vector3(0, 3, 0));
            Animator animator = AnimatorOf(wb);
            Hold(wb, 0.3f);
            // Standing still clamps both rates to 0.1; walking at 7 gives 1 and 7 / 10.15; 35 caps walk at 4.
            Assert.Equal(0.1f, animator.GetFloat("wbWalkSpeed"), 0.01f);
            Assert.Equal(0.1f, animator.GetFloat("wbRunSpeed"), 0.01f);
            wb.inputBank.moveVector = Vector3.forward;
            Hold(wb, 1f);
            Assert.Equal(1f, animator.GetFloat("wbWalkSpeed"), 0.01f);
            // 7 / 10.15 ≈ 0.69 and, below, 35 / 10.15 ≈ 3.45: the run rate follows the speed and
            // isn't capped at 35, unlike the walk rate.
            Assert.Equal(7f / 10.15f, animator.GetFloat("wbRunSpeed"), 0.01f);
            wb.moveSpeed = 35f;
            Hold(wb, 0.8f);
            Assert.Equal(4f, animator.GetFloat("wbWalkSpeed"), 0.01f);
            Assert.Equal(35f / 10.15f, animator.GetFloat("wbRunSpeed"), 0.01f);

            // Steps forward one fixed step at a time until the body leaves the ground; the
            // 180-frame bound ends the loop if it never does.
            for (int frame = 0; frame < 180 && wb.characterMotor.isGrounded; frame++) Hold(wb, Time.fixedDeltaTime);
            Hold(wb, 0.1f);
            Assert.False(wb.characterMotor.isGrounded);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Body.JumpLoop"));
            // Walking off an edge must not play the Jump sound.
            Assert.Empty(Playing("Jump"));
        }

        [Fact]
        public void AimTiltPitchesChestAndWeaponWithinLimits()
        {
            CharacterBody wb = Whitebeard(Vector3.zero);
            ChildLocator locator = wb.modelLocator.modelTransform.GetComponent<ChildLocator>();
            Transform chest = locator.FindChild("BodyTilt"), weapon = locator.FindChild("AimBisento");
            Quaternion chestRest = chest.localRotation, weaponRest = weapon.localRotation;
            // Weapon offset from the chest at rest, compared below with its tilted version.
            Vector3 armRest = weapon.localPosition - chest.localPosition;
            wb.inputBank.moveVector = Vector3.forward;

            // Each frame tilts the restored pose again, so a held aim settles at the limit.
            void Aim(Vector3 aim, float limit, bool attack = false)
            {
                wb.inputBank.aimDirection = aim;
                // Plain aims hold for 1 s to settle; an attack aim holds 0.2 s with the primary
                // pressed.
                Hold(wb, attack ? 0.2f : 1f, primary: attack);
                Vector3 arm = weapon.localPosition - chest.localPosition;
                // The angle from rest must match the limit within 0.5°.
                Assert.Equal(limit, Quaternion.Angle(chestRest, chest.localRotation), 0.5f);
                Assert.Equal(Mathf.Sign(aim.y), Mathf.Sign(chest.forward.y));
                Assert.NotEqual(armRest, arm);
                // The weapon turns with the chest about the chest's pivot.
                Quaternion tilt = chest.localRotation * Quaternion.Inverse(chestRest);
                Assert.True(Quaternion.Angle(tilt * weaponRest, weapon.localRotation) < 0.01f);
                Assert.True(Vector3.Distance(tilt * armRest, arm) < 0.001f);
            }
            Aim(Vector3.up, 35f);
            Aim(Vector3.down, 45f);
            // Aiming up again after down returns to 35°, so the tilt doesn't build up from one aim
            // to the next.
            Aim(Vector3.up, 35f);
            // While attacking, the limit drops to 14° and Attack1 must be playing.
            Aim(Vector3.up, 14f, attack: true);
            Assert.True(AnimatorOf(wb).GetCurrentAnimatorStateInfo(0).IsName("Body.Attack1"));
        }

        public override void Dispose()
        {
            foreach (GameObject ledge in ledges) Object.Destroy(ledge);
            base.Dispose();
        }
    }
}

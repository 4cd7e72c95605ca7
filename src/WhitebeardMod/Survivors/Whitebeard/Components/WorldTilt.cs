/*
 * Registers and runs the World Tilt special skill. On its first call Initialize creates two hidden
 * buffs, registers the WorldTilt state and hooks body start so every body gets a WorldTiltGravity.
 * Every call then replaces the prefab's special slot with a new family holding a
 * WorldTiltGroundedSkillDef, reusing the icon of the old first variant. WorldTiltGravity watches
 * those buffs: a rise in launch stacks throws non-player bodies upward, and the low-gravity buff
 * cancels most of gravity while airborne. The skill def allows use only while grounded.
 */
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using WhitebeardMod.Modules;
using WhitebeardMod.Survivors.Whitebeard.SkillStates;

namespace WhitebeardMod.Survivors.Whitebeard.Components
{
    public static class WorldTiltContent
    {
        public const float Cooldown = 45f;
        public const float FloatDuration = 15f;
        public const float GravityFraction = 0.15f;
        public const float LaunchSpeed = 14f;
        public const float HeightVariation = 1f;
        public const float DamageCoefficient = 12f;
        public const float StunDuration = 10f;
        /// <summary>
        /// This guards the one-time buff, state and event registration; the slot replacement below
        /// runs on every call.
        /// </summary>
        private static bool registered;
        public static BuffDef LowGravityBuff { get; private set; }
        public static BuffDef LaunchBuff { get; private set; }

        public static void Initialize(GameObject bodyPrefab)
        {
            if (!registered)
            {
                registered = true;
                LowGravityBuff = MakeBuff("WhitebeardWorldTiltLowGravity", false);
                LaunchBuff = MakeBuff("WhitebeardWorldTiltLaunch", true);
                Content.AddEntityState(typeof(WorldTilt));
                CharacterBody.onBodyStartGlobal += AttachReceiver;
            }
            SkillLocator skills = bodyPrefab.GetComponent<SkillLocator>();
            // The icon is read before the old slot is destroyed and is null when there is no
            // special or no variant.
            Sprite icon = skills.special && skills.special.skillFamily && skills.special.skillFamily.variants.Length != 0
                ? skills.special.skillFamily.variants[0].skillDef.icon : null;
            // DestroyImmediate removes the old GenericSkill at once, before the replacement slot
            // is created.
            if (skills.special) UnityEngine.Object.DestroyImmediate(skills.special);
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special, false);
            string prefix = WhitebeardSurvivor.TOKEN_PREFIX;
            SkillDef tilt = Skills.CreateSkillDef<WorldTiltGroundedSkillDef>(new SkillDefInfo {
                skillName = "WhitebeardWorldTilt", skillNameToken = prefix + "WORLD_TILT_NAME",
                skillDescriptionToken = prefix + "WORLD_TILT_DESCRIPTION", skillIcon = icon,
                activationState = new SerializableEntityStateType(typeof(WorldTilt)),
                activationStateMachineName = "Body", interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = Cooldown, baseMaxStock = 1, rechargeStock = 1, requiredStock = 1,
                stockToConsume = 1, resetCooldownTimerOnUse = true, fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false, mustKeyPress = true, beginSkillCooldownOnSkillEnd = true,
                isCombatSkill = true, canceledFromSprinting = false, cancelSprintingOnActivation = true,
                forceSprintDuringState = false });
            Skills.AddSpecialSkills(bodyPrefab, tilt);
            LanguageAPI.Add(prefix + "WORLD_TILT_NAME", "World Tilt");
            LanguageAPI.Add(prefix + "WORLD_TILT_DESCRIPTION", "Become invulnerable while casting. Four expanding waves deal 1200% damage once per enemy within 60m, launch them and stun susceptible enemies for 10 seconds. Affected enemies and players experience reduced gravity for 15 seconds.");
        }

        private static BuffDef MakeBuff(string name, bool stacks)
        {
            BuffDef buff = ScriptableObject.CreateInstance<BuffDef>(); buff.name = name;
            // The launch buff stacks so each application raises the count WorldTiltGravity
            // compares; only the presence of the low-gravity buff matters.
            buff.canStack = stacks; buff.isDebuff = false; buff.isHidden = true; buff.buffColor = Color.white;
            Content.AddBuffDef(buff); return buff;
        }

        private static void AttachReceiver(CharacterBody body)
        {
            // Dormant on every character; entirely inert without one of its buffs.
            if (body && !body.GetComponent<WorldTiltGravity>()) body.gameObject.AddComponent<WorldTiltGravity>();
        }
    }

    [DisallowMultipleComponent]
    public sealed class WorldTiltGravity : MonoBehaviour
    {
        private CharacterBody body;
        private CharacterMotor motor;
        private Rigidbody rigidBody;
        private int previousLaunchCount;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            rigidBody = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (!body || !body.healthComponent || !body.healthComponent.alive) return;
            if (!WorldTiltContent.LaunchBuff || !WorldTiltContent.LowGravityBuff) return;
            // The stack count is tracked on every copy before the authority check, so stacks
            // already present are never mistaken for a new launch later.
            int launchCount = body.GetBuffCount(WorldTiltContent.LaunchBuff);
            bool newLaunch = launchCount > previousLaunchCount;
            previousLaunchCount = launchCount;
            if (!Util.HasEffectiveAuthority(gameObject)) return;

            // Player-controlled bodies receive no launch, only the reduced gravity.
            if (newLaunch && !body.isPlayerControlled)
            {
                float gravity = Mathf.Max(0.01f, Mathf.Abs(Physics.gravity.y) * WorldTiltContent.GravityFraction);
                // This is v²/2g with launch gravity: if gravity magnitude is 30, launch gravity is
                // 4.5 and the nominal height is 14²/9, about 21.8.
                float displacement = WorldTiltContent.LaunchSpeed * WorldTiltContent.LaunchSpeed / (2f * gravity);
                // The height is varied by up to ±1, floored at 0.1, then turned back into a speed;
                // with zero variation the result equals LaunchSpeed.
                float targetHeight = Mathf.Max(0.1f, displacement + UnityEngine.Random.Range(-WorldTiltContent.HeightVariation, WorldTiltContent.HeightVariation));
                float launchVelocity = Mathf.Sqrt(2f * gravity * targetHeight);
                if (motor && motor.enabled)
                {
                    // Forcing unground for 0.1s keeps the motor from snapping back to the ground
                    // on the same tick.
                    motor.Motor.ForceUnground(0.1f);
                    Vector3 velocity = motor.velocity; velocity.y = launchVelocity; motor.velocity = velocity;
                }
                else if (rigidBody && !rigidBody.isKinematic)
                {
                    Vector3 velocity = rigidBody.velocity; velocity.y = launchVelocity; rigidBody.velocity = velocity;
                }
            }

            // Subtracting 0.85 of gravity each tick leaves 15% in effect, matching
            // GravityFraction. Rigidbody force is applied only when there is no motor at all.
            if (!body.HasBuff(WorldTiltContent.LowGravityBuff)) return;
            // Gravity is only counteracted while airborne; doing so on the ground fights
            // the motor and reads as a launch.
            if (motor && motor.enabled && !motor.isGrounded && !body.isFlying)
                motor.velocity -= Physics.gravity * 0.85f * Time.fixedDeltaTime;
            else if (!motor && rigidBody && !rigidBody.isKinematic && rigidBody.useGravity)
                rigidBody.AddForce(-Physics.gravity * 0.85f, ForceMode.Acceleration);
        }
    }

    public sealed class WorldTiltGroundedSkillDef : SkillDef
    {
        private static bool IsGrounded(GenericSkill slot)
        {
            if (!slot) return false;
            CharacterMotor motor = slot.GetComponent<CharacterMotor>();
            return motor && motor.isGrounded;
        }

        /// <summary>
        /// The skill reports not ready and refuses execution while airborne or when the slot's
        /// object has no CharacterMotor.
        /// </summary>
        public override bool IsReady(GenericSkill skillSlot)
        {
            return IsGrounded(skillSlot) && base.IsReady(skillSlot);
        }

        public override bool CanExecute(GenericSkill skillSlot)
        {
            return IsGrounded(skillSlot) && base.CanExecute(skillSlot);
        }
    }
}

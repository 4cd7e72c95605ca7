using RoR2;
using UnityEngine;
using WhitebeardMod.Modules;
using WhitebeardMod.Survivors.Whitebeard.SkillStates;

namespace WhitebeardMod.Survivors.Whitebeard.Components
{
    // Arms the air-jump at the launch edge without granting a second jump. The jump
    // is accepted only after the CharacterMotor has truly left the ground.
    public sealed class WhitebeardLeapMemory : MonoBehaviour
    {
        private CharacterMotor motor;
        private bool available, seenAir, jumpAvailable;
        private float expires;

        /// <summary>
        /// One use per arming, and only while airborne and alive. The flag is cleared before the
        /// velocity change, so a repeat call returns false.
        /// </summary>
        public bool TryLeapJump(CharacterBody body)
        {
            if (!jumpAvailable || !motor || motor.isGrounded || !body || !body.healthComponent || !body.healthComponent.alive)
                return false;
            jumpAvailable = false;

            Vector3 desired = motor.velocity;
            InputBankTest input = body.inputBank;
            Vector3 steer = input ? Vector3.ProjectOnPlane(input.moveVector, Vector3.up) : Vector3.zero;
            if (steer.sqrMagnitude > 0.01f)
            {
                // Combine momentum with only the player's current air steering, keeping
                // the existing horizontal speed as the upper bound when it is larger.
                Vector3 horizontal = Vector3.ProjectOnPlane(desired, Vector3.up);
                // The cap is the larger of the current speed and moveSpeed. Moving at 20 with
                // moveSpeed 7 caps at 20; moving at 3 caps at 7.
                horizontal = Vector3.ClampMagnitude(horizontal + steer.normalized * body.moveSpeed,
                    Mathf.Max(horizontal.magnitude, body.moveSpeed));
                desired.x = horizontal.x;
                desired.z = horizontal.z;
            }
            // Never lowers existing upward speed. It gives at least 85% of jumpPower.
            desired.y = Mathf.Max(desired.y, body.jumpPower * 0.85f);
            motor.velocity = desired;
            WBSfx.Play("Jump", transform.position, null, 0.8f, 90f);
            return true;
        }

        private void Awake() { motor = GetComponent<CharacterMotor>(); }

        public void Arm()
        {
            available = true; jumpAvailable = true; seenAir = false;
            // The Consume window lasts 20s. Expiry clears only available, while jumpAvailable
            // survives until landing.
            expires = Time.time + 20f;
        }

        private void FixedUpdate()
        {
            if ((!available && !jumpAvailable) || !motor) return;
            if (!motor.isGrounded) seenAir = true;
            // Touching ground after having been airborne ends both the jump and the Consume
            // window.
            if (seenAir && motor.isGrounded) jumpAvailable = available = false;
            if (Time.time >= expires) available = false;
        }

        public bool Consume()
        {
            if (!available || !motor || motor.isGrounded || Time.time >= expires) return false;
            available = false;
            jumpAvailable = false;
            return true;
        }
    }
}

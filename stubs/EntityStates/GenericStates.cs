// Stand-in of the game's common character states (not the game's code), written from the callers:
// the main state that turns input into movement, jumps and skills, death, idle and stun.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    /// <summary>
    /// Each fixed step on the authority: moves by the input, jumps through ProcessJump and runs the
    /// skills whose buttons are held (a key-press skill needs a fresh press).
    /// </summary>
    public class GenericCharacterMain : BaseState
    {
        public bool jumpInputReceived;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !inputBank) return;
            Vector3 move = inputBank.moveVector;
            if (characterBody) characterBody.isSprinting = inputBank.sprint.down && move.sqrMagnitude > 0.01f;
            if (characterMotor) characterMotor.moveDirection = move;
            if (characterDirection) characterDirection.moveVector = move;
            Animator animator = GetModelAnimator(); if (animator) { animator.SetBool("isMoving", move.sqrMagnitude > 0.01f); animator.SetBool("isSprinting", characterBody && characterBody.isSprinting); }
            jumpInputReceived = inputBank.jump.justPressed;
            ProcessJump();
            SkillLocator skills = skillLocator;
            if (!skills) return;
            HandleSkill(skills.primary, inputBank.skill1);
            HandleSkill(skills.secondary, inputBank.skill2);
            HandleSkill(skills.utility, inputBank.skill3);
            HandleSkill(skills.special, inputBank.skill4);
        }

        static void HandleSkill(GenericSkill slot, InputBankTest.ButtonState button)
        {
            if (slot && slot.skillDef && button.down && (!slot.skillDef.mustKeyPress || button.justPressed)) slot.ExecuteIfReady();
        }

        public virtual void ProcessJump() { ProcessJump(false); }

        /// <summary>Runs through the hooks added to On.EntityStates.GenericCharacterMain.ProcessJump_bool.</summary>
        public virtual void ProcessJump(bool ignoreRequirements)
        {
            global::On.EntityStates.GenericCharacterMain.Run(this, ignoreRequirements);
        }

        /// <summary>Jumps on a received press when grounded or with jumps left, or always when forced.</summary>
        internal void OriginalProcessJump(bool ignoreRequirements)
        {
            if (!jumpInputReceived || !characterBody || !characterMotor) return;
            jumpInputReceived = false;
            if (!ignoreRequirements && !characterMotor.isGrounded && characterMotor.jumpCount >= characterBody.maxJumpCount) return;
            Vector3 velocity = characterMotor.velocity;
            velocity.y = characterBody.jumpPower;
            characterMotor.velocity = velocity;
            characterMotor.Motor.ForceUnground();
            characterMotor.jumpCount++;
        }
    }

    public class GenericCharacterDeath : BaseState
    {
        /// <summary>Runs through the hooks added to On.EntityStates.GenericCharacterDeath.OnEnter.</summary>
        public override void OnEnter() { global::On.EntityStates.GenericCharacterDeath.Run(this); }

        /// <summary>The body stops moving.</summary>
        internal void OriginalOnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class Idle : EntityState { }

    /// <summary>Holds the body still for stunDuration, then returns to the main state.</summary>
    public class StunState : BaseState
    {
        public float stunDuration;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}

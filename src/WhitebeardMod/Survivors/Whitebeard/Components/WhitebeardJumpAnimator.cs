/*
 * Keeps the animator's Body layer in step with the character motor. Each Update first binds and
 * validates the model's animator, then feeds the walk and run speed multipliers, mirrors the
 * grounded flag, detects jumps from a rising jump count, and while airborne cross-fades out of
 * ground locomotion into the jump charge or loop state. A controller missing the required layer,
 * states or parameters logs an error and disables the component. Copies without authority derive
 * speed from sampled position changes instead of motor velocity. OnEnable resets sampling and
 * timers so the grounded and jump-count baselines are taken again on the next successful bind.
 */
using RoR2;
using System.Linq;
using UnityEngine;

namespace WhitebeardMod.Survivors.Whitebeard.Components
{
    // Drives the layered grounded↔air crossfades from the actual CharacterMotor state.
    // Grounded input never waits for parameters or collision events.
    [DisallowMultipleComponent]
    public sealed class WhitebeardJumpAnimator : MonoBehaviour
    {
        private static readonly int Grounded = Animator.StringToHash("wbGrounded");
        private static readonly int Jump = Animator.StringToHash("wbJump");
        private static readonly int Fall = Animator.StringToHash("wbFall");
        private static readonly int WalkSpeed = Animator.StringToHash("wbWalkSpeed");
        private static readonly int RunSpeed = Animator.StringToHash("wbRunSpeed");
        private static readonly int ChargeState = Animator.StringToHash("Body.JumpCharge");
        private static readonly int LoopState = Animator.StringToHash("Body.JumpLoop");

        /// <summary>
        /// These are the speeds at which each multiplier equals 1; a ground speed of 14 gives walk
        /// 2.0 and run about 1.38.
        /// </summary>
        private const float WalkReferenceSpeed = 7f;
        private const float RunReferenceSpeed = 10.15f;

        private bool hasWalkSpeed;
        private bool hasRunSpeed;

        private CharacterMotor motor;
        private CharacterBody body;
        private Vector3 samplePosition;
        private float sampleTime;
        private float remoteSpeed;
        private ModelLocator locator;
        private Animator animator;
        private int bodyLayer;
        private bool initialized, wasGrounded;
        private int previousJumpCount;
        /// <summary>
        /// This is true when the ground is left within 0.15s of a detected jump, and it selects
        /// JumpCharge rather than JumpLoop as the air entry.
        /// </summary>
        private bool flightStartedByJump;
        private bool checkedController;
        private float lastJumpTime = float.NegativeInfinity;
        private float lastAirEntryTime = float.NegativeInfinity;

        private void Awake()
        {
            motor = GetComponent<CharacterMotor>();
            body = GetComponent<CharacterBody>();
            locator = GetComponent<ModelLocator>();
        }

        private void OnEnable()
        {
            samplePosition = transform.position;
            sampleTime = Time.time;
            remoteSpeed = 0f;
            initialized = false;
            lastAirEntryTime = float.NegativeInfinity;
            checkedController = false;
            lastJumpTime = float.NegativeInfinity;
        }

        private bool BindAnimator()
        {
            if (!motor || !locator || !locator.modelTransform)
                return false;
            Animator resolved = locator.modelTransform.GetComponent<Animator>();
            if (!resolved || !resolved.runtimeAnimatorController)
                return false;
            // A different animator, for example on a replaced model, forces the controller check
            // and the grounded and jump baselines to run again.
            if (resolved != animator)
            {
                animator = resolved;
                checkedController = false;
                initialized = false;
            }
            if (!checkedController)
            {
                bodyLayer = animator.GetLayerIndex("Body");
                if (bodyLayer < 0 || !HasParameter(Grounded, AnimatorControllerParameterType.Bool)
                    || !HasParameter(Jump, AnimatorControllerParameterType.Trigger) || !HasParameter(Fall, AnimatorControllerParameterType.Trigger)
                    || !animator.HasState(bodyLayer, ChargeState) || !animator.HasState(bodyLayer, LoopState))
                {
                    Log.Error("Whitebeard jump: expected Body layer with JumpCharge/JumpLoop states, wbGrounded Bool, wbJump/wbFall Triggers. Rebuild the updated assetbundle.");
                    enabled = false;
                    return false;
                }
                hasWalkSpeed = HasParameter(WalkSpeed, AnimatorControllerParameterType.Float);
                hasRunSpeed = HasParameter(RunSpeed, AnimatorControllerParameterType.Float);
                checkedController = true;
                // Clearing leftover triggers at bind time keeps a stale jump or fall from firing
                // on the first transition.
                animator.ResetTrigger(Jump);
                animator.ResetTrigger(Fall);
            }
            return true;
        }

        private bool HasParameter(int hash, AnimatorControllerParameterType type)
        {
            // This is a linear scan of the controller's parameters, run only during the one-time
            // controller check.
            foreach (AnimatorControllerParameter parameter in animator.parameters)
                if (parameter.nameHash == hash && parameter.type == type)
                    return true;
            return false;
        }

        private void Update()
        {
            if (!BindAnimator()) return;
            float speed = Vector3.ProjectOnPlane(motor.velocity, Vector3.up).magnitude;
            if (body && !body.hasEffectiveAuthority)
            {
                // Position-derived ground speed keeps replicated root-motion characters
                // cycling even though their authoritative CharacterMotor is elsewhere.
                float delta = Time.time - sampleTime;
                // Speed is sampled over windows of at least 0.12s, so 1.2 units moved in 0.12s
                // gives 10. A horizontal move above 25 units in one window is taken as a teleport
                // and gives 0 instead of a spike.
                if (delta >= 0.12f)
                {
                    Vector3 moved = transform.position - samplePosition;
                    moved.y = 0f;
                    remoteSpeed = moved.magnitude <= 25f ? moved.magnitude / delta : 0f;
                    samplePosition = transform.position;
                    sampleTime = Time.time;
                }
                speed = remoteSpeed;
            }
            if (hasWalkSpeed)
                animator.SetFloat(WalkSpeed, Mathf.Clamp(speed / WalkReferenceSpeed, 0.1f, 4f), 0.08f, Time.deltaTime);
            if (hasRunSpeed)
                animator.SetFloat(RunSpeed, Mathf.Clamp(speed / RunReferenceSpeed, 0.1f, 4f), 0.08f, Time.deltaTime);
            bool grounded = motor.isGrounded;
            int jumps = motor.jumpCount;
            if (!initialized)
            {
                initialized = true; wasGrounded = grounded;
                previousJumpCount = jumps; flightStartedByJump = false;
            }
            // A jump counts only when jumpCount rises while the motor moves upward. The sound
            // plays only from ground locomotion or air states, so other states on the Body layer
            // stay silent.
            if (jumps > previousJumpCount && motor.velocity.y > 0.1f)
            {
                lastJumpTime = Time.time;
                AnimatorStateInfo current = animator.GetCurrentAnimatorStateInfo(bodyLayer);
                if (IsGroundLocomotion(current) || IsAirState(current))
                    WBSfx.Play("Jump", transform.position, null, 0.8f, 90f);
            }
            if (wasGrounded && !grounded)
                flightStartedByJump = Time.time - lastJumpTime <= 0.15f;
            animator.SetBool(Grounded, grounded);
            // Both triggers are cleared every frame, so air entry depends only on the cross-fade
            // below.
            animator.ResetTrigger(Jump); animator.ResetTrigger(Fall);

            if (!grounded)
            {
                AnimatorStateInfo current = animator.GetCurrentAnimatorStateInfo(bodyLayer);
                bool transitioning = animator.IsInTransition(bodyLayer);
                // During a transition the destination state decides; a ground state already fading
                // toward an air state is left alone.
                AnimatorStateInfo target = transitioning ? animator.GetNextAnimatorStateInfo(bodyLayer) : current;
                bool airTarget = transitioning && IsAirState(target);
                // Cross-fade into flight while a ground locomotion state is the target,
                // at most once per 100ms so the air clip is not restarted every frame.
                if (IsGroundLocomotion(target) && !airTarget
                    && Time.time - lastAirEntryTime >= 0.1f)
                {
                    // Normalized time 0 starts the chosen air state from its beginning over a
                    // 0.05s fade.
                    animator.CrossFadeInFixedTime(flightStartedByJump ? ChargeState : LoopState, 0.05f, bodyLayer, 0f);
                    lastAirEntryTime = Time.time;
                }
            }
            else { flightStartedByJump = false; lastAirEntryTime = float.NegativeInfinity; }
            wasGrounded = grounded; previousJumpCount = jumps;
        }

        private static bool IsAirState(AnimatorStateInfo state)
        {
            // These full layer paths must name the same states whose hashes BindAnimator checks.
            return state.IsName("Body.JumpCharge") || state.IsName("Body.JumpLoop");
        }

        private static bool IsGroundLocomotion(AnimatorStateInfo state)
        {
            return state.IsName("Body.Idle") || state.IsName("Body.Walk")
                || state.IsName("Body.Run") || state.IsName("Body.JumpLanding");
        }
    }
}

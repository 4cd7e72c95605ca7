/*
 * Leans the chest bone toward the player's vertical aim after the Animator has posed the model. It
 * also moves the weapon bone when that bone is not parented under the chest. LateUpdate binds the
 * bones lazily, smooths a pitch from the input bank's aim, rotates the chest in place about the
 * heading's sideways axis, and saves the pre-tilt local pose first. RestorePose writes that saved
 * pose back at the start of Update or FixedUpdate, whichever matches the Animator's update mode,
 * and again in LateUpdate, so the tilt never builds up over frames. The tilt runs only while the
 * Body layer is in a listed movement or attack state.
 */
using System;
using RoR2;
using UnityEngine;

namespace WhitebeardMod.Survivors.Whitebeard.Components
{
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(100)] // after RoR2 ModelLocator/Animator/IK, immediately before rendering.
    public sealed class WhitebeardBodyTilt : MonoBehaviour
    {
        ModelLocator locator;
        InputBankTest input;
        CharacterDirection direction;
        Transform model, chest, weapon;
        Animator animator;
        /// <summary>
        /// nextBind limits rebind attempts to one per second. pitch is the smoothed tilt in
        /// degrees, positive raising the weapon, and pitchVelocity is the state SmoothDamp carries
        /// between frames.
        /// </summary>
        float nextBind, pitch, pitchVelocity;
        /// <summary>
        /// applied and weaponApplied mean the saved pose fields hold a pre-tilt pose that
        /// RestorePose must write back. warned keeps the setup error to a single log per component.
        /// </summary>
        bool applied, weaponApplied, warned;
        Quaternion chestPose;
        Quaternion weaponRotation;
        Vector3 weaponPosition;
        int layer = -1;
        /// <summary>
        /// Limits are in degrees, and negative values act as 0. During attack states attackWeight,
        /// clamped to 0..1, scales both limits, so 35 up becomes 14 at .4. responseTime is the
        /// SmoothDamp smooth time, floored at .01 s.
        /// </summary>
        public float maxUpAngle = 35f, maxDownAngle = 45f, attackWeight = .4f, responseTime = .1f;
        void Awake()
        {
            locator = GetComponent<ModelLocator>();
            input = GetComponent<InputBankTest>();
            direction = GetComponent<CharacterDirection>();
        }
        void RestorePose()
        {
            if (applied && chest) chest.localRotation = chestPose;
            if (weaponApplied && weapon)
            {
                weapon.localPosition = weaponPosition;
                weapon.localRotation = weaponRotation;
            }
            // Clearing the flags makes a second call in the same frame write nothing, so the extra
            // calls from Bind and LateUpdate are harmless.
            applied = weaponApplied = false;
        }
        // Update runs before Animator writes the authored movement pose; FixedUpdate covers
        // the valid transient case where the Animator has updated zero times this frame.
        void Update()
        {
            if (!animator || animator.updateMode != AnimatorUpdateMode.AnimatePhysics)
                RestorePose();
        }
        void FixedUpdate()
        {
            if (animator && animator.updateMode == AnimatorUpdateMode.AnimatePhysics)
                RestorePose();
        }
        /// <summary>
        /// Returns true only when the chest, weapon, Animator and Body layer are all valid for the
        /// current model. If the model is unchanged and still bound, it returns at once. Otherwise
        /// it retries at most once per second and restores the old pose first, because the cached
        /// bones may belong to a model that has been replaced.
        /// </summary>
        bool Bind()
        {
            if (!locator)
                locator = GetComponent<ModelLocator>();
            if (!input)
                input = GetComponent<InputBankTest>();
            if (!direction)
                direction = GetComponent<CharacterDirection>();
            if (!locator || !locator.modelTransform || !input) return false;
            if (model == locator.modelTransform && chest && weapon && animator && layer >= 0) return true;
            if (Time.time < nextBind) return false;
            nextBind = Time.time + 1f;
            RestorePose();
            model = locator.modelTransform;
            ChildLocator transforms = model.GetComponent<ChildLocator>();
            chest = transforms ? transforms.FindChild("BodyTilt") : null;
            weapon = transforms ? transforms.FindChild("AimBisento") : null;
            animator = model.GetComponent<Animator>();
            layer = animator ? animator.GetLayerIndex("Body") : -1;
            // Rejects bones that are missing, equal to the model or to each other, outside the
            // model, or with the chest under the weapon. Nulling chest makes the fast path fail,
            // so binding is tried again after the one-second wait.
            if (!chest || !weapon || chest == model || weapon == model || chest == weapon ||
                !chest.IsChildOf(model) || !weapon.IsChildOf(model) || chest.IsChildOf(weapon) ||
                !animator || layer < 0)
            {
                chest = null;
                if (!warned)
                {
                    Debug.LogError("[WB AimTilt] ChildLocator requires BodyTilt -> Chest and AimBisento -> Bisento bone; Body Animator layer required.");
                    warned = true;
                }
                return false;
            }
            Debug.Log("[WB AimTilt] Ready: " + chest.name + " + " + weapon.name);
            return true;
        }
        /// <summary>
        /// Names carry the "Body." layer prefix. A state in neither this list nor IsMovement
        /// switches the tilt off.
        /// </summary>
        static bool IsAttack(AnimatorStateInfo state)
        {
            return state.IsName("Body.Attack1") || state.IsName("Body.Attack2") ||
                   state.IsName("Body.Attack3") || state.IsName("Body.AirAttack1") ||
                   state.IsName("Body.AirAttack2");
        }
        static bool IsMovement(AnimatorStateInfo state)
        {
            return state.IsName("Body.Idle") || state.IsName("Body.Walk") ||
                   state.IsName("Body.Run") || state.IsName("Body.JumpCharge") ||
                   state.IsName("Body.JumpLoop") || state.IsName("Body.JumpLanding");
        }
        void LateUpdate()
        {
            if (!Bind()) return;
            RestorePose();
            // The pose is already restored here, so returning leaves the authored animation
            // untouched.
            if (!animator.enabled || Time.deltaTime <= 0f) return;
            AnimatorStateInfo currentState = animator.GetCurrentAnimatorStateInfo(layer);
            AnimatorStateInfo nextState = animator.IsInTransition(layer)
                ? animator.GetNextAnimatorStateInfo(layer)
                : currentState;
            // The current state and any transition target must both be listed. Otherwise pitch and
            // its velocity reset to zero, so the tilt eases back in from level later.
            if (!IsMovement(currentState) && !IsAttack(currentState) ||
                !IsMovement(nextState) && !IsAttack(nextState))
            {
                pitch = pitchVelocity = 0f;
                return;
            }
            float limitWeight = IsAttack(currentState) || IsAttack(nextState)
                ? Mathf.Clamp01(attackWeight) : 1f;
            Vector3 aim = input.aimDirection;
            // A near-zero aim keeps the previous pitch but applies no tilt this frame.
            if (aim.sqrMagnitude < .001f)
                return;
            aim.Normalize();
            // Positive pitch raises the muzzle; +90 would be perfectly upward.
            float target = Mathf.Atan2(aim.y, new Vector2(aim.x, aim.z).magnitude) * Mathf.Rad2Deg;
            float limitUp = Mathf.Max(0f, maxUpAngle) * limitWeight;
            float limitDown = Mathf.Max(0f, maxDownAngle) * limitWeight;
            float clamped = Mathf.Clamp(target, -limitDown, limitUp);
            pitch = Mathf.SmoothDamp(pitch, clamped, ref pitchVelocity,
                Mathf.Max(.01f, responseTime), Mathf.Infinity, Time.deltaTime);
            // Clamped again because pitch carried over from a movement state can exceed the
            // smaller attack limits. For example, 35° drops to 14° right away.
            pitch = Mathf.Clamp(pitch, -limitDown, limitUp);
            // The model's transverse local axis under its heading, not global right.
            Vector3 planarForward = Vector3.ProjectOnPlane(direction ? direction.forward : transform.forward, Vector3.up).normalized;
            if (planarForward.sqrMagnitude < .01f)
                return;
            // Cross(up, forward) is the heading's right axis. Rotating by -pitch about it raises
            // the front for a positive pitch.
            Vector3 transverse = Vector3.Cross(Vector3.up, planarForward).normalized;
            Quaternion rotation = Quaternion.AngleAxis(-pitch, transverse);
            Vector3 pivot = chest.position;
            chestPose = chest.localRotation;
            // A weapon under the chest already follows the chest rotation. Only a separate weapon
            // is orbited around the chest pivot and has its local pose saved for restoring.
            bool separateWeapon = !weapon.IsChildOf(chest);
            Vector3 originalWeaponPosition = weapon.position;
            Quaternion originalWeaponRotation = weapon.rotation;
            if (separateWeapon)
            {
                weaponPosition = weapon.localPosition;
                weaponRotation = weapon.localRotation;
            }
            // This is after animation and before rendering: no AimOrigin, prefab, or
            // scalar-root orientation is added over the chest's authored twist/spine.
            chest.rotation = rotation * chest.rotation;
            applied = true;
            if (separateWeapon)
            {
                // Example: a weapon 1 m ahead of the pivot at a 30° pitch ends up about 0.87 m
                // ahead and 0.5 m up.
                weapon.position = pivot + rotation * (originalWeaponPosition - pivot);
                weapon.rotation = rotation * originalWeaponRotation;
                weaponApplied = true;
            }
        }
        /// <summary>
        /// Zeroing pitch means a re-enabled component starts level instead of snapping to an old
        /// angle.
        /// </summary>
        void OnDisable()
        {
            RestorePose();
            pitch = pitchVelocity = 0f;
        }
    }
}

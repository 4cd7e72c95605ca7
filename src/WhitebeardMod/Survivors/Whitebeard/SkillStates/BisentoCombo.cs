/*
 * A grounded three-swing and aerial two-swing melee combo runs as an entity state, and a small
 * component carries the next swing index from one use of the skill to the next. OnEnter picks the
 * swing, converts 24 fps frame timings into seconds scaled by attack speed, cross-fades the body
 * clip and builds an OverlapAttack over the "BisentoGroup" hitboxes. FixedUpdate advances a swing
 * clock, fires swept attacks inside the hit window, freezes the clip briefly on the first hit, and
 * then either chains into a new instance or returns to the main state. OnExit stores the follow-up
 * step with a grace deadline, puts back the shared hitbox list and blends the animator to a
 * movement clip. The shared HitBoxGroup's hitBoxes array is swapped on every tick, so the restore
 * in OnExit must run whenever OnEnter got past the group lookup.
 */
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using RoR2;

namespace WhitebeardMod.Survivors.Whitebeard.SkillStates
{
    public sealed class BisentoCombo : BaseSkillState
    {
        /// <summary>
        /// A value of -1 means the authority asks BisentoComboMemory for the step; a chained
        /// instance sets it explicitly before entering.
        /// </summary>
        public int swingIndex = -1;
        private bool airSwing;
        private int layer = -1;
        private bool redirectedToDive;
        /// <summary>
        /// Float parameter that drives clip playback speed; it is set to attackSpeed on entry and
        /// to 0 while hit stop is active.
        /// </summary>
        private static readonly int Playback = Animator.StringToHash("wbAttackSpeed");
        /// <summary>
        /// Ground swing lengths in 24 fps frames, e.g. Frames[2] = 29 gives 29 / 24 ≈ 1.21 s at
        /// attack speed 1 and ≈ 0.60 s at attack speed 2.
        /// </summary>
        private static readonly float[] Frames = { 19f, 19f, 29f };
        private static readonly float[] FirstHit = { 5f, 7f, 7f };
        private static readonly float[] LastHit = { 10f, 12f, 11f };
        /// <summary>
        /// Air tables have only two entries because air swings clamp to index 1, and every air
        /// swing lasts a fixed 15 frames.
        /// </summary>
        private static readonly float[] AirFirstHit = { 5f, 5f };
        private static readonly float[] AirLastHit = { 10f, 10f };
        private static readonly float[] Damage = { 3f, 3f, 5f };
        /// <summary>
        /// Metres of forward root motion spread over the StepStartFrame–StepEndFrame window of each
        /// grounded swing.
        /// </summary>
        private static readonly float[] StepDistance = { 1.65f, 1.275f, 1.875f };
        private static readonly float[] StepStartFrame = { 2f, 3f, 4f };
        private static readonly float[] StepEndFrame = { 9f, 11f, 10f };
        /// <summary>
        /// World-space size of the ground assist box; UpdateGroundHitbox divides it by the parent's
        /// scale so the box keeps this size in the world.
        /// </summary>
        private static readonly Vector3 GroundHitboxSize = new Vector3(3.5f, 2.8f, 5f);
        private static readonly float[] ReturnBlendSeconds = { 0.24f, 0.28f, 0.12f };
        private static readonly string[] SwingSounds = { "WB_Slash_01", "WB_Slash_02", "WB_Slash_03" };
        private const float GroundHitboxForward = 3f;
        private const float TurnSpeedDegrees = 720f;
        /// <summary>
        /// Fraction of move speed allowed during the swing; it is also added to the aim-mode
        /// duration.
        /// </summary>
        private const float AttackMoveFraction = 0.2f;
        /// <summary>
        /// Length of the late press buffer and also of the post-hit glide in the air.
        /// </summary>
        private const float InputBufferSeconds = 0.3f;
        /// <summary>
        /// How long a remembered follow-up step stays valid after a natural finish; it is also the
        /// upper clamp on the return blend time.
        /// </summary>
        private const float ComboGraceSeconds = 0.35f;
        private BisentoComboMemory comboMemory;
        private bool bufferedPress;
        private bool wasButtonDown;
        private bool finishedNaturally;
        private float attackSpeed;
        private const float LightHitStopSeconds = 0.04f;
        private const float HeavyHitStopSeconds = 0.06f;
        /// <summary>
        /// Advances only outside hit stop, so a hit delays the hit window, the trail, the steps and
        /// the end of the swing together.
        /// </summary>
        private float swingClock;
        private float hitStopRemaining;
        /// <summary>
        /// A fixedAge deadline; it stays 0 until an air hit, so SlowAirDescent does nothing before
        /// then.
        /// </summary>
        private float glideUntil;
        private bool hitStopUsed;
        private bool playbackPaused;
        private Vector3 forwardDirection;
        private Transform groundAssist;
        private HitBox bladeHitbox;
        private HitBox groundHitbox;
        private HitBox[] originalHitboxes;
        private HitBox[] groundedHitboxes;
        private HitBox[] airHitboxes;
        private HitBoxGroup activeGroup;
        private float stepStart;
        private float stepEnd;
        private float previousStepFraction;
        private Animator modelAnimator;
        private float duration;
        private float hitStart;
        private float hitEnd;
        private bool fired;
        private bool chaining;
        private bool validAnimation;
        private bool groundImpactPlayed;
        private bool swingSoundPlayed;
        private const float Attack3ImpactScale = 0.65f;
        private const float Attack3ImpactForward = 3f;
        private const float Attack3ImpactFrameOffset = 9f;
        private OverlapAttack attack;
        /// <summary>
        /// Blade poses from the two most recent UpdateGroundHitbox calls; FireSweptAttack
        /// interpolates between them.
        /// </summary>
        private Vector3 previousBladePosition;
        private Vector3 currentBladePosition;
        private Quaternion previousBladeRotation;
        private Quaternion currentBladeRotation;
        private bool hasBladeSample;
        /// <summary>
        /// True only once a previous sample exists, so the first tick fires an unswept attack.
        /// </summary>
        private bool canSweepBlade;
        private float previousSwingClock;
        private WhitebeardVFX.Runtime.WBBisentoTrail bisentoTrail;

        /// <summary>
        /// Clamps the fall speed to -1.5 while the glide window is open, and only on the authority
        /// while airborne; a slower fall or any upward speed is left untouched.
        /// </summary>
        private void SlowAirDescent()
        {
            if (!isAuthority || !characterMotor || characterMotor.isGrounded || fixedAge >= glideUntil) return;
            Vector3 v = characterMotor.velocity;
            if (v.y >= -1.5f) return;
            v.y = -1.5f;
            characterMotor.velocity = v;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            WhitebeardMod.Survivors.Whitebeard.Components.WhitebeardLeapMemory leapMemory =
                GetComponent<WhitebeardMod.Survivors.Whitebeard.Components.WhitebeardLeapMemory>();
            // A pending leap turns this press into a dive; redirectedToDive then makes FixedUpdate
            // and OnExit skip all combo work.
            if (isAuthority && leapMemory && leapMemory.Consume())
            {
                redirectedToDive = true;
                outer.SetNextState(new WhitebeardLeapDive());
                return;
            }
            if (isAuthority)
            {
                airSwing = characterMotor && !characterMotor.isGrounded;
                comboMemory = GetComponent<BisentoComboMemory>();
                if (!comboMemory) comboMemory = gameObject.AddComponent<BisentoComboMemory>();
                // An explicit index from chaining wins and wipes the stored step, so the memory
                // cannot later hand out a stale follow-up.
                if (swingIndex < 0) swingIndex = comboMemory.TakeStep(Time.time, airSwing);
                else comboMemory.Clear();
            }
            // Non-authority copies get swingIndex and airSwing through OnDeserialize; the clamp
            // keeps the array lookups in range either way.
            swingIndex = Mathf.Clamp(swingIndex, 0, airSwing ? 1 : 2);
            wasButtonDown = inputBank && inputBank.skill1.down;
            attackSpeed = Mathf.Max(0.1f, attackSpeedStat);
            // All timings share the same frame / 24 / attackSpeed conversion; attackSpeed is
            // floored at 0.1 so the division cannot blow up.
            duration = (airSwing ? 15f : Frames[swingIndex]) / 24f / attackSpeed;
            hitStart = (airSwing ? AirFirstHit[swingIndex] : FirstHit[swingIndex]) / 24f / attackSpeed;
            hitEnd = (airSwing ? AirLastHit[swingIndex] : LastHit[swingIndex]) / 24f / attackSpeed;
            stepStart = StepStartFrame[swingIndex] / 24f / attackSpeed;
            stepEnd = StepEndFrame[swingIndex] / 24f / attackSpeed;
            if (isAuthority)
            {
                // Flattened aim; when aiming almost straight up or down the flat vector is near
                // zero, so the body's facing is used instead.
                forwardDirection = Vector3.ProjectOnPlane(GetAimRay().direction, Vector3.up).normalized;
                if (forwardDirection.sqrMagnitude < 0.01f)
                    forwardDirection = characterDirection ? characterDirection.forward : transform.forward;
            }
            if (characterMotor)
                characterMotor.moveDirection = Vector3.zero;
            StartAimMode(duration + AttackMoveFraction);
            modelAnimator = GetModelAnimator();
            if (modelAnimator)
            {
                layer = modelAnimator.GetLayerIndex("Body");
                string stateName = airSwing ? "Body.AirAttack" : "Body.Attack";
                int stateHash = Animator.StringToHash(stateName + (swingIndex + 1));
                bool hasParameter = false;
                // The clip is accepted only if the Body layer, a float parameter with this hash
                // and the state all exist.
                foreach (AnimatorControllerParameter parameter in modelAnimator.parameters)
                    if (parameter.nameHash == Playback && parameter.type == AnimatorControllerParameterType.Float) hasParameter = true;
                validAnimation = layer >= 0 && hasParameter && modelAnimator.HasState(layer, stateHash);
                if (validAnimation)
                {
                    modelAnimator.SetFloat(Playback, attackSpeed);
                    modelAnimator.CrossFadeInFixedTime(stateHash, 0.04f / attackSpeed, layer);
                }
            }
            // With no valid clip, FixedUpdate sends the authority back to the main state on its
            // first tick.
            if (!validAnimation)
            {
                Log.Error("Bisento: Body.Attack1/2/3, Body.AirAttack1/2 or wbAttackSpeed Float is missing. Rebuild the assetbundle.");
                return;
            }
            HitBoxGroup group = FindHitBoxGroup("BisentoGroup");
            // Without the group, attack stays null, so no damage is dealt, but the clip and the
            // combo timing still run.
            if (!group)
            {
                Log.Error("Bisento: BisentoGroup missing. Add BisentoHitbox to the model ChildLocator.");
                return;
            }
            activeGroup = group;
            originalHitboxes = group.hitBoxes;
            Transform modelTransform = GetModelTransform();
            // The assist can be found by transform name or inside the group; a group entry with
            // that name overrides the lookup, and the last other non-null entry becomes the blade.
            Transform named = modelTransform ? modelTransform.Find("BisentoGroundAssist") : null;
            if (named)
            {
                groundAssist = named;
                groundHitbox = named.GetComponent<HitBox>();
            }
            foreach (HitBox hitBox in group.hitBoxes)
            {
                if (!hitBox) continue;
                if (hitBox.name == "BisentoGroundAssist")
                {
                    groundHitbox = hitBox;
                    groundAssist = hitBox.transform;
                }
                else bladeHitbox = hitBox;
            }
            // The grounded list adds the assist box to the blade; without an assist the group's
            // own list is used unchanged.
            groundedHitboxes = groundHitbox
                ? (bladeHitbox ? new[] { bladeHitbox, groundHitbox } : new[] { groundHitbox })
                : originalHitboxes;
            // In the air only the blade hits, or nothing at all if there is no blade.
            airHitboxes = bladeHitbox ? new[] { bladeHitbox } : new HitBox[0];
            // Damage is a multiple of the body stat, e.g. damageStat 12 on the third swing gives
            // 12 × 5 = 60.
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageStat * Damage[swingIndex],
                damageType = DamageTypeCombo.GenericPrimary,
                procCoefficient = 1f,
                // Heavy finishers launch; mid-air strikes only vent momentum.
                pushAwayForce = airSwing ? 0f : (swingIndex == 2 ? 2000f : 600f),
                forceVector = !airSwing && swingIndex == 2 ? Vector3.up * 600f : Vector3.zero,
                hitBoxGroup = group,
                isCrit = RollCrit()
            };
            bisentoTrail = WhitebeardVFX.Runtime.WBBisentoTrail.Begin(GetModelTransform(), !airSwing && swingIndex == 2,
                attackSpeed, swingIndex, airSwing, characterBody);
            attack.hitEffectPrefab = WhitebeardVFX.Runtime.WBImpactVFX.BisentoPrefab(characterBody, !airSwing && swingIndex == 2);
        }

        public override void Update()
        {
            base.Update();
            CaptureComboInput();
        }

        /// <summary>
        /// Runs in both Update and FixedUpdate and records only a fresh press, not a held button,
        /// late in the swing. At 19 frames and speed 1 the duration is ≈ 0.79 s and the window is
        /// min(0.3, 0.396) = 0.3, so presses after ≈ 0.49 s are buffered.
        /// </summary>
        private void CaptureComboInput()
        {
            if (!isAuthority || !inputBank) return;
            bool down = inputBank.skill1.down;
            float lateWindow = Mathf.Min(InputBufferSeconds, duration * 0.5f); // buffer tracks the shortened clip
            if (down && !wasButtonDown && swingClock >= duration - lateWindow) bufferedPress = true;
            wasButtonDown = down;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (redirectedToDive) return;
            CaptureComboInput();
            if (!validAnimation)
            {
                if (isAuthority) outer.SetNextStateToMain();
                return;
            }
            SlowAirDescent();
            // During hit stop the swing clock, sound, trail and firing are all frozen, but facing,
            // movement and hitbox placement keep updating.
            if (hitStopRemaining > 0f)
            {
                // Gameplay time stops at impact; Animator keeps the rendered pose frozen.
                hitStopRemaining = Mathf.Max(0f, hitStopRemaining - Time.fixedDeltaTime);
                UpdateAttackMovement();
                UpdateGroundHitbox();
                if (hitStopRemaining <= 0f) RestorePlayback();
                return;
            }
            previousSwingClock = swingClock;
            swingClock += Time.fixedDeltaTime;
            // The swing sound starts 0.08 s, scaled by attack speed, before the hit window, and
            // never earlier than the start of the swing.
            if (!swingSoundPlayed && swingClock >= Mathf.Max(0f, hitStart - 0.08f / attackSpeed))
            {
                swingSoundPlayed = true;
                WBSfx.Play(SwingSounds[swingIndex], transform.position, transform, 0.73f, 90f);
            }
            if (bisentoTrail)
            {
                float oneTrailFrame = (1f / 24f) / attackSpeed;
                // The trail emits from one clip frame before hitStart until the previous tick
                // passes one frame after hitEnd.
                bisentoTrail.SetEmitting(swingClock >= hitStart - oneTrailFrame && previousSwingClock <= hitEnd + oneTrailFrame);
            }
            UpdateAttackMovement();
            UpdateGroundHitbox();
            // The ground impact effect for the heavy finisher plays at clip frame 9, scaled by
            // attack speed.
            if (!groundImpactPlayed && !airSwing && swingIndex == 2
                && swingClock >= (Attack3ImpactFrameOffset / 24f) / attackSpeed)
            {
                groundImpactPlayed = true;
                PlayAttack3GroundImpact();
            }
            if (isAuthority && attack != null && swingClock >= hitStart)
            {
                // Late ticks cover frame spikes; one shared victim list prevents double hits.
                if (previousSwingClock <= hitEnd || !fired)
                {
                    // Air swings push victims along the current aim, recomputed on every fire.
                    if (airSwing) attack.forceVector = GetAimRay().direction.normalized * 1200f;
                    bool hit = FireSweptAttack();
                    fired = true;
                    // Only the first connecting tick triggers hit stop; the return defers the
                    // end-of-swing check until the stop has run out.
                    if (hit && !hitStopUsed)
                    {
                        hitStopUsed = true;
                        if (airSwing && characterMotor && !characterMotor.isGrounded)
                        {
                            glideUntil = fixedAge + InputBufferSeconds;
                            SlowAirDescent();
                        }
                        float hitStopScaleSeconds = !airSwing && swingIndex == 2 ? HeavyHitStopSeconds : LightHitStopSeconds;
                        // For example, 0.04 s at speed 1 or less and 0.02 s at speed 2, but never
                        // shorter than one fixed step.
                        hitStopRemaining = Mathf.Max(Time.fixedDeltaTime, hitStopScaleSeconds / Mathf.Max(1f, attackSpeed));
                        if (modelAnimator)
                        {
                            modelAnimator.SetFloat(Playback, 0f);
                            playbackPaused = true;
                        }
                        return;
                    }
                }
            }
            // Holding the button or a buffered press both chain; otherwise the authority returns
            // to the main state.
            if (isAuthority && swingClock >= duration)
            {
                finishedNaturally = true;
                if ((inputBank && inputBank.skill1.down) || bufferedPress)
                {
                    chaining = true;
                    // If the grounded or airborne mode still matches this swing, the index
                    // advances cyclically (ground 2 → 0, air 1 → 0); a change of mode restarts at
                    // 0.
                    int nextSwing = (characterMotor && !characterMotor.isGrounded) == airSwing ? (swingIndex + 1) % (airSwing ? 2 : 3) : 0;
                    outer.SetNextState(new BisentoCombo { swingIndex = nextSwing });
                }
                else outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Turns the facing toward the flat aim at up to 720°/s per tick. On the ground it replaces
        /// horizontal velocity with root motion: input movement at a reduced scale plus the eased
        /// step.
        /// </summary>
        private void UpdateAttackMovement()
        {
            Vector3 desired = Vector3.ProjectOnPlane(GetAimRay().direction, Vector3.up);
            if (desired.sqrMagnitude > 0.001f)
            {
                desired.Normalize();
                forwardDirection = forwardDirection.sqrMagnitude > 0.001f
                    ? Vector3.RotateTowards(forwardDirection, desired, TurnSpeedDegrees * Mathf.Deg2Rad * Time.fixedDeltaTime, 0f).normalized
                    : desired;
            }
            if (characterDirection && forwardDirection.sqrMagnitude > 0.01f)
            {
                characterDirection.moveVector = forwardDirection;
                characterDirection.forward = forwardDirection;
            }
            if (!isAuthority || !characterMotor) return;
            characterMotor.moveDirection = Vector3.zero;

            // Small forward steps during the grounded strikes.
            float linear = Mathf.InverseLerp(stepStart, stepEnd, swingClock);
            // Smoothstep easing of the step window; the per-tick increments add up to 1, so swing
            // 0 moves exactly 1.65 m over frames 2–9.
            float progress = linear * linear * (3f - 2f * linear);
            float elapsedStep = Mathf.Max(0f, progress - previousStepFraction);
            previousStepFraction = progress;
            // In the air only input steering is applied; previousStepFraction has already
            // advanced, so landing later does not release the skipped step.
            if (!characterMotor.isGrounded)
            {
                characterMotor.moveDirection = inputBank
                    ? Vector3.ClampMagnitude(Vector3.ProjectOnPlane(inputBank.moveVector, Vector3.up), 1f) : Vector3.zero;
                return;
            }
            Vector3 velocity = characterMotor.velocity;
            velocity.x = 0f;
            velocity.z = 0f;
            characterMotor.velocity = velocity;

            Vector3 inputDirection = inputBank
                ? Vector3.ClampMagnitude(Vector3.ProjectOnPlane(inputBank.moveVector, Vector3.up), 1f)
                : Vector3.zero;
            float recoveryBlendSeconds = 0.18f / Mathf.Max(0.1f, attackSpeedStat);
            float recovery = Mathf.Clamp01((swingClock - hitEnd) / recoveryBlendSeconds);
            // The move scale stays at 0.2 until hitEnd, then blends up to 1 over 0.18 s divided by
            // attack speed.
            float moveScale = Mathf.Lerp(AttackMoveFraction, 1f, Mathf.SmoothStep(0f, 1f, recovery));
            characterMotor.rootMotion += inputDirection * (moveSpeedStat * moveScale * Time.fixedDeltaTime);
            if (!airSwing)
                characterMotor.rootMotion += forwardDirection * (elapsedStep * StepDistance[swingIndex]);
        }

        /// <summary>
        /// Samples the blade pose on every tick, including during hit stop, and retargets the
        /// shared group to the grounded or air list.
        /// </summary>
        private void UpdateGroundHitbox()
        {
            canSweepBlade = hasBladeSample;
            if (bladeHitbox)
            {
                previousBladePosition = currentBladePosition;
                previousBladeRotation = currentBladeRotation;
                currentBladePosition = bladeHitbox.transform.position;
                currentBladeRotation = bladeHitbox.transform.rotation;
                hasBladeSample = true;
            }
            if (!groundAssist || attack == null || !attack.hitBoxGroup) return;
            bool grounded = !airSwing && characterMotor && characterMotor.isGrounded;
            attack.hitBoxGroup.hitBoxes = grounded ? groundedHitboxes : airHitboxes;
            if (!grounded) return;
            // Centres the assist box half its height above the feet and 3 m ahead of the facing.
            groundAssist.position = characterBody.footPosition
                + Vector3.up * (GroundHitboxSize.y * 0.5f)
                + forwardDirection * GroundHitboxForward;
            groundAssist.rotation = Quaternion.LookRotation(forwardDirection.sqrMagnitude > 0.01f
                ? forwardDirection : transform.forward, Vector3.up);
            // Dividing by the parent's world scale makes the world size equal GroundHitboxSize;
            // the 0.0001 floor avoids a division by zero.
            Vector3 parentScale = groundAssist.parent.lossyScale;
            groundAssist.localScale = new Vector3(
                GroundHitboxSize.x / Mathf.Max(0.0001f, Mathf.Abs(parentScale.x)),
                GroundHitboxSize.y / Mathf.Max(0.0001f, Mathf.Abs(parentScale.y)),
                GroundHitboxSize.z / Mathf.Max(0.0001f, Mathf.Abs(parentScale.z)));
        }

        private void PlayAttack3GroundImpact()
        {
            // Visual only: it runs on any active client, needs the body to be grounded, and needs
            // ground found ahead of the feet.
            if (!NetworkClient.active || !characterBody || !characterMotor || !characterMotor.isGrounded) return;
            Vector3 worldForward = Vector3.ProjectOnPlane(forwardDirection, Vector3.up);
            if (worldForward.sqrMagnitude < 0.001f) worldForward = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
            worldForward.Normalize();
            RaycastHit hit;
            if (!WhitebeardVFX.Runtime.WBGroundVFX.Ground(
                characterBody.footPosition + worldForward * Attack3ImpactForward, out hit)) return;
            WhitebeardVFX.Runtime.WBGroundVFX.Puff(hit.point, hit.normal, Attack3ImpactScale, true);
        }

        /// <summary>
        /// Re-fires the overlap at poses between the last two blade samples, so a blade that moved
        /// far within one tick still hits targets it passed through. Example: 1.1 m of travel and
        /// 45° of turn give max(4.4, 4.5) → 5 samples, which means 6 fires.
        /// </summary>
        private bool FireSweptAttack()
        {
            if (!bladeHitbox || !canSweepBlade) return attack.Fire();
            Transform blade = bladeHitbox.transform;
            Vector3 restingPosition = blade.position;
            Quaternion restingRotation = blade.rotation;
            float travel = Vector3.Distance(previousBladePosition, currentBladePosition);
            if (travel > 20f) return attack.Fire(); // Discard pathological transform-parent teleports.
            float rotation = Quaternion.Angle(previousBladeRotation, currentBladeRotation);
            const float sweptSampleMeters = 0.25f;
            const float sweptSampleDegrees = 10f;
            const int maximumSweptSamples = 12;
            int samples = Mathf.Clamp(Mathf.CeilToInt(Mathf.Max(travel / sweptSampleMeters, rotation / sweptSampleDegrees)), 1, maximumSweptSamples);
            float clockSpan = Mathf.Max(0.00001f, swingClock - previousSwingClock);
            // Sweeps only the part of the tick that lies inside the hit window, e.g. previous
            // clock 0.18, current 0.22 and hitStart 0.20 give startT = 0.5.
            float startT = Mathf.Clamp01((hitStart - previousSwingClock) / clockSpan);
            float endT = Mathf.Clamp01((hitEnd - previousSwingClock) / clockSpan);
            bool hit = false;
            try
            {
                for (int i = 0; i <= samples; i++)
                {
                    float t = Mathf.Lerp(startT, endT, i / (float)samples);
                    blade.SetPositionAndRotation(
                        Vector3.Lerp(previousBladePosition, currentBladePosition, t),
                        Quaternion.Slerp(previousBladeRotation, currentBladeRotation, t));
                    hit |= attack.Fire();
                }
            }
            finally { blade.SetPositionAndRotation(restingPosition, restingRotation); }
            return hit;
        }

        /// <summary>
        /// Safe to call repeatedly: it writes the parameter only when this state paused it.
        /// </summary>
        private void RestorePlayback()
        {
            // Resume the clip at attack speed after the hit stop.
            if (playbackPaused && modelAnimator) modelAnimator.SetFloat(Playback, attackSpeed);
            playbackPaused = false;
        }

        public override void OnExit()
        {
            if (bisentoTrail)
            {
                bisentoTrail.Stop();
                bisentoTrail = null;
            }
            // The dive path never set up the combo fields, so only the trail cleanup and the base
            // exit run.
            if (redirectedToDive)
            {
                base.OnExit();
                return;
            }
            RestorePlayback();
            hitStopRemaining = 0f;
            // Interrupted or chained swings clear the memory, so only an uninterrupted finish lets
            // the next press continue the sequence.
            if (isAuthority && comboMemory)
            {
                // Only a real clip end with a grace window enables the next connector.
                if (finishedNaturally && !chaining && validAnimation)
                    comboMemory.Remember((swingIndex + 1) % (airSwing ? 2 : 3), Time.time + ComboGraceSeconds, airSwing);
                else comboMemory.Clear();
            }
            if (activeGroup && originalHitboxes != null) activeGroup.hitBoxes = originalHitboxes; // restore shared group for the next skill
            if (isAuthority && characterMotor) characterMotor.moveDirection = Vector3.zero;
            // When not chaining, the clip is handed to a movement state chosen from grounded,
            // moving and sprinting; the target state is checked first so a missing clip is
            // skipped.
            if (!chaining && modelAnimator && layer >= 0 && validAnimation)
            {
                AnimatorStateInfo current = modelAnimator.GetCurrentAnimatorStateInfo(layer);
                // During a transition the destination state is checked, so an interruption while a
                // combo clip is still the target also triggers the handoff.
                AnimatorStateInfo next = modelAnimator.IsInTransition(layer) ? modelAnimator.GetNextAnimatorStateInfo(layer) : current;
                bool leavingBisentoClip = next.IsName("Body.Attack1") || next.IsName("Body.Attack2") || next.IsName("Body.Attack3")
                    || next.IsName("Body.AirAttack1") || next.IsName("Body.AirAttack2");
                if (finishedNaturally || leavingBisentoClip)
                {
                    bool grounded = characterMotor && characterMotor.isGrounded;
                    modelAnimator.SetBool("wbGrounded", grounded);
                    modelAnimator.ResetTrigger("wbJump");
                    modelAnimator.ResetTrigger("wbFall");
                    bool moving = inputBank && inputBank.moveVector.sqrMagnitude > 0.01f;
                    string handoff = !grounded ? "JumpLoop" : (!moving ? "Idle" : (characterBody.isSprinting ? "Run" : "Walk"));
                    int movementState = Animator.StringToHash("Body." + handoff);
                    if (modelAnimator.HasState(layer, movementState))
                    {
                        // A natural grounded finish blends in ReturnBlendSeconds / √attackSpeed,
                        // clamped to 0.06–0.35, e.g. swing 0 at speed 4 gives 0.24 / 2 = 0.12 s.
                        float grace = finishedNaturally && grounded && !airSwing
                            ? Mathf.Clamp(ReturnBlendSeconds[swingIndex] / Mathf.Sqrt(attackSpeed), HeavyHitStopSeconds, ComboGraceSeconds)
                            : (airSwing && finishedNaturally ? 0.16f : 0.08f);
                        modelAnimator.CrossFadeInFixedTime(movementState, grace, layer, 0f);
                    }
                }
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        /// <summary>
        /// Sends the authority's swing choice and facing to other copies; the write order must
        /// match OnDeserialize.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(swingIndex);
            writer.Write(airSwing);
            writer.Write(forwardDirection);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
            airSwing = reader.ReadBoolean();
            forwardDirection = reader.ReadVector3();
        }
    }

    /// <summary>
    /// Per-body store for the follow-up step, added on demand by BisentoCombo; it also hands stray
    /// air attack clips back to movement.
    /// </summary>
    public sealed class BisentoComboMemory : MonoBehaviour
    {
        private int nextStep;
        private bool airCombo;
        private float expiresAt = float.NegativeInfinity;

        /// <summary>
        /// Single use: it returns the stored step only before the deadline and in the same air or
        /// ground mode, and clears it either way, e.g. stored 2 read after expiry gives 0.
        /// </summary>
        public int TakeStep(float now, bool inAir)
        {
            int step = now <= expiresAt && inAir == airCombo ? nextStep : 0;
            Clear();
            return step;
        }

        public void Remember(int step, float until, bool inAir)
        {
            nextStep = step;
            airCombo = inAir;
            expiresAt = until;
        }

        /// <summary>
        /// airCombo is left as it is; the -infinity deadline alone makes TakeStep return 0.
        /// </summary>
        public void Clear()
        {
            nextStep = 0;
            expiresAt = float.NegativeInfinity;
        }

        // An air attack clip still playing with no combo state active is handed back to movement.
        private void LateUpdate()
        {
            ModelLocator modelLocator = GetComponent<ModelLocator>();
            if (!modelLocator || !modelLocator.modelTransform) return;
            Animator animator = modelLocator.modelTransform.GetComponent<Animator>();
            if (!animator) return;
            int bodyLayer = animator.GetLayerIndex("Body");
            if (bodyLayer < 0) return;
            AnimatorStateInfo info = animator.IsInTransition(bodyLayer)
                ? animator.GetNextAnimatorStateInfo(bodyLayer)
                : animator.GetCurrentAnimatorStateInfo(bodyLayer);
            if (!info.IsName("Body.AirAttack1") && !info.IsName("Body.AirAttack2")) return;
            // A running combo instance on any state machine owns the clip, so nothing is changed.
            foreach (EntityStateMachine machine in GetComponents<EntityStateMachine>())
                if (machine.state is BisentoCombo) return;
            CharacterMotor motor = GetComponent<CharacterMotor>();
            InputBankTest input = GetComponent<InputBankTest>();
            CharacterBody body = GetComponent<CharacterBody>();
            // A missing motor counts as airborne and picks JumpLoop.
            bool air = !motor || !motor.isGrounded;
            bool moving = input && input.moveVector.sqrMagnitude > 0.01f;
            string handoff = air ? "JumpLoop" : (!moving ? "Idle" : (body && body.isSprinting ? "Run" : "Walk"));
            int state = Animator.StringToHash("Body." + handoff);
            if (!animator.HasState(bodyLayer, state)) return;
            animator.SetBool("wbGrounded", !air);
            animator.ResetTrigger("wbJump");
            animator.ResetTrigger("wbFall");
            animator.CrossFadeInFixedTime(state, 0.1f, bodyLayer);
        }

        /// <summary>
        /// Disabling the component drops any pending step.
        /// </summary>
        private void OnDisable()
        {
            Clear();
        }
    }
}

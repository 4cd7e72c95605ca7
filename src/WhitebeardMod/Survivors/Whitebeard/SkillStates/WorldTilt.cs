/*
 * Holds the character still with a fixed heading while building a long windup. On the server it
 * grants hidden invincibility. Rumbles and hand VFX build the tension until ImpactTime releases a
 * shockwave. Four concentric rings then go off, one every RingDelay. On the server, each ring
 * gives a low-gravity buff to players and enemies in its band, and enemies also take damage,
 * trigger hit events, get a launch buff and are stunned. The visual rings trail the hit rings by
 * ShockDuration. The state ends at Duration, and on exit it removes the invincibility it added.
 */
using EntityStates;
using RoR2;
using R2API;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using WhitebeardMod.Survivors.Whitebeard.Components;
using WhitebeardVFX.Runtime;

namespace WhitebeardMod.Survivors.Whitebeard.SkillStates
{
    public sealed class WorldTilt : GuraStateBase
    {
        /// <summary>
        /// Duration is 37/12, about 3.08 s. Rings hit at 2.25, 2.40, 2.55 and 2.70 s.
        /// </summary>
        public const float Duration = 37f / 12f,ImpactTime = 2.25f,RingWidth = 15f,RingDelay = 0.15f,HandGrabTime=0.75f;
        public const int RingCount = 4;
        /// <summary>
        /// Makes sure each body is handled once, even though the rings are checked one after
        /// another.
        /// </summary>
        private readonly HashSet<CharacterBody> affected = new HashSet<CharacterBody>();
        private int nextRing;
        private int nextVisualRing;
        private Vector3 center;
        private Vector3 facing;
        private bool grantedInvincibility;
        private bool validPose;
        private bool impactStarted;
        private bool handVFXStarted;
        private float nextRumble;
        /// <summary>
        /// Rolled once on the server and shared by every ring's damage.
        /// </summary>
        private bool crit;
        private WBWorldTiltVFX handVFX;
        public override void OnEnter()
        {
            base.OnEnter();
            // If the state is missing, the error is logged and the authority leaves at its first
            // FixedUpdate.
            validPose = animator && layer >= 0 && animator.HasState(layer, Animator.StringToHash("Body.WorldTilt"));
            if (!validPose)
            {
                Debug.LogError("[WB World Tilt] Missing Body.WorldTilt. Add the state and rebuild the assetbundle.");
                return;
            }
            // The heading is taken once and pinned each tick below, so aim changes during the cast
            // are ignored.
            facing = characterDirection ? characterDirection.forward : transform.forward;
            Pose("WorldTilt", 0.04f);
            WBSfx.Play("WorldTilt", transform.position, null, 0.8f, 180f);
            if (NetworkServer.active && characterBody)
            {
                crit = RollCrit();
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
                grantedInvincibility = true;
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!validPose) { if (isAuthority) outer.SetNextStateToMain(); return; }
            if (isAuthority)
            {
                if (characterDirection) { characterDirection.moveVector = facing; characterDirection.forward = facing; }
                if (characterMotor)
                {
                    characterMotor.moveDirection = Vector3.zero;
                    characterMotor.rootMotion = Vector3.zero;
                    // Only horizontal velocity is cleared, so gravity still acts.
                    Vector3 v = characterMotor.velocity; v.x = v.z = 0f; characterMotor.velocity = v;
                }
            }
            // Starts once, inside the window from HandGrabTime to ImpactTime.
            if (!handVFXStarted && fixedAge>=HandGrabTime&&fixedAge<ImpactTime)
            {
                handVFXStarted=true;handVFX=WBWorldTiltVFX.Begin(characterBody);
            }
            // Slow tension rumble while the hand VFX gathers.
            if (fixedAge < ImpactTime && fixedAge >= nextRumble)
            {
                nextRumble = fixedAge + 0.12f;
                // Every 0.12 s the amplitude rises from .015 toward .045 as fixedAge nears
                // ImpactTime. At 1.125 s it is .03.
                GuraShake(Mathf.Lerp(0.015f, 0.045f, fixedAge / ImpactTime), 0.14f, 20f);
            }
            if(!impactStarted&&fixedAge>=ImpactTime)
            {
                impactStarted=true;
                // The center is taken once at impact. Every hit ring and visual ring is measured
                // from it.
                center=characterBody ?characterBody.footPosition:transform.position;
                if(handVFX){handVFX.Stop();handVFX=null;}
                WBWorldTiltVFX.Release(characterBody,center,60f);
                GuraShake(1.6f,0.5f,14f);
                // Trailing low-frequency jolts make the shockwave feel physical.
                GuraShake(0.55f,3f,8f);GuraShake(0.18f,10f,4f);
            }
            // A while loop catches up on rings if one tick passes more than one delay. Clients
            // advance nextRing too but fire nothing.
            while (nextRing < RingCount && fixedAge >= ImpactTime + nextRing * RingDelay)
            {
                if (NetworkServer.active) FireRing(nextRing);
                nextRing++;
            }
            while (nextVisualRing < RingCount &&
                   fixedAge >= ImpactTime + WBWorldTiltVFX.ShockDuration + nextVisualRing * RingDelay)
            {
                WBWorldTiltVFX.GroundRing(center, nextVisualRing, RingWidth);
                nextVisualRing++;
            }
            if (isAuthority && fixedAge >= Duration) outer.SetNextStateToMain();
        }
        private void FireRing(int ring)
        {
            // The band is (inner, outer]. Ring 0 is the full disc out to 15 m, and ring 3 covers
            // 45 to 60 m.
            float inner = ring * RingWidth, outer = (ring + 1) * RingWidth;
            // Walks over a copy, so bodies added or removed during damage do not change the list
            // being looped.
            foreach (CharacterBody body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
            {
                if (!body || !body.healthComponent || !body.healthComponent.alive || !body.teamComponent || affected.Contains(body))
                    continue;
                float d=(body.footPosition-center).sqrMagnitude; if(d>outer*outer||(ring>0&&d<=inner*inner))continue;
                bool isPlayer = body.isPlayerControlled;
                // Players on any team get only the float buff. Enemies are bodies on a team that
                // is neither the user's nor Neutral.
                bool isEnemy = body.teamComponent.teamIndex != GetTeam() && body.teamComponent.teamIndex != TeamIndex.Neutral;
                if (!isPlayer && !isEnemy) continue;
                affected.Add(body);
                body.AddTimedBuff(WorldTiltContent.LowGravityBuff, WorldTiltContent.FloatDuration);
                if (isPlayer) continue;
                DamageInfo damage = new DamageInfo
                {
                    attacker = gameObject, inflictor = gameObject,
                    damage = damageStat * WorldTiltContent.DamageCoefficient, damageType = DamageType.Generic, crit = crit,
                    position = body.corePosition, force = Vector3.zero, procCoefficient = 1f
                };
                // Damage is applied directly, so hit events are raised by hand for on-hit effects.
                body.healthComponent.TakeDamage(damage);
                if (GlobalEventManager.instance)
                {
                    GlobalEventManager.instance.OnHitEnemy(damage, body.gameObject);
                    GlobalEventManager.instance.OnHitAll(damage, body.gameObject);
                }
                // Checked again because the damage may have killed the body.
                if (body && body.healthComponent && body.healthComponent.alive)
                {
                    body.AddTimedBuff(WorldTiltContent.LaunchBuff, WorldTiltContent.FloatDuration);
                    SetStateOnHurt stun = body.GetComponent<SetStateOnHurt>();
                    if (stun && stun.canBeStunned) stun.SetStun(WorldTiltContent.StunDuration);
                }
            }
        }
        public override void OnExit()
        {
            if(handVFX){handVFX.Stop();handVFX=null;}
            // Removes the buff only if this instance added it on the server.
            if (NetworkServer.active && grantedInvincibility && characterBody)
            { characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility); grantedInvincibility = false; }
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority() { return (InterruptPriority)9; }
    }
}

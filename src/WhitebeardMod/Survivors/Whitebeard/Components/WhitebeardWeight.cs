/*
 * Gives the body a heavy feel on footsteps and landings. FixedUpdate tracks peak foot height and
 * air time between ground contacts. On touchdown it plays a landing sound and ground effect scaled
 * by the drop, and drops of 8 or more also call HeavyLanding, which pulses the camera and, on the
 * server, fires a blast at the feet. LateUpdate keeps a WhitebeardFootstepRelay on the current
 * model so WBFootstep animation events reach Footstep. The window set by SuppressLandingFor
 * silences both landings and footsteps.
 */
using RoR2;
using RoR2.Networking;
using EntityStates;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using HG;

namespace WhitebeardMod.Survivors.Whitebeard.Components
{
    public sealed class WhitebeardWeight : MonoBehaviour
    {
        public static bool CameraShakeEnabled = true;
        private CharacterBody body; private CharacterMotor motor; private CameraTargetParams cameraParams; private ModelLocator modelLocator;
        private bool initialized, wasGrounded, armed; private float peakY, airTime; private Vector3 previousPosition; private WhitebeardFootstepRelay relay;
        private float suppressLandingUntil = float.NegativeInfinity; private float lastStep=-10f;

        /// <summary>
        /// Keeping the later end time means a shorter request never cuts an active suppression
        /// short.
        /// </summary>
        public void SuppressLandingFor(float seconds) { suppressLandingUntil = Mathf.Max(suppressLandingUntil, Time.time + seconds); }
        private void Awake() { body=GetComponent<CharacterBody>(); motor=GetComponent<CharacterMotor>(); cameraParams=GetComponent<CameraTargetParams>(); modelLocator=GetComponent<ModelLocator>(); }
        private void LateUpdate()
        {
            if(!modelLocator || !modelLocator.modelTransform) return;
            // The relay is rebound whenever the model transform changes, and one is added if the
            // model lacks it.
            if(!relay || relay.transform != modelLocator.modelTransform)
            {
                relay = modelLocator.modelTransform.GetComponent<WhitebeardFootstepRelay>();
                if(!relay) relay=modelLocator.modelTransform.gameObject.AddComponent<WhitebeardFootstepRelay>();
                relay.owner=this;
            }
        }
        private void FixedUpdate()
        {
            // Losing the body, motor or life clears initialized, so the next valid tick resamples
            // instead of comparing against a stale position.
            if(!body || !motor || !body.healthComponent || !body.healthComponent.alive) {initialized=false; return;}
            bool grounded=motor.isGrounded; Vector3 foot=body.footPosition;
            // A large corrected position delta re-arms without playing a false landing
            // or retaining a stale peak-fall height.
            if(!initialized)
            {
                initialized=true; wasGrounded=grounded; armed=grounded; peakY=foot.y; previousPosition=foot; airTime=0f;
                return;
            }
            if(Vector3.Distance(foot, previousPosition)>25f)
            {
                armed=grounded; airTime=0f; peakY=foot.y; wasGrounded=grounded; previousPosition=foot;
                return;
            }
            if(!grounded)
            {
                // On the takeoff tick the peak starts from the higher of the last grounded
                // position and the current one.
                if(wasGrounded) { peakY=Mathf.Max(previousPosition.y,foot.y); airTime=0f; }
                peakY=Mathf.Max(peakY,foot.y); airTime+=Time.fixedDeltaTime;
            }
            else
            {
                // With a peak of 14 and a landing at 2, drop is 12, effect intensity
                // InverseLerp(2,12,12) is 1, and HeavyLanding runs with scale about 0.24.
                float drop=peakY-foot.y;
                // Landing sound and VFX scale with the fall height.
                if(!wasGrounded && armed && airTime>=0.2f && Time.time>=suppressLandingUntil)
                {
                    WBSfx.Play("Landing", foot, null, 0.8f, 90f);
                    WhitebeardVFX.Runtime.WBGroundVFX.Landing(body, false, Mathf.InverseLerp(2f, 12f, drop));
                }
                if(!wasGrounded && armed && airTime>=0.2f && drop>=8f && Time.time >= suppressLandingUntil) HeavyLanding(drop, foot);
                // Every grounded tick re-arms and resets peak and air time, so hops shorter than
                // 0.2s of air time play nothing.
                armed=true; peakY=foot.y; airTime=0f;
            }
            wasGrounded=grounded; previousPosition=foot;
        }
        // Footsteps come from animation events on the model; every step plays a heavy
        // sound and a camera pulse that is stronger while sprinting.
        public void Footstep()
        {
            // Steps closer together than 0.12s are dropped.
            if(!body || !motor || !motor.isGrounded || !body.healthComponent || !body.healthComponent.alive || Time.time-lastStep<0.12f || Time.time < suppressLandingUntil) return;
            lastStep=Time.time;
            WBSfx.Play("WalkRun", body.footPosition, null, 0.623876f, 50f);
            WhitebeardVFX.Runtime.WBGroundVFX.Footstep(body);
            CameraPulse(body.isSprinting ? 0.09f : 0.055f);
        }
        private void CameraPulse(float strength)
        {
            if(!CameraShakeEnabled || !body) return;
            // Shakes are created only where a client is active.
            if(!NetworkClient.active) return;
            ShakeEmitter.CreateSimpleShakeEmitter(body.corePosition, new Wave{amplitude=strength,frequency=18f,cycleOffset=0f},0.18f,100f,false).amplitudeTimeDecay=true;
        }
        private void HeavyLanding(float drop, Vector3 position)
        {
            // A drop of 8 gives scale 0 and 25 or more gives 1. A drop of 16.5 gives 0.5: radius
            // 10, 3.5 times body damage, force 900 and a pulse of 0.335.
            float scale = Mathf.InverseLerp(8f,25f,drop);
            CameraPulse(Mathf.Lerp(0.22f,0.45f,scale));
            // Stamping lastStep also holds off footsteps for the 0.12s step spacing.
            lastStep=Time.time;
            if(!NetworkServer.active) return;
            new BlastAttack{attacker=gameObject,inflictor=gameObject,teamIndex=body.teamComponent.teamIndex,position=position+Vector3.up*0.2f,
                radius=Mathf.Lerp(8f,12f,scale),baseDamage=body.damage*Mathf.Lerp(2f,5f,scale),baseForce=Mathf.Lerp(600f,1200f,scale),bonusForce=Vector3.up*150f,crit=false,procCoefficient=0f,
                falloffModel=BlastAttack.FalloffModel.Linear,attackerFiltering=AttackerFiltering.NeverHitSelf}.Fire();
        }
    }

    public sealed class WhitebeardFootstepRelay : MonoBehaviour
    {
        public WhitebeardWeight owner;
        /// <summary>
        /// This animation event receiver does nothing until WhitebeardWeight.LateUpdate assigns
        /// owner.
        /// </summary>
        public void WBFootstep() { if(owner) owner.Footstep(); }
    }

}

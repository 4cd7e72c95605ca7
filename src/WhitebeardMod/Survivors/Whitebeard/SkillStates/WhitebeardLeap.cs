/*
 * Three chained entity states make up a leap. WhitebeardLeap sets a launch velocity from the aim
 * on entry and applies it after launchDelay on the authority. It holds horizontal speed until
 * controlReturnTime, then at stateDuration enters WhitebeardLeapDive if primary was held and the
 * leap memory agrees, or else the main state. The dive charges, then forces a fixed downward speed
 * with limited horizontal steering until grounded. WhitebeardLeapImpact then plays landing
 * effects, fires a server-side blast and slowly hands movement control back.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using WhitebeardMod.Survivors.Whitebeard.Components;
using WhitebeardVFX.Runtime;
namespace WhitebeardMod.Survivors.Whitebeard.SkillStates
{ public class WhitebeardLeap : BaseSkillState
 { public static float launchDelay=0.08f,controlReturnTime=0.42f,stateDuration=0.52f,horizontalSpeed=44f,verticalSpeed=23f,upwardAimBonus=16f,downwardAimPenalty=7f;
   /// <summary>
   /// launched and launchVisualPlayed guard one-time actions. diveRequested latches a primary press
   /// from any point in the leap.
   /// </summary>
   private Vector3 launchVelocity;private bool launched,diveRequested,launchVisualPlayed;private WhitebeardLeapMemory leapMemory;
   public override void OnEnter()
   { base.OnEnter(); if(characterMotor==null)return;
     leapMemory=GetComponent<WhitebeardLeapMemory>();
     if(!leapMemory)leapMemory=gameObject.AddComponent<WhitebeardLeapMemory>();
     diveRequested=inputBank&&inputBank.skill1.down;
     // If the aim is nearly vertical, the horizontal direction falls back to the character's
     // heading, then to the transform's forward.
     Ray aim=GetAimRay();Vector3 planarAim=Vector3.ProjectOnPlane(aim.direction,Vector3.up);if(planarAim.sqrMagnitude<0.001f)planarAim=Vector3.ProjectOnPlane(characterDirection.forward,Vector3.up);if(planarAim.sqrMagnitude<0.001f)planarAim=transform.forward;planarAim.Normalize();
     // Example: aim y 0.5 gives 23 + 8 = 31 up. Aim y -1 gives 23 - 7 = 16. Launch velocity is
     // floored at 8 below.
     float aimClamp=Mathf.Clamp(aim.direction.y,-1f,1f),launchUp=verticalSpeed+Mathf.Max(0f,aimClamp)*upwardAimBonus+Mathf.Min(0f,aimClamp)*downwardAimPenalty;
     launchVelocity=planarAim*horizontalSpeed+Vector3.up*Mathf.Max(8f,launchUp);
     if(isAuthority&&characterBody!=null)characterBody.isSprinting=false;
   }
   public override void Update()
   { base.Update(); if(isAuthority&&inputBank&&inputBank.skill1.down)diveRequested=true; }
   public override void FixedUpdate()
   { base.FixedUpdate();
     // Runs on every instance, not just the authority, so every client sees and hears the launch.
     if(!launchVisualPlayed&&fixedAge>=launchDelay&&characterBody){launchVisualPlayed=true;WBSfx.Play("ShiftJump",transform.position,null,0.8f,90f);WBLeapVFX.Spawn(characterBody,launchVelocity);}
     if(!isAuthority||characterMotor==null)return;
     if(!launched&&fixedAge>=launchDelay)
     { launched=true;leapMemory.Arm();characterMotor.velocity=launchVelocity;characterMotor.Motor.ForceUnground(0.1f);}
     if(launched&&fixedAge<controlReturnTime)
     { Vector3 v=characterMotor.velocity;characterMotor.velocity=new Vector3(launchVelocity.x,v.y,launchVelocity.z);}
     // With no dive requested, a jump press may change velocity through the leap memory, and the
     // result becomes the new locked horizontal velocity.
     if(launched&&inputBank&&inputBank.jump.justPressed&&!diveRequested&&leapMemory.TryLeapJump(characterBody))launchVelocity=characterMotor.velocity;
     if(inputBank&&inputBank.skill1.down)diveRequested=true;
     if(fixedAge>=stateDuration)
     { if(diveRequested&&leapMemory&&leapMemory.Consume())outer.SetNextState(new WhitebeardLeapDive());else outer.SetNextStateToMain();}
   }
   public override EntityStates.InterruptPriority GetMinimumInterruptPriority(){return EntityStates.InterruptPriority.PrioritySkill;}
 }

 /// <summary>
 /// Charges for ChargeDuration (about 0.167 s), then dives at a fixed 55 m/s downward until
 /// grounded or until 12 s have passed.
 /// </summary>
 public sealed class WhitebeardLeapDive : GuraStateBase
 { public const float ChargeDuration=10f/60f,DiveSpeed=55f,SteeringSpeed=6f;
   private bool loop,valid;private WhitebeardWeight weight;private WBBisentoTrail trail;
   public override void OnEnter()
   { base.OnEnter();weight=GetComponent<WhitebeardWeight>();
     // All three animator states must exist. If one is missing, the error is logged and the
     // authority's FixedUpdate sends the character back to main.
     valid=animator&&layer>=0&&animator.HasState(layer,Animator.StringToHash("Body.LeapCharge"))&&animator.HasState(layer,Animator.StringToHash("Body.LeapLoop"))&&animator.HasState(layer,Animator.StringToHash("Body.LeapRelease"));
     if(!valid){Debug.LogError("[WB Dive] Missing Body.LeapCharge/LeapLoop/LeapRelease.");return;}
     if(weight)weight.SuppressLandingFor(0.3f);
     Pose("LeapCharge",0.03f);WBSfx.Play("ShiftAttack",transform.position,null,0.8f,90f);
     trail=WBBisentoTrail.Begin(GetModelTransform(),true,1f,2,true,characterBody);if(trail)trail.SetEmitting(true);
   }
   public override void FixedUpdate()
   { base.FixedUpdate();
     if(!valid){if(isAuthority)outer.SetNextStateToMain();return;}
     // Refreshed every tick so the landing suppression lasts the whole dive and 0.3 s past its
     // end.
     if(weight)weight.SuppressLandingFor(0.3f);
     if(!loop&&fixedAge>=ChargeDuration)
     { loop=true;if(trail){trail.Stop();trail=null;}Pose("LeapLoop",0.025f);}
     if(!isAuthority||!characterMotor)return;
     if(characterMotor.isGrounded){outer.SetNextState(new WhitebeardLeapImpact());return;}
     if(fixedAge>=12f){outer.SetNextStateToMain();return;}
     characterMotor.moveDirection=Vector3.zero;
     characterMotor.rootMotion=Vector3.zero;
     Vector3 control=inputBank?Vector3.ClampMagnitude(Vector3.ProjectOnPlane(inputBank.moveVector,Vector3.up),1f):Vector3.zero;
     Vector3 curr=characterMotor.velocity;
     // Horizontal velocity moves toward input × 6 m/s at no more than 100 m/s² of change. During
     // the charge the vertical speed is kept, and after it the speed is forced to -55.
     Vector3 steered=Vector3.MoveTowards(Vector3.ProjectOnPlane(curr,Vector3.up),control*SteeringSpeed,100f*Time.fixedDeltaTime);
     characterMotor.velocity=steered+Vector3.up*(loop?-DiveSpeed:curr.y);
   }
   // A cut-off dive hands the Body layer back to movement; WhitebeardLeapImpact re-poses it.
   public override void OnExit(){if(trail){trail.Stop();trail=null;}if(weight)weight.SuppressLandingFor(0.3f);if(valid)Pose("Idle",0.08f);base.OnExit();}
   public override EntityStates.InterruptPriority GetMinimumInterruptPriority(){return EntityStates.InterruptPriority.PrioritySkill;}
 }
 public sealed class WhitebeardLeapImpact : GuraStateBase
 { public const float Duration=19f/24f,Radius=14f,DamageCoefficient=8f;
   public static float TrailEndTime=5f/30f;
   private WhitebeardWeight weight;private WBBisentoTrail trail;
   public override void OnEnter()
   { base.OnEnter();weight=GetComponent<WhitebeardWeight>();
     if(weight)weight.SuppressLandingFor(Duration+0.3f);
     WBGroundVFX.Landing(characterBody,true);Pose("LeapRelease",0.025f);
     WBSfx.Play("ShiftAttackLanding",transform.position,null,0.8f,90f);
     trail=WBBisentoTrail.Begin(GetModelTransform(),true,1f,2,true,characterBody);if(trail)trail.SetEmitting(true);
     GuraShake(0.65f,0.35f,18f);
     // Fired only on the server, from 0.2 m above the feet, with no distance falloff and never
     // hitting the user.
     if(NetworkServer.active&&characterBody)
     { new BlastAttack{attacker=gameObject,inflictor=gameObject,teamIndex=GetTeam(),position=characterBody.footPosition+Vector3.up*0.2f,
       radius=Radius,baseDamage=damageStat*DamageCoefficient,baseForce=1800f,bonusForce=Vector3.up*350f,crit=RollCrit(),procCoefficient=1f,
       falloffModel=BlastAttack.FalloffModel.None,attackerFiltering=AttackerFiltering.NeverHitSelf}.Fire();}
   }
   public override void FixedUpdate()
   { base.FixedUpdate();
     if(trail&&fixedAge>=TrailEndTime){trail.Stop();trail=null;}
     if(!isAuthority)return;
     // Movement input fades in with a smoothstep from 0.12 s to Duration. At about 0.456 s, the
     // midpoint, only half the input is applied.
     if(characterMotor){float f=Mathf.SmoothStep(0f,1f,Mathf.InverseLerp(0.12f,Duration,fixedAge));characterMotor.moveDirection=inputBank?inputBank.moveVector*f:Vector3.zero;}
     if(fixedAge>=Duration)outer.SetNextStateToMain();
   }
   public override void OnExit(){if(trail){trail.Stop();trail=null;}base.OnExit();}
   public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
   {return fixedAge<0.18f?EntityStates.InterruptPriority.PrioritySkill:EntityStates.InterruptPriority.Skill;}
 }
}

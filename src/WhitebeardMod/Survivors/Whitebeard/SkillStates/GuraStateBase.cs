using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace WhitebeardMod.Survivors.Whitebeard.SkillStates
{
    /// <summary>
    /// Base of the states that pose the model's Body layer directly and shake the camera.
    /// </summary>
    public abstract class GuraStateBase : BaseSkillState
    {
        protected Animator animator;
        /// <summary>
        /// Index of the Body layer; below 0 when the animator or the layer is missing.
        /// </summary>
        protected int layer = -1;

        public override void OnEnter()
        {
            base.OnEnter();
            animator = GetModelAnimator();
            layer = animator ? animator.GetLayerIndex("Body") : -1;
        }

        protected void Pose(string state, float crossfade)
        {
            if (animator && layer >= 0) animator.CrossFadeInFixedTime(Animator.StringToHash("Body." + state), crossfade, layer);
        }

        protected void GuraShake(float amplitude, float duration, float frequency)
        {
            // Shakes are client-side only; a server without a client skips them.
            if (!NetworkClient.active || !characterBody) return;
            ShakeEmitter.CreateSimpleShakeEmitter(characterBody.corePosition, new Wave { amplitude = amplitude, frequency = frequency, cycleOffset = 0f }, duration, 100f, false).amplitudeTimeDecay = true;
        }
    }
}

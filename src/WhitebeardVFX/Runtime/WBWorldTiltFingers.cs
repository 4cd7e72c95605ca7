/*
 * Draws glowing trails from a character model's fingertips. Setup searches under both hand bones
 * for bones whose names contain Finger and that have no Finger-named descendant, taking up to five
 * per hand. For each one it creates an anchor under this component with a tinted trail, a short
 * forward line and a thinner white core trail. LateUpdate moves each anchor just past its tip bone
 * and aims it along the bone, and Stop hides the lines and ends trail emission once. Execution
 * order 100 runs LateUpdate after scripts at the default order.
 */
using System.Collections.Generic;
using System;
using RoR2;
using UnityEngine;

namespace WhitebeardVFX.Runtime
{
    [DefaultExecutionOrder(100)]
    public sealed class WBWorldTiltFingers : MonoBehaviour
    {
        /// <summary>
        /// Loaded by Initialize. Without it Setup builds nothing.
        /// </summary>
        private static Material trailMaterial;
        /// <summary>
        /// tips and followers are parallel lists: follower i tracks tip i. trails holds every
        /// TrailRenderer, two per tip.
        /// </summary>
        private readonly List<Transform> tips = new List<Transform>();
        private readonly List<Transform> followers = new List<Transform>();
        private readonly List<TrailRenderer> trails = new List<TrailRenderer>();
        /// <summary>
        /// Once set, LateUpdate and Stop do nothing further.
        /// </summary>
        private bool stopped;
        public static void Initialize(AssetBundle bundle) { trailMaterial = bundle ? bundle.LoadAsset<Material>("wbTiltFinger") : null; }
        public void Setup(Transform model, Color tint, float width, float life)
        {
            if (!model) return;
            if (!trailMaterial) { Debug.LogError("[WB Tilt] wbTiltFinger material missing. Rebuild bundle with Tilt materials."); return; }
            // Hand bones are matched by exact name anywhere under the model, inactive ones
            // included, so duplicate-named hands each get trails.
            foreach (Transform hand in model.GetComponentsInChildren<Transform>(true))
            {
                if (hand.name != "Hand.L" && hand.name != "Hand.R") continue;
                int added = 0;
                foreach (Transform bone in hand.GetComponentsInChildren<Transform>(true))
                {
                    // The match is a case-insensitive substring, so Finger may appear anywhere in
                    // the name.
                    if (bone.name.IndexOf("Finger", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    bool distal = true;
                    // A bone is distal when none of its descendants also matches.
                    // GetComponentsInChildren includes the bone itself, which is skipped here.
                    foreach (Transform child in bone.GetComponentsInChildren<Transform>(true))
                    {
                        if (child == bone || child.name.IndexOf("Finger", StringComparison.OrdinalIgnoreCase) < 0) continue;
                        distal = false; break;
                    }
                    if (!distal) continue;
                    Add(bone, tint, width, life);
                    // Stops at five per hand, counted in hierarchy order.
                    if (++added >= 5) break;
                }
                if (added == 0) Debug.LogWarning("[WB Tilt] No distal Finger bones under " + hand.name);
            }
            // Logs the total. Ten means five per hand.
            Debug.Log("[WB Tilt] Finger trail anchors: " + tips.Count + " (expected 10).");
        }
        private void Add(Transform tip, Color tint, float width, float life)
        {
            GameObject anchor = new GameObject("WB Finger Trace"); anchor.transform.SetParent(transform, false);
            // The anchor is parented to this object, not to the hand, so it moves only when
            // LateUpdate moves it.
            anchor.transform.position = TipPosition(tip);
            tips.Add(tip); followers.Add(anchor.transform);
            MakeTrail(anchor, tint, width, life);
            LineRenderer line = anchor.AddComponent<LineRenderer>();
            line.sharedMaterial = trailMaterial;
            line.useWorldSpace = false; line.positionCount = 2; line.SetPosition(0, Vector3.zero); line.SetPosition(1, new Vector3(0f, 0f, 0.35f));
            line.startWidth = width * 0.65f; line.endWidth = 0f;
            line.startColor = tint; line.endColor = new Color(tint.r, tint.g, tint.b, 0f);
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; line.receiveShadows = false;
            GameObject core = new GameObject("White core"); core.transform.SetParent(anchor.transform, false);
            // Inner core: near-white, with 30% of the outer trail's width and 85% of its life.
            MakeTrail(core, new Color(0.92f, 1f, 0.97f), width * 0.3f, life * 0.85f);
        }
        private void MakeTrail(GameObject go, Color tint, float width, float life)
        {
            TrailRenderer trail = go.AddComponent<TrailRenderer>();
            // Emission stays off while the trail is configured, then the trail is cleared and
            // emission is turned on at the end, so setup leaves no stray points.
            trail.emitting = false; trail.sharedMaterial = trailMaterial; trail.time = Mathf.Max(0.03f, life);
            trail.minVertexDistance = 0.025f; trail.alignment = LineAlignment.View; trail.textureMode = LineTextureMode.Stretch;
            trail.numCapVertices = 3; trail.numCornerVertices = 3; trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; trail.receiveShadows = false;
            // Width tapers from full at the head, to 55% at 0.65, to zero at the tail.
            trail.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.65f, 0.55f), new Keyframe(1f, 0f));
            trail.widthMultiplier = width;
            Gradient gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(tint, 0f), new GradientColorKey(tint, 1f) }, new[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0.6f, 0.5f), new GradientAlphaKey(0f, 1f) });
            trail.colorGradient = gradient; trail.Clear(); trail.emitting = true;
            trails.Add(trail);
        }
        /// <summary>
        /// Pushes 0.1 past the bone along the parent-to-bone direction. With no parent, or when
        /// bone and parent coincide, normalized yields zero and the bone's own position is used.
        /// </summary>
        private static Vector3 TipPosition(Transform bone) { Vector3 outward = bone.parent ? bone.position - bone.parent.position : Vector3.zero; return bone.position + outward.normalized * 0.1f; }
        private void LateUpdate()
        {
            if (stopped) return;
            for (int i = 0; i < tips.Count; i++)
            {
                // A destroyed tip bone stops the whole effect, not just its own trail.
                if (!tips[i]) { Stop(); return; }
                Vector3 position = TipPosition(tips[i]);
                // A jump of more than 10 units in one frame (squared distance over 100), such as a
                // teleport, clears every trail so no streak spans the gap.
                if ((followers[i].position - position).sqrMagnitude > 100f) foreach (TrailRenderer trail in trails) if (trail) trail.Clear();
                followers[i].position = position;
                Vector3 forward = tips[i].parent ? tips[i].position - tips[i].parent.position : tips[i].forward;
                // Rotation is left as it was when the direction is near zero, since LookRotation
                // needs a nonzero vector.
                if (forward.sqrMagnitude > 0.000001f) followers[i].rotation = Quaternion.LookRotation(forward);
            }
        }
        public void Stop()
        {
            if (stopped) return; stopped = true;
            // Lines disappear at once, while trails only stop emitting and fade out over their
            // time.
            foreach (LineRenderer line in GetComponentsInChildren<LineRenderer>()) line.enabled = false;
            foreach (TrailRenderer trail in trails) if (trail) trail.emitting = false;
        }
    }
}

/*
 * Builds and animates a short accent burst of a flash quad, a shock ring, a delayed echo ring and
 * up to seven line streaks. All of them share one accent material and sit under a single runtime
 * root. Build creates these objects once, either from Awake or lazily from Sample, and does
 * nothing while no accent material is assigned. Sample is driven from outside with an elapsed
 * time. When that time starts over or goes backwards, Sample captures the pose and the clamped
 * tier, size and travel, so inspector edits made during a shot wait for the next one. A negative
 * time hides the root and clears that capture.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace WhitebeardVFX.Runtime {
    [DisallowMultipleComponent]
    public sealed class WBGuraLayers : MonoBehaviour {
        public bool showFlash = true, showRing = true, showStreaks = true;
        [Min(0.1f)]
        public float sizeMultiplier = 1;
        [Min(0)]
        public float travelMultiplier = 1;
        [Range(0, 3)]
        public int chargeTier;
        public Material accentMaterial;
        /// <summary>
        /// The root owns every generated child, and the quad mesh is created in code, so OnDestroy
        /// releases both.
        /// </summary>
        GameObject root; Mesh quad; MeshRenderer flash, ring, echo;
        LineRenderer[] streaks;
        MaterialPropertyBlock block;
        /// <summary>
        /// -1 means no shot is in progress, so the next non-negative Sample captures fresh shot
        /// values.
        /// </summary>
        float lastTime = -1;
        int shotTier;
        float shotSize, shotTravel;
        void Awake() { Build(); }
        /// <summary>
        /// Resetting lastTime makes the first Sample after re-enabling start a new shot.
        /// </summary>
        void OnDisable() { if (root) root.SetActive(false); lastTime = -1; }
        void OnDestroy() { if (root) Destroy(root); if (quad) Destroy(quad); }
        void Build() {
            if (root || !accentMaterial) return;
            block = new MaterialPropertyBlock();
            quad = new Mesh { name = "Gura Accent Quad" };
            // A unit quad centred on the origin in the XY plane means localScale alone sets its
            // width in world units.
            quad.vertices = new[] {
                new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(.5f, .5f, 0), new Vector3(-.5f, .5f, 0)
            };
            quad.uv = new[] { Vector2.zero, Vector2.right, Vector2.one, Vector2.up };
            quad.colors = new[] { Color.white, Color.white, Color.white, Color.white };
            quad.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            quad.RecalculateBounds();
            root = new GameObject("Gura Release Layers (runtime)");
            flash = MakeQuad("Fist Flash");
            ring = MakeQuad("Shock Ring");
            echo = MakeQuad("Full Charge Echo");
            streaks = new LineRenderer[7];
            for (int i = 0; i < streaks.Length; i++) {
                var g = new GameObject("Air Streak " + i);
                g.transform.SetParent(root.transform, false);
                var l = g.AddComponent<LineRenderer>();
                l.sharedMaterial = accentMaterial; l.useWorldSpace = false; l.positionCount = 2;
                l.alignment = LineAlignment.View; l.textureMode = LineTextureMode.Stretch;
                l.shadowCastingMode = ShadowCastingMode.Off; l.receiveShadows = false;
                l.startColor = l.endColor = Color.white; streaks[i] = l;
            }
            root.SetActive(false);
        }
        MeshRenderer MakeQuad(string label) {
            var g = new GameObject(label); g.transform.SetParent(root.transform, false);
            g.AddComponent<MeshFilter>().sharedMesh = quad;
            var r = g.AddComponent<MeshRenderer>(); r.sharedMaterial = accentMaterial;
            r.shadowCastingMode = ShadowCastingMode.Off; r.receiveShadows = false; return r;
        }
        /// <summary>
        /// The one shared block is cleared first so properties set for the previous renderer are
        /// not carried over; callers pass kind 0 for the flash, 1 for rings and 2 for streaks.
        /// </summary>
        void Paint(Renderer renderer, Color color, float opacity, float kind) {
            block.Clear(); block.SetColor("_Tint", color);
            block.SetFloat("_Opacity", Mathf.Clamp01(opacity)); block.SetFloat("_Kind", kind);
            renderer.SetPropertyBlock(block);
        }
        public void Sample(float time, Color tint) {
            if (!Application.isPlaying || !isActiveAndEnabled) return;
            Build(); if (!root) return;
            if (time < 0) { root.SetActive(false); lastTime = -1; return; }
            // A time lower than the previous one is treated as a restarted shot.
            if (lastTime < 0 || time < lastTime) {
                root.transform.SetPositionAndRotation(transform.position, transform.rotation);
                shotTier = Mathf.Clamp(chargeTier, 0, 3);
                shotSize = Mathf.Max(.1f, sizeMultiplier);
                shotTravel = Mathf.Max(0, travelMultiplier);
            }
            // The whole burst ends at 0.65 s, after which the root stays hidden.
            lastTime = time; root.SetActive(time < .65f);
            if (!root.activeSelf) return;
            flash.enabled = showFlash && time < .07f;
            // For example, tier 2 with size 1 gives a flash scale of 1.4 + 0.5 = 1.9.
            flash.transform.localScale = Vector3.one * shotSize * (1.4f + shotTier * .25f);
            // Opacity falls linearly from 1 to 0 across the 0.07 s flash window.
            Paint(flash, tint, 1 - time / .07f, 0);
            Ring(ring, time, 0, tint, 1);
            Ring(echo, time, .09f, tint, .45f);
            // The echo ring shows only at tier 3, even when Ring enabled it.
            echo.enabled &= shotTier == 3;
            // Tiers 0 to 3 light 3 to 6 of the seven streaks.
            int count = 3 + shotTier;
            for (int i = 0; i < streaks.Length; i++) {
                var line = streaks[i];
                // Each streak starts 25 ms plus 6 ms per index into the shot; at time 0.1, streak
                // 2 has start 0.063 and, at tier 0 with dur 0.18, reveal 0.35.
                float start = time - .025f - i * .006f;
                float dur = .18f + shotTier * .02f;
                bool active = showStreaks && i < count && start >= 0 && start < dur;
                line.enabled = active;
                if (!active) continue;
                float reveal = start / dur;
                // Each index advances by the same fixed angle, so the streak directions fan around
                // the forward axis.
                float angle = i * 2.399963f + .37f;
                var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
                float spread = shotSize * (.5f + (2 + shotTier * .5f) * reveal);
                float depth = (2 + (7 + shotTier * 2) * reveal) * shotTravel;
                Vector3 front = direction * spread + Vector3.forward * depth;
                // The tail sits at 65% of the head's spread and 1.5 + 0.4 × tier units further
                // back (scaled by travel), so each streak points back toward the centre.
                Vector3 behind = direction * (spread * .65f) + Vector3.forward * (depth - (1.5f + shotTier * .4f) * shotTravel);
                line.SetPosition(0, behind); line.SetPosition(1, front);
                line.startWidth = .05f * shotSize; line.endWidth = .015f * shotSize;
                Paint(line, tint, (1 - reveal) * .65f, 2);
            }
        }
        /// <summary>
        /// Grows a ring from radius 0.6 to 4 + 1.3 × tier while pushing it forward, then fades it
        /// quadratically; at tier 0, local 0.14 of 0.28 gives r 0.5, radius 2.3 × size and opacity
        /// 0.25 × the given value.
        /// </summary>
        void Ring(MeshRenderer renderer, float time, float delay, Color tint, float opacity) {
            float local = time - delay;
            float duration = .28f + shotTier * .04f;
            renderer.enabled = showRing && local >= 0 && local < duration; if (!renderer.enabled) return;
            float r = local / duration;
            float radius = Mathf.Lerp(.6f, 4 + shotTier * 1.3f, r) * shotSize;
            renderer.transform.localPosition = Vector3.forward * Mathf.Lerp(.15f, 10 + shotTier * 3, r) * shotTravel;
            // The delayed echo is turned 19° so that it does not line up with the main ring.
            renderer.transform.localRotation = Quaternion.Euler(0, 0, delay > 0 ? 19 : 0);
            renderer.transform.localScale = Vector3.one * (radius * 2);
            Paint(renderer, tint, opacity * (1 - r) * (1 - r), 1);
        }
    }
}

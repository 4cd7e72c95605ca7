/*
 * Builds a dust particle system that never emits on its own and fills it through Emit. Create
 * attaches a world-space, non-looping system with emission and shape turned off, size and alpha
 * curves, and the bundle material. Emit then places a fixed pattern of 10 particles, or 5 when
 * settling, around a point, turned by a seed. The same point and seed always give the same layout.
 */
using UnityEngine;

namespace WhitebeardVFX.Runtime
{
    // Dust particle system driven by explicit Emit calls.
    public static class WBTiltDust
    {
        private static Material material;

        public static void Initialize(AssetBundle bundle)
        {
            // While the material is unset, Create logs an error and returns null, and Emit
            // tolerates that null.
            material = bundle ? bundle.LoadAsset<Material>("wbTiltDust") : null;
        }

        public static ParticleSystem Create(Transform parent)
        {
            if (!material) { Debug.LogError("[WB Tilt] wbTiltDust missing. Rebuild bundle."); return null; }
            GameObject go = new GameObject("WB Dense Earth Dust");
            go.transform.SetParent(parent, false);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // AddComponent defaults to playOnAwake; stop that and any recycled prefab state first.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ParticleSystem.MainModule main = ps.main; main.loop = false; main.playOnAwake = false;
            // World simulation space keeps emitted dust where it was placed when the parent moves.
            // The system holds at most 1200 live particles.
            main.simulationSpace = ParticleSystemSimulationSpace.World; main.maxParticles = 1200;
            main.gravityModifier = -0.015f;
            ParticleSystem.EmissionModule em = ps.emission; em.enabled = false;
            ParticleSystem.ShapeModule sh = ps.shape; sh.enabled = false;
            ParticleSystem.SizeOverLifetimeModule size = ps.sizeOverLifetime; size.enabled = true;
            // Particles start at 0.55 of their start size, reach full size at 30% of their life
            // and end at 1.6 times.
            size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f,.55f), new Keyframe(.3f,1f), new Keyframe(1f,1.6f)));
            ParticleSystem.ColorOverLifetimeModule color = ps.colorOverLifetime; color.enabled = true;
            Gradient gradient = new Gradient();
            // Quick fade in, then a slow fade out over the particle lifetime.
            gradient.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.white,0f), new GradientColorKey(Color.white,1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f,0f), new GradientAlphaKey(1f,.08f), new GradientAlphaKey(.65f,.55f), new GradientAlphaKey(0f,1f) });
            color.color = new ParticleSystem.MinMaxGradient(gradient);
            ParticleSystemRenderer renderer = ps.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = material; renderer.renderMode = ParticleSystemRenderMode.Billboard; renderer.maxParticleSize = 1f;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; renderer.receiveShadows = false;
            // Play runs after setup so the system simulates what Emit adds. With emission off, it
            // spawns nothing by itself.
            ps.Play(); return ps;
        }

        public static void Emit(ParticleSystem ps, Vector3 point, int seed, bool settling = false)
        {
            if (!ps) return;
            // 10 initial / 5 settle-up particles.
            for (int i=0; i<(settling ? 5 : 10); i++) {
                // Angle and spread depend only on the index and the seed. i 1 with seed 0 gives
                // about 4.08 radians at spread 1.0, and spread cycles through 0.5, 1, 1.5 and 2.
                float angle = (i*2.399963f + seed)*1.7f;
                float spread = .5f + (i%4)*.5f;
                Vector3 center = point + new Vector3(Mathf.Cos(angle)*spread,.3f,Mathf.Sin(angle)*spread);
                // Initial dust rises at 3 to 5 units per second with alpha 0.5. Settling dust
                // rises at 1.5 with alpha 0.35. Lifetimes span 1.4 to 2.0 seconds.
                ParticleSystem.EmitParams emit = new ParticleSystem.EmitParams { position = center,
                    velocity = new Vector3(Mathf.Cos(angle)*1.5f, settling ? 1.5f : 3f+(i%3), Mathf.Sin(angle)*1.5f),
                    startLifetime = 1.4f+(i%4)*.2f, startSize = 3.5f+(i%3)*1.1f, rotation = i*57f,
                    startColor = new Color(.48f,.43f,.36f,settling?.35f:.5f) };
                ps.Emit(emit, 1);
            }
        }
    }
}

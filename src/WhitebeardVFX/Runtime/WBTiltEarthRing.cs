/*
 * Raises a ring of stone slabs out of the ground around a point, then sinks and shrinks them away.
 * Spawn builds the shared material and mesh once. It then raycasts down at evenly spaced points on
 * a circle and places a slab and a dust puff at each hit that is flat enough. For each slab it
 * stores the transform, buried origin and target height in three parallel lists. Update moves
 * every slab along one shared easing curve over Life seconds, emits a settling dust burst late in
 * the animation, and then destroys the slabs and the root. The tunables are static, so changing
 * them affects every ring spawned afterward.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace WhitebeardVFX.Runtime
{
    public sealed class WBTiltEarthRing : MonoBehaviour
    {
        public static float RiseHeight = 3.5f;
        public static float Life = 1.1f;
        public static float ChunkSpacing = 4.5f;
        /// <summary>
        /// Created on the first Spawn by Assets and shared by every ring.
        /// </summary>
        private static Mesh rock;
        private static Material earth;
        /// <summary>
        /// chunks, origins and heights are parallel lists, and index i in each always refers to the
        /// same slab because Spawn adds to all three together.
        /// </summary>
        private readonly List<Transform> chunks = new List<Transform>();
        private readonly List<Vector3> origins = new List<Vector3>();
        private readonly List<float> heights = new List<float>();
        private float age;
        private bool settlingDust;
        private ParticleSystem dust;
        /// <summary>
        /// Gives a deterministic value in [0,1) for an integer seed, so the same slab index and
        /// ring always get the same jitter.
        /// </summary>
        private static float Noise(int n) { return Mathf.Repeat(Mathf.Sin(n * 12.9898f) * 43758.5453f, 1f); }
        /// <summary>
        /// Returns false, which makes Spawn bail out, only when neither shader is found. The mesh
        /// is built only once the material exists.
        /// </summary>
        private static bool Assets()
        {
            if (!earth)
            {
                Shader shader = Shader.Find("Hopoo Games/Deferred/Standard");
                if (!shader) shader = Shader.Find("Standard");
                if (!shader) { Debug.LogWarning("[WB Tilt] No stone shader found."); return false; }
                earth = new Material(shader) { name = "WB Tilt Earth" };
                earth.SetColor("_Color", new Color(0.32f, 0.29f, 0.25f));
                if (earth.HasProperty("_Glossiness")) earth.SetFloat("_Glossiness", 0f);
            }
            if (!rock)
            {
                // Eight corners of a unit box, with the top four moved inward and at uneven
                // heights to give an irregular slab.
                Vector3[] corners = { new Vector3(-.5f,-.5f,-.5f), new Vector3(.5f,-.5f,-.5f), new Vector3(.5f,-.5f,.5f), new Vector3(-.5f,-.5f,.5f), new Vector3(-.43f,.32f,-.39f), new Vector3(.38f,.5f,-.46f), new Vector3(.48f,.26f,.42f), new Vector3(-.37f,.43f,.5f) };
                int[] cornerTriangles = { 0,1,5, 0,5,4, 1,2,6, 1,6,5, 2,3,7, 2,7,6, 3,0,4, 3,4,7, 4,5,6, 4,6,7, 3,2,1, 3,1,0 };
                // Every triangle gets its own three vertices instead of sharing corners, so
                // RecalculateNormals produces flat faceted shading rather than smoothed edges.
                Vector3[] flatVertices = new Vector3[cornerTriangles.Length]; int[] flatTriangles = new int[cornerTriangles.Length];
                for (int i = 0; i < cornerTriangles.Length; i++) { flatVertices[i] = corners[cornerTriangles[i]]; flatTriangles[i] = i; }
                // Swaps the second and third index of every triangle, which reverses the winding
                // and flips which side of each face renders as the front.
                for (int i = 0; i < flatTriangles.Length; i += 3) { int swap = flatTriangles[i + 1]; flatTriangles[i + 1] = flatTriangles[i + 2]; flatTriangles[i + 2] = swap; }
                rock = new Mesh { name = "WB Chipped Earth Slab", vertices = flatVertices, triangles = flatTriangles };
                rock.RecalculateNormals(); rock.RecalculateBounds();
            }
            return true;
        }
        public static void Spawn(Vector3 center, float radius, int ring)
        {
            if (!Assets()) return;
            GameObject go = new GameObject("WB Rising Earth Ring");
            WBTiltEarthRing earthRing = go.AddComponent<WBTiltEarthRing>();
            earthRing.dust = WBTiltDust.Create(go.transform);
            // The slab count is the circumference divided by the spacing (spacing floored at 2),
            // clamped to 16–84. For example, radius 10 with spacing 4.5 gives ceil(62.83/4.5) =
            // 14, which is raised to 16.
            int count = Mathf.Clamp(Mathf.CeilToInt(2f * Mathf.PI * radius / Mathf.Max(2f, ChunkSpacing)), 16, 84);
            for (int i = 0; i < count; i++)
            {
                // The seed mixes the slab index with ring*101 so neighbouring rings differ. The
                // angle is pushed forward by up to 0.2 of a slot.
                float n = Noise(i + ring * 101 + 1), a = (i + 0.2f * n) / count * Mathf.PI * 2f;
                Vector3 direction = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // Casts 22 units down against world geometry from 10 units above a point whose
                // radius is jittered by ±0.75. Misses, and surfaces with normal.y below 0.45, are
                // skipped, so some slots can stay empty.
                if (!Physics.Raycast(center + direction * (radius + (n - 0.5f) * 1.5f) + Vector3.up * 10f, Vector3.down, out RaycastHit hit, 22f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) || hit.normal.y < 0.45f) continue;
                GameObject fragment = new GameObject("Earth fragment"); fragment.transform.SetParent(go.transform, false);
                fragment.AddComponent<MeshFilter>().sharedMesh = rock;
                MeshRenderer meshRenderer = fragment.AddComponent<MeshRenderer>(); meshRenderer.sharedMaterial = earth; meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                fragment.transform.rotation = Quaternion.LookRotation(direction) * Quaternion.Euler(n * 12f, 0f, (n - 0.5f) * 14f);
                // Width is the arc per slot times 0.92, which leaves small gaps. Height and depth
                // grow with the slab's noise value.
                fragment.transform.localScale = new Vector3(2f * Mathf.PI * radius / count * 0.92f, 1.2f + n, 2.2f + n);
                // The slab starts 0.7 below the hit point, so it sits buried until it rises.
                Vector3 origin = hit.point - Vector3.up * 0.7f;
                fragment.transform.position = origin;
                // The target rise is RiseHeight scaled between 0.75x and 1.25x by the noise.
                earthRing.chunks.Add(fragment.transform); earthRing.origins.Add(origin); earthRing.heights.Add(RiseHeight * Mathf.Lerp(0.75f, 1.25f, n));
                WBTiltDust.Emit(earthRing.dust, hit.point, i + ring * 101, false);
            }
            // If every raycast was skipped there is nothing to animate, so the empty root is
            // removed at once.
            if (earthRing.chunks.Count == 0) Object.Destroy(go);
        }
        private void Update()
        {
            age += Time.deltaTime;
            // Normalised progress. Life is floored at 0.3 s so the divisor can't be near zero.
            float x = age / Mathf.Max(.3f, Life);
            // At the end the slabs are destroyed immediately. Disabling stops further updates, and
            // the root lingers another 2.5 s before it is destroyed.
            if (x >= 1f) { foreach (Transform chunk in chunks) if (chunk) Destroy(chunk.gameObject); enabled = false; Destroy(gameObject, 2.5f); return; }
            // Rise curve: ease up over the first 14%, hold fully raised until 35%, then ease down
            // over the remaining 65%. For example, x = 0.675 gives 1 - SmoothStep(0.5) = 0.5.
            float k = x < .14f ? Mathf.SmoothStep(0f, 1f, x / .14f) : x < .35f ? 1f : 1f - Mathf.SmoothStep(0f, 1f, (x - .35f) / .65f);
            // Fires once at 82%, puffing settling dust at ground level over every other slab
            // (origin + 0.7 is the original hit point).
            if (!settlingDust && x >= 0.82f) { settlingDust = true; for (int i = 0; i < origins.Count; i += 2) WBTiltDust.Emit(dust, origins[i] + Vector3.up * 0.7f, i, true); }
            for (int i = 0; i < chunks.Count; i++)
            {
                if (!chunks[i]) continue;
                chunks[i].position = origins[i] + Vector3.up * (heights[i] * k);
                // After 85%, each frame multiplies the scale by 1 - 10·dt, which shrinks the slabs
                // quickly as they sink. Max keeps the factor from going negative on long frames.
                if (x > .85f) chunks[i].localScale *= Mathf.Max(0f, 1f - Time.deltaTime * 10f);
            }
        }
    }
}

/*
 * Builds a swept-volume mesh behind a bisento swing on clients. Begin creates the trail object and
 * reads its tuning from the shared material; the owner then toggles SetEmitting during the swing
 * and calls Stop at the end. Each LateUpdate records a root/tip pose, drops samples older than the
 * trail life and rebuilds the mesh. Draw smooths the recorded poses into a dense strip and gives
 * each row a consistent normal. It then emits one or two offset ribbon sheets, plus contour walls
 * and end caps when a thickness is set. Initialize must run first, since Begin returns null
 * without the loaded material.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace WhitebeardVFX.Runtime
{
    /// <summary>
    /// Order 100 runs this LateUpdate after the LateUpdate of default-order components, so changes
    /// they make to the tracked transforms that frame are included.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public sealed class WBBisentoTrail : MonoBehaviour
    {
        /// <summary>
        /// Shared by every trail: Initialize sets them, and Begin and Draw read them; warned limits
        /// Begin's missing-setup warning to one log until the next Initialize, and a null
        /// contourPoints keeps every trail flat because thickness then stays 0.
        /// </summary>
        static Material material;
        static bool warned;
        static Vector2[] contourPoints;

        /// <summary>
        /// Matches the JSON shape JsonUtility expects, an object with a points array; Walls reads
        /// the points in pairs as segments in (age, width) UV space.
        /// </summary>
        [Serializable] class ContourData { public Vector2[] points; }

        public static void Initialize(AssetBundle bundle)
        {
            material = bundle ? bundle.LoadAsset<Material>("wbBisentoSlash") : null;
            warned = false;
            contourPoints = null;
            var contourAsset = bundle ? bundle.LoadAsset<TextAsset>("wbSlashContours") : null;
            if (contourAsset != null)
            {
                // A parse failure leaves contourPoints null, so the warning below also fires and
                // trails fall back to flat.
                try { contourPoints = JsonUtility.FromJson<ContourData>(contourAsset.text).points; }
                catch (Exception ex) { Debug.LogWarning("[WB Trail] Contour parse failed: " + ex.Message); }
            }
            if (contourPoints == null) Debug.LogWarning("[WB Trail] wbSlashContours missing. Run Apply Trail Volume and rebuild bundle; using flat trail until then.");
        }

        public static WBBisentoTrail Begin(Transform model, bool heavy, float attackSpeed, int swingIndex = 0, bool air = false, CharacterBody owner = null)
        {
            // Returns null unless a network client is active, so callers must handle a null trail.
            if (!UnityEngine.Networking.NetworkClient.active || !model) return null;
            var locator = model.GetComponent<ChildLocator>();
            var base_ = locator ? locator.FindChild("BisentoTrailBase") : null;
            var tip = locator ? locator.FindChild("BisentoTrailTip") : null;
            if (!material || !base_ || !tip) { if (!warned) Debug.LogWarning("[WB Bisento Trail] wbBisentoSlash material or BisentoTrailBase/Tip ChildLocator entries missing."); warned = true; return null; }
            var go = new GameObject("WB Bisento Swing Trail");
            var trail = go.AddComponent<WBBisentoTrail>();
            trail.rootPoint = base_;
            trail.tipPoint = tip;
            // Life shrinks with the square root of attack speed and grows 20% for heavy swings:
            // _TrailLife 0.3, heavy, attack speed 4 gives 0.3 × 1.2 / 2 = 0.18 s; the 0.1 floor
            // keeps the divisor above zero and the clamp holds life between 0.045 and 0.6 s.
            trail.life = Mathf.Clamp(material.GetFloat("_TrailLife") * (heavy ? 1.2f : 1f) / Mathf.Sqrt(Mathf.Max(0.1f, attackSpeed)), 0.045f, 0.6f);
            trail.widthScale = Mathf.Clamp(material.GetFloat("_WidthScale"), 0.1f, 4f);
            trail.tipExtension = Mathf.Clamp(material.GetFloat("_TipExtension"), 0f, 5f);
            trail.smoothness = material.HasProperty("_Smoothing") ? Mathf.Clamp01(material.GetFloat("_Smoothing")) : 1f;
            trail.depth = Mathf.Clamp(material.GetFloat("_RibbonDepth"), 0f, 1f);
            // Thickness stays 0 without contour data, which makes Draw emit a single double-sided
            // sheet and skip Walls.
            trail.thickness = contourPoints != null && material.HasProperty("_Thickness") ? Mathf.Clamp(material.GetFloat("_Thickness"), 0f, 0.6f) : 0f;
            trail.strength = heavy ? 1f : 0.9f;

            // 32-bit indices let the combined sheets, walls and caps pass 65,535 vertices, and
            // MarkDynamic suits a mesh rebuilt every frame.
            trail.mesh = new Mesh { name = "WB Bisento Volume", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            trail.mesh.MarkDynamic();
            go.AddComponent<MeshFilter>().sharedMesh = trail.mesh;
            trail.meshRenderer = go.AddComponent<MeshRenderer>();
            trail.meshRenderer.sharedMaterial = material;
            trail.meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.meshRenderer.receiveShadows = false;
            // Hidden until Draw has at least two samples to span.
            trail.meshRenderer.enabled = false;
            var body = owner ? owner : model.GetComponentInParent<CharacterBody>();
            var skinController = model.GetComponent<ModelSkinController>();
            var prime = false;
            // The Prime palette is picked when the active skin's token or asset name contains
            // PRIME, ignoring case; a missing body, missing controller or out-of-range skin index
            // keeps the default colors.
            if (body && skinController != null && skinController.skins != null && body.skinIndex < skinController.skins.Length) { var skin = skinController.skins[body.skinIndex]; prime = skin && (skin.nameToken + " " + skin.name).IndexOf("PRIME", StringComparison.OrdinalIgnoreCase) >= 0; }
            // A property block gives this renderer its own colors without altering the material
            // shared by every trail.
            var block = new MaterialPropertyBlock();
            block.SetColor("_Tint", material.GetColor(prime ? "_PrimeEdge" : "_OldEdge"));
            block.SetColor("_BodyColor", material.GetColor(prime ? "_PrimeBody" : "_OldBody"));
            trail.meshRenderer.SetPropertyBlock(block);
            return trail;
        }
        /// <summary>
        /// Ignored after Stop; switching on from off drops old samples and the remembered pose so a
        /// new swing does not join the previous one.
        /// </summary>
        public void SetEmitting(bool value) { if (stopping) return; if (value && !emitting) { samples.Clear(); previousValid = false; } emitting = value; }
        /// <summary>
        /// Stop is final: LateUpdate stops sampling and destroys the object once the remaining
        /// samples have aged out.
        /// </summary>
        public void Stop() { emitting = false; stopping = true; }

        /// <summary>
        /// a is the root end and b the extended tip end of the blade, recorded at time.
        /// </summary>
        struct Sample { public Vector3 a, b; public float time; }
        Transform rootPoint, tipPoint;
        Mesh mesh;
        MeshRenderer meshRenderer;
        readonly List<Sample> samples = new List<Sample>(96);
        readonly List<Vector3> vertices = new List<Vector3>(192);
        readonly List<Vector2> uv = new List<Vector2>(192);
        readonly List<Color> colors = new List<Color>(192);
        readonly List<int> triangles = new List<int>(570);
        /// <summary>
        /// kinds feeds UV channel 1, whose x marks ribbon sheets (0), contour walls (1) and end
        /// caps (2).
        /// </summary>
        readonly List<Vector2> kinds = new List<Vector2>(20000);
        readonly List<Vector3> frameNormals = new List<Vector3>(1152);
        /// <summary>
        /// smooth holds the subdivided samples and frameNormals one normal per smooth entry; at
        /// most 95 segments × 12 steps + 1 = 1141 entries, within the 1152 capacity.
        /// </summary>
        readonly List<Sample> smooth = new List<Sample>(1152);
        /// <summary>
        /// previousRoot and previousTip are last frame's extended pose, meaningful once
        /// previousValid is set; they are used to detect jumps and to seed an empty trail.
        /// </summary>
        bool emitting, stopping, previousValid;
        Vector3 previousRoot, previousTip;
        float life, strength, widthScale, tipExtension, depth, smoothness, thickness;

        void LateUpdate()
        {
            var now = Time.time;
            while (samples.Count > 1 && now - samples[1].time >= life) samples.RemoveAt(0);
            if (samples.Count == 1 && now - samples[0].time >= life) samples.Clear();
            // Losing either transform or deactivating the root ends the trail as if Stop were
            // called.
            if (rootPoint == null || tipPoint == null || !rootPoint.gameObject.activeInHierarchy) Stop();
            if (!stopping)
            {
                var root = rootPoint.position;
                var realTip = tipPoint.position;
                var axis = realTip - root;
                // The tip is the root-to-tip axis scaled by widthScale, then pushed tipExtension
                // units further along it.
                var tip = root + axis * widthScale + axis.normalized * tipExtension;
                // A jump of more than 12 units at either end in one frame clears the trail instead
                // of stretching a band across the gap.
                var discontinuity = previousValid && (Vector3.Distance(tip, previousTip) > 12f || Vector3.Distance(root, previousRoot) > 12f);
                if (discontinuity) samples.Clear();
                if (emitting)
                {
                    // When an emitting trail is empty but last frame's pose is known and
                    // continuous, that pose is added backdated by at most half the life, so the
                    // new sample already forms a segment.
                    if (samples.Count == 0 && previousValid && !discontinuity) samples.Add(new Sample { a = previousRoot, b = previousTip, time = now - Mathf.Min(Time.deltaTime, life * 0.5f) });
                    // A sample is added only after either end moves more than 0.02 units (squared
                    // 0.0004), so a still blade does not pile up duplicates.
                    if (samples.Count == 0 || Vector3.SqrMagnitude(tip - samples[samples.Count - 1].b) > 0.0004f || Vector3.SqrMagnitude(root - samples[samples.Count - 1].a) > 0.0004f) samples.Add(new Sample { a = root, b = tip, time = now });
                }
                previousRoot = root; previousTip = tip; previousValid = true;
            }
            // Caps the raw history at 96 samples by dropping the oldest.
            if (samples.Count > 96) samples.RemoveRange(0, samples.Count - 96);
            Draw(now);
            // Destruction waits until a stopped trail has no samples left, so its tail fades out
            // first.
            if (stopping && samples.Count == 0) Destroy(gameObject);
        }

        /// <summary>
        /// Time-parameterized Hermite segment from p1 to p2: each tangent is the neighbour
        /// difference scaled by this segment's share of the surrounding time span and clamped to
        /// 1.5× the segment length to avoid overshoot loops; amount blends from the straight line
        /// (0) to the curve (1).
        /// </summary>
        static Vector3 Curve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t0, float t1, float t2, float t3, float t, float amount)
        {
            // The floors prevent division by zero when samples share a timestamp.
            var dt = Mathf.Max(0.00001f, t2 - t1);
            var maxTangent = Vector3.Distance(p1, p2) * 1.5f;
            var m1 = Vector3.ClampMagnitude((p2 - p0) * (dt / Mathf.Max(0.00001f, t2 - t0)), maxTangent);
            var m2 = Vector3.ClampMagnitude((p3 - p1) * (dt / Mathf.Max(0.00001f, t3 - t1)), maxTangent);
            var tSquared = t * t; var tCubed = tSquared * t;
            var hermite = (2f * tCubed - 3f * tSquared + 1f) * p1 + (tCubed - 2f * tSquared + t) * m1 + (-2f * tCubed + 3f * tSquared) * p2 + (tCubed - tSquared) * m2;
            return Vector3.Lerp(Vector3.Lerp(p1, p2, t), hermite, amount);
        }

        /// <summary>
        /// Subdivides each sample pair, reusing end samples as missing neighbours; a 1.0 unit move
        /// gives ceil(1.0 / 0.18) = 6 steps, held between 3 and 12. Steps cover t from 0 to just
        /// below 1, the final sample is appended once, and times are interpolated so smooth stays
        /// in time order for AtUV.
        /// </summary>
        void SmoothSamples()
        {
            smooth.Clear();
            for (int i = 0; i < samples.Count - 1; i++)
            {
                var s0 = samples[Mathf.Max(0, i - 1)];
                var s1 = samples[i];
                var s2 = samples[i + 1];
                var s3 = samples[Mathf.Min(samples.Count - 1, i + 2)];
                var distance = Mathf.Max(Vector3.Distance(s1.a, s2.a), Vector3.Distance(s1.b, s2.b));
                var steps = Mathf.Clamp(Mathf.CeilToInt(distance / 0.18f), 3, 12);
                for (int j = 0; j < steps; j++)
                {
                    var t = j / (float)steps;
                    smooth.Add(new Sample
                    {
                        a = Curve(s0.a, s1.a, s2.a, s3.a, s0.time, s1.time, s2.time, s3.time, t, smoothness),
                        b = Curve(s0.b, s1.b, s2.b, s3.b, s0.time, s1.time, s2.time, s3.time, t, smoothness),
                        time = Mathf.Lerp(s1.time, s2.time, t),
                    });
                }
            }
            smooth.Add(samples[samples.Count - 1]);
        }

        /// <summary>
        /// Alpha stays at full strength up to age 0.25, then eases to 0 at age 1; age 0.625 maps to
        /// 0.5 and gives half strength.
        /// </summary>
        float Fade(float age) { return (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.25f, 1f, age))) * strength; }
        /// <summary>
        /// Appends one vertex to the parallel lists and returns its index for Tri.
        /// </summary>
        int Vertex(Vector3 pos, Vector2 tex, float alpha, float kind)
        {
            var index = vertices.Count;
            vertices.Add(pos); uv.Add(tex); colors.Add(new Color(1f, 1f, 1f, alpha)); kinds.Add(new Vector2(kind, 0f));
            return index;
        }
        void Tri(int a, int b, int c) { triangles.Add(a); triangles.Add(b); triangles.Add(c); }

        /// <summary>
        /// v runs from 0 at the root to 1 at the tip, so the depth bulge along the normal is zero
        /// at both edges and largest mid-width.
        /// </summary>
        Vector3 Point(Sample s, Vector3 normal, float v) { return Vector3.Lerp(s.a, s.b, v) + normal * (depth * Mathf.Sin(v * Mathf.PI)); }
        /// <summary>
        /// Half thickness tapers from 0.5 × thickness at age 0 to 0.15 × thickness at age 1;
        /// thickness 0.4 goes from 0.2 to 0.06.
        /// </summary>
        float Half(float age) { return thickness * 0.5f * (1f - 0.7f * age); }

        /// <summary>
        /// Builds a quad spanning both offset sheets between p and q, in both windings so the wall
        /// shows from either side; each UV's x sets that end's taper and fade.
        /// </summary>
        void Side(Vector3 p, Vector3 q, Vector3 np, Vector3 nq, Vector2 up, Vector2 uq, float kind)
        {
            var o = vertices.Count;
            Vertex(p + np * Half(up.x), up, Fade(up.x), kind);
            Vertex(p - np * Half(up.x), up, Fade(up.x), kind);
            Vertex(q + nq * Half(uq.x), uq, Fade(uq.x), kind);
            Vertex(q - nq * Half(uq.x), uq, Fade(uq.x), kind);
            Tri(o, o + 1, o + 2); Tri(o + 2, o + 1, o + 3);
            Tri(o + 2, o + 1, o); Tri(o + 3, o + 1, o + 2);
        }

        /// <summary>
        /// Maps an (age, width) UV back to world space: age becomes a time, a binary search finds
        /// the smooth pair bracketing it, and position and normal are interpolated between them;
        /// the search relies on smooth being in ascending time.
        /// </summary>
        void AtUV(Vector2 tex, float now, out Vector3 pos, out Vector3 normal)
        {
            var time = now - tex.x * life;
            int lo = 0, hi = smooth.Count - 1;
            while (hi - lo > 1) { int mid = (lo + hi) / 2; if (smooth[mid].time < time) lo = mid; else hi = mid; }
            var alpha = Mathf.InverseLerp(smooth[lo].time, smooth[hi].time, time);
            normal = Vector3.Lerp(frameNormals[lo], frameNormals[hi], alpha).normalized;
            var sample = new Sample { a = Vector3.Lerp(smooth[lo].a, smooth[hi].a, alpha), b = Vector3.Lerp(smooth[lo].b, smooth[hi].b, alpha) };
            pos = Point(sample, normal, tex.y);
        }

        void Walls(float now)
        {
            // start is the age of the newest drawn sample and end that of the oldest, so only
            // contour parts within the visible age range are built.
            float start = Mathf.Clamp01((now - smooth[smooth.Count - 1].time) / life);
            float end = Mathf.Clamp01((now - smooth[0].time) / life);
            for (int i = 0; i + 1 < contourPoints.Length; i += 2)
            {
                var a = contourPoints[i]; var b = contourPoints[i + 1];
                // Segments are ordered by age, skipped when fully outside the range, clipped at
                // either bound, and dropped when clipping leaves almost no length.
                if (a.x > b.x) { var tmp = a; a = b; b = tmp; }
                if (b.x < start || a.x > end) continue;
                var a0 = a; var b0 = b;
                if (a.x < start) a = Vector2.Lerp(a0, b0, Mathf.InverseLerp(a0.x, b0.x, start));
                if (b.x > end) b = Vector2.Lerp(a0, b0, Mathf.InverseLerp(a0.x, b0.x, end));
                if ((b - a).sqrMagnitude < 1e-10f) continue;
                Vector3 pa, pb, na, nb;
                AtUV(a, now, out pa, out na); AtUV(b, now, out pb, out nb);
                Side(pa, pb, na, nb, a, b, 1f);
            }
            // Two end caps, at the newest and the oldest age, each split into 32 bands across the
            // width.
            const int rings = 32;
            for (int cap = 0; cap < 2; cap++)
            {
                float u = cap == 0 ? start : end;
                for (int ring = 0; ring < rings; ring++)
                {
                    var a = new Vector2(u, ring / (float)rings);
                    var b = new Vector2(u, (ring + 1) / (float)rings);
                    Vector3 pa, na, pb, nb; AtUV(a, now, out pa, out na); AtUV(b, now, out pb, out nb);
                    Side(pa, pb, na, nb, a, b, 2f);
                }
            }
        }

        void Draw(float now)
        {
            mesh.Clear();
            // With fewer than two samples the mesh stays empty and the renderer hidden.
            meshRenderer.enabled = samples.Count >= 2;
            if (samples.Count < 2) return;
            vertices.Clear(); uv.Clear(); colors.Clear(); triangles.Clear(); kinds.Clear(); frameNormals.Clear();
            SmoothSamples();

            Vector3 previous = Vector3.zero;
            for (int i = 0; i < smooth.Count; i++)
            {
                var center = smooth[i];
                var before = smooth[Mathf.Max(0, i - 1)];
                var after = smooth[Mathf.Min(smooth.Count - 1, i + 1)];
                // Travel is the change in the blade's midpoint between neighbouring rows; crossing
                // the blade axis with it gives the row normal.
                var travel = (after.a + after.b - before.a - before.b) * 0.5f;
                var normal = Vector3.Cross(center.b - center.a, travel).normalized;
                // Fallbacks when the blade barely moves or moves along its own axis: the last
                // row's normal, then the axis crossed with up, then world right; flipping against
                // the previous normal keeps the frame from twisting along the trail.
                if (normal.sqrMagnitude < 0.01f) normal = previous;
                if (normal.sqrMagnitude < 0.01f) normal = Vector3.Cross(center.b - center.a, Vector3.up).normalized;
                if (normal.sqrMagnitude < 0.01f) normal = Vector3.right;
                if (Vector3.Dot(normal, previous) < 0f) normal = -normal;
                frameNormals.Add(normal);
                previous = normal;
            }
            const int cols = 6;
            // A thickness gives two sheets offset by ±Half along the normal; otherwise only one
            // sheet is built.
            var sidesCount = thickness > 0.0001f ? 2 : 1;
            for (int side = 0; side < sidesCount; side++)
            {
                var start = vertices.Count;
                float direction = side == 0 ? 1f : -1f;
                for (int i = 0; i < smooth.Count; i++)
                {
                    var s = smooth[i];
                    var age = Mathf.Clamp01((now - s.time) / life);
                    var normal = frameNormals[i];
                    var offset = normal * (Half(age) * direction);
                    for (int col = 0; col <= cols; col++)
                    {
                        float v = col / (float)cols;
                        Vertex(Point(s, normal, v) + offset, new Vector2(age, v), Fade(age), 0f);
                        if (i > 0 && col > 0)
                        {
                            // Rows hold cols + 1 = 7 vertices: for i = 1, col = 1 and start 0, c =
                            // 8, so bl = 0, br = 1, tl = 7 and tr = 8.
                            int c = start + i * (cols + 1) + col;
                            int bl = c - cols - 2;
                            int br = c - cols - 1;
                            int tl = c - 1;
                            int tr = c;
                            // Winding is chosen so each quad faces along direction × normal, the
                            // outward side of its sheet.
                            bool flip = Vector3.Dot(Vector3.Cross(vertices[br] - vertices[bl], vertices[tl] - vertices[bl]), normal) * direction < 0f;
                            if (flip) { Tri(bl, tl, br); Tri(tl, tr, br); }
                            else { Tri(bl, br, tl); Tri(tl, br, tr); }
                            // A lone sheet also gets the reverse winding so it shows from both
                            // sides.
                            if (sidesCount == 1)
                            {
                                if (flip) { Tri(bl, br, tl); Tri(tl, br, tr); }
                                else { Tri(bl, tl, br); Tri(tl, tr, br); }
                            }
                        }
                    }
                }
            }
            if (thickness > 0.0001f && contourPoints != null) Walls(now);
            mesh.SetVertices(vertices); mesh.SetUVs(0, uv); mesh.SetUVs(1, kinds); mesh.SetColors(colors); mesh.SetTriangles(triangles, 0); mesh.RecalculateBounds();
        }
        /// <summary>
        /// The mesh was created in code and is not released with the GameObject, so it is destroyed
        /// here.
        /// </summary>
        void OnDestroy() { if (mesh) Destroy(mesh); }
    }
}

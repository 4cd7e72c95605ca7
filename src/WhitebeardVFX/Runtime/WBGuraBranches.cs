using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace WhitebeardVFX.Runtime {
    /// <summary>
    /// The released quake as a fractured pane at this transform, facing along its forward: shards
    /// of the surface material split by crack strips of the crack material. The cracks come from
    /// the seed, so every release of a tier breaks the same way.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class WBGuraBranches : MonoBehaviour {
        public Material surfaceMaterial, crackMaterial;
        /// <summary>
        /// Pane width for tiers 0 to 3 in x, y, z and w, before sizeMultiplier.
        /// </summary>
        public Vector4 tierWidths;
        public float sizeMultiplier = 1, verticalRatio = 1, depth, crackWidth, faceTint, faceShade;
        public int seed;
        GameObject root; Mesh faces, cracks; MeshRenderer faceRenderer, crackRenderer;
        MaterialPropertyBlock block;
        int builtTier = -1;
        /// <summary>
        /// The meshes are built at runtime, so they go away only when destroyed here.
        /// </summary>
        void OnDestroy() { StopPreview(); }
        /// <summary>
        /// Hides at once; the objects go at the end of the frame. The next Sample builds anew.
        /// </summary>
        public void StopPreview() {
            if (root) { root.SetActive(false); Destroy(root); }
            if (faces) Destroy(faces);
            if (cracks) Destroy(cracks);
            root = null; faces = cracks = null; builtTier = -1;
        }
        void Build(int tier) {
            // A pane is built once per tier and rebuilt only when the tier changes.
            if (root && builtTier == tier) return;
            StopPreview();
            if (!surfaceMaterial || !crackMaterial) return;
            builtTier = tier;
            block = new MaterialPropertyBlock();
            float halfWidth = tierWidths[tier] * sizeMultiplier * .5f, halfHeight = halfWidth * verticalRatio;
            var random = new System.Random(seed);
            // 5 to 7 cracks run from the centre to the rim, each bent at three jittered joints.
            const int joints = 4;
            int count = 5 + random.Next(3);
            var lines = new Vector3[count][];
            for (int i = 0; i < count; i++) {
                float angle = (i + .3f + .4f * (float)random.NextDouble()) * Mathf.PI * 2 / count;
                var direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
                var side = new Vector3(-direction.y, direction.x, 0);
                // The reach puts the crack's end on the pane's rectangular rim.
                float reach = 1 / Mathf.Max(Mathf.Abs(direction.x) / halfWidth, Mathf.Abs(direction.y) / halfHeight);
                lines[i] = new Vector3[joints + 1];
                for (int j = 0; j <= joints; j++) {
                    float bend = j == 0 || j == joints ? 0 : ((float)random.NextDouble() - .5f) * reach * .25f;
                    lines[i][j] = direction * (reach * j / joints) + side * bend;
                }
            }
            // Each shard fills the wedge between two neighbouring cracks; its grey level lets the
            // surface material shade shards apart.
            var points = new List<Vector3>(); var colors = new List<Color>(); var triangles = new List<int>();
            for (int i = 0; i < count; i++) {
                Vector3[] a = lines[i], b = lines[(i + 1) % count];
                float grey = (float)random.NextDouble(); var shade = new Color(grey, grey, grey, 1);
                int start = points.Count;
                for (int j = 0; j <= joints; j++) { points.Add(a[j]); points.Add(b[j]); colors.Add(shade); colors.Add(shade); }
                for (int j = 0; j < joints; j++) {
                    int k = start + j * 2;
                    if (j > 0) triangles.AddRange(new[] { k, k + 1, k + 3 });
                    triangles.AddRange(new[] { k, k + 3, k + 2 });
                }
            }
            faces = MakeMesh("Gura Fracture Faces", points, colors, triangles);
            // Crack strips are crackWidth wide at the centre, taper to 40% at the rim and sit a
            // little in front of the shards.
            points.Clear(); colors.Clear(); triangles.Clear();
            foreach (Vector3[] line in lines) {
                int start = points.Count;
                for (int j = 0; j <= joints; j++) {
                    Vector3 along = line[Mathf.Min(j + 1, joints)] - line[Mathf.Max(j - 1, 0)];
                    Vector3 side = new Vector3(-along.y, along.x, 0).normalized * crackWidth * .5f * (1 - .6f * j / joints);
                    points.Add(line[j] + side - Vector3.forward * .01f); points.Add(line[j] - side - Vector3.forward * .01f);
                    colors.Add(Color.white); colors.Add(Color.white);
                    if (j > 0) { int k = start + j * 2; triangles.AddRange(new[] { k - 2, k, k - 1, k - 1, k, k + 1 }); }
                }
            }
            cracks = MakeMesh("Gura Fracture Cracks", points, colors, triangles);
            root = new GameObject("Gura Release Branches (runtime)");
            root.transform.SetParent(transform, false);
            faceRenderer = MakeRenderer("Faces", faces, surfaceMaterial);
            crackRenderer = MakeRenderer("Cracks", cracks, crackMaterial);
            root.SetActive(false);
        }
        static Mesh MakeMesh(string label, List<Vector3> points, List<Color> colors, List<int> triangles) {
            var mesh = new Mesh { name = label };
            mesh.vertices = points.ToArray(); mesh.colors = colors.ToArray(); mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds(); return mesh;
        }
        MeshRenderer MakeRenderer(string label, Mesh mesh, Material material) {
            var g = new GameObject(label); g.transform.SetParent(root.transform, false);
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            var r = g.AddComponent<MeshRenderer>(); r.sharedMaterial = material;
            r.shadowCastingMode = ShadowCastingMode.Off; r.receiveShadows = false; return r;
        }
        /// <summary>
        /// The pane shows only while fade is above 0. Both renderers get the same block.
        /// </summary>
        public void Sample(float time, float fade, Color tint, float pixels, int tier) {
            if (!isActiveAndEnabled) return;
            Build(Mathf.Clamp(tier, 0, 3)); if (!root) return;
            root.SetActive(fade > 0); if (!root.activeSelf) return;
            block.Clear(); block.SetColor("_Tint", tint); block.SetFloat("_Fade", fade);
            block.SetFloat("_Age", time); block.SetFloat("_OffsetPixels", pixels);
            block.SetFloat("_FaceTint", faceTint); block.SetFloat("_FaceShade", faceShade); block.SetFloat("_Depth", depth);
            faceRenderer.SetPropertyBlock(block); crackRenderer.SetPropertyBlock(block);
        }
    }
}

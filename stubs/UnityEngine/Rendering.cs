// Stand-in of the Unity engine's rendering types (not the engine's code): meshes, materials, shaders,
// renderers, line and trail renderers and particle systems as data holders; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Any non-empty name yields a shader, created and cached on first use, unlike Unity,
            // which returns null when no shader has that name.
            if (!shaders.TryGetValue(name, out Shader shader)) shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        internal Dictionary<string, float> floats = new Dictionary<string, float>();
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name; shader = source.shader;
            floats = new Dictionary<string, float>(source.floats); colors = new Dictionary<string, Color>(source.colors);
        }
        /// <summary>
        /// This is true only for names already set on this material, whereas Unity answers from the
        /// properties the material's shader declares.
        /// </summary>
        public bool HasProperty(string name) => floats.ContainsKey(name) || colors.ContainsKey(name);
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetFloat(string name, float value) => floats[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void Clear() => values.Clear();
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public Color GetColor(string name) => values.TryGetValue(name, out object v) && v is Color c ? c : default;
    }

    public sealed class Mesh : Object
    {
        List<int[]> submeshes = new List<int[]> { new int[0] };
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;
        public IndexFormat indexFormat;
        public int subMeshCount
        {
            get => submeshes.Count;
            set { while (submeshes.Count < value) submeshes.Add(new int[0]); if (submeshes.Count > value) submeshes.RemoveRange(value, submeshes.Count - value); }
        }
        public int[] triangles { get => submeshes.SelectMany(s => s).ToArray(); set { submeshes = new List<int[]> { (int[])value.Clone() }; } }
        public int[] GetTriangles(int submesh) => (int[])submeshes[submesh].Clone();
        /// <summary>
        /// A submesh index past the end grows subMeshCount to fit in this stub, whereas Unity
        /// rejects an index that is not below subMeshCount.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true) { subMeshCount = Math.Max(subMeshCount, submesh + 1); submeshes[submesh] = (int[])triangles.Clone(); if (calculateBounds) RecalculateBounds(); }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) => SetTriangles(triangles.ToArray(), submesh, calculateBounds);
        public void SetVertices(List<Vector3> list) => vertices = list.ToArray();
        /// <summary>
        /// Channels other than 0 are ignored here, while Unity stores them as the mesh's further UV
        /// sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> list) { if (channel == 0) uv = list.ToArray(); }
        public void SetColors(List<Color> list) => colors = list.ToArray();
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; submeshes = new List<int[]> { new int[0] }; }
        public void MarkDynamic() { }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            normals = new Vector3[vertices.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 n = Vector3.Cross(vertices[t[i + 1]] - vertices[t[i]], vertices[t[i + 2]] - vertices[t[i]]);
                normals[t[i]] += n; normals[t[i + 1]] += n; normals[t[i + 2]] += n;
            }
            for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
        }
    }

    public class Renderer : Component
    {
        internal MaterialPropertyBlock properties = new MaterialPropertyBlock();
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public void SetPropertyBlock(MaterialPropertyBlock block) { properties = new MaterialPropertyBlock(); foreach (var v in block.values) properties.values[v.Key] = v.Value; }
    }

    public sealed class MeshFilter : Component { public Mesh sharedMesh; }
    public class MeshRenderer : Renderer { }

    public enum SkinQuality { Auto, Bone1, Bone2, Bone4 }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public Bounds localBounds;
        public bool updateWhenOffscreen;
        public SkinQuality quality;
    }

    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public bool useWorldSpace = true;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public LineAlignment alignment;
        public LineTextureMode textureMode;
    }

    public sealed class TrailRenderer : Renderer
    {
        public bool emitting = true;
        public float time = 5f, minVertexDistance = 0.1f, widthMultiplier = 1f;
        public LineAlignment alignment;
        public LineTextureMode textureMode;
        public int numCapVertices, numCornerVertices;
        public AnimationCurve widthCurve;
        public Gradient colorGradient;
        /// <summary>
        /// This has an empty body because no trail points are kept; in Unity it removes every point
        /// of the trail.
        /// </summary>
        public void Clear() { }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public sealed class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
    }

    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color color, float time) { this.color = color; this.time = time; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    [Serializable]
    public sealed class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public float maxParticleSize = 0.5f;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        bool loop = true, playOnAwake = true, emissionEnabled = true, shapeEnabled = true, sizeEnabled, colorEnabled;
        ParticleSystemSimulationSpace simulationSpace;
        ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        int maxParticles = 1000;
        float gravityModifier;
        MinMaxCurve sizeCurve;
        MinMaxGradient colorGradient;
        public bool isPlaying { get; private set; }
        /// <summary>Particles emitted since the last clear; nothing is simulated.</summary>
        public int particleCount { get; private set; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        /// <summary>
        /// Playing only sets the flag and emits nothing, so particleCount changes only through Emit
        /// or a clearing Stop.
        /// </summary>
        public void Play(bool withChildren = true) { isPlaying = true; if (withChildren) foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>()) child.isPlaying = true; }
        /// <summary>
        /// withChildren is ignored and only this system stops, unlike Unity, which by default also
        /// stops the child systems.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting)
        {
            isPlaying = false;
            if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) particleCount = 0;
        }
        /// <summary>
        /// The emit parameters are ignored here; only the count adds to particleCount, up to
        /// maxParticles.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) { particleCount = Math.Min(maxParticles, particleCount + count); }
        public void Emit(int count) { particleCount = Math.Min(maxParticles, particleCount + count); }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public bool loop { get => system.loop; set => system.loop = value; }
            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => system.simulationSpace; set => system.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => system.scalingMode; set => system.scalingMode = value; }
            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
            /// <summary>
            /// Only the constant is stored, so a curve assigned to gravityModifier is lost, unlike
            /// Unity, which keeps the whole MinMaxCurve.
            /// </summary>
            public MinMaxCurve gravityModifier { get => new MinMaxCurve(system.gravityModifier); set => system.gravityModifier = value.constant; }
        }
        public struct EmissionModule { readonly ParticleSystem system; internal EmissionModule(ParticleSystem s) { system = s; } public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; } }
        public struct ShapeModule { readonly ParticleSystem system; internal ShapeModule(ParticleSystem s) { system = s; } public bool enabled { get => system.shapeEnabled; set => system.shapeEnabled = value; } }
        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem system; internal SizeOverLifetimeModule(ParticleSystem s) { system = s; }
            public bool enabled { get => system.sizeEnabled; set => system.sizeEnabled = value; }
            public MinMaxCurve size { get => system.sizeCurve; set => system.sizeCurve = value; }
        }
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem system; internal ColorOverLifetimeModule(ParticleSystem s) { system = s; }
            public bool enabled { get => system.colorEnabled; set => system.colorEnabled = value; }
            public MinMaxGradient color { get => system.colorGradient; set => system.colorGradient = value; }
        }
        public struct MinMaxCurve
        {
            public float constant; public AnimationCurve curve;
            public MinMaxCurve(float constant) { this.constant = constant; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constant = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient { public Gradient gradient; public MinMaxGradient(Gradient gradient) { this.gradient = gradient; } }
        public struct EmitParams
        {
            public Vector3 position, velocity;
            public float startLifetime, startSize, rotation;
            public Color32 startColor;
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public static implicit operator Color32(Color c) => new Color32 { r = (byte)(Mathf.Clamp01(c.r) * 255f), g = (byte)(Mathf.Clamp01(c.g) * 255f), b = (byte)(Mathf.Clamp01(c.b) * 255f), a = (byte)(Mathf.Clamp01(c.a) * 255f) };
    }

    public class Texture : Object { }
    public sealed class Sprite : Object { }
}

/*
 * Spawns the release effect on clients. Initialize loads three materials and a JSON settings asset
 * from an asset bundle, and Spawn then places a new object in front of the character along the aim
 * and attaches WBGuraPlayback. Playback copies the settings into a WBGuraBranches and a
 * WBGuraLayers component, advances elapsed time each frame and feeds both the same time and tint.
 * It destroys the object once both the configured duration and the 0.65 s accent window have
 * passed. Spawn does nothing unless Initialize loaded every asset and settings with version 1.
 */
using UnityEngine;
using UnityEngine.Networking;
using WhitebeardMod.Survivors.Whitebeard.SkillStates;

namespace WhitebeardVFX.Runtime {
    public static class WBGuraVFX {
        static Material surface, cracks, accent;
        static WBGuraSettings settings;
        /// <summary>
        /// Keeps the missing-asset error to one log per Initialize.
        /// </summary>
        static bool warned;
        public static void Initialize(AssetBundle bundle) {
            // Clearing these lets a repeated Initialize warn again and drop old settings when the
            // new ones fail to parse.
            warned = false; settings = null;
            if (!bundle) { Debug.LogError("[WB Gura VFX] AssetBundle missing."); return; }
            surface = bundle.LoadAsset<Material>("wbGuraSurface");
            cracks = bundle.LoadAsset<Material>("wbGuraCracks");
            accent = bundle.LoadAsset<Material>("wbGuraAccent");
            var asset = bundle.LoadAsset<TextAsset>("wbGuraSettings");
            if (asset) try { settings = JsonUtility.FromJson<WBGuraSettings>(asset.text); }
                catch (System.Exception ex) { Debug.LogError("[WB Gura VFX] Invalid settings: " + ex.Message); }
            if (!surface || !cracks || !accent || settings == null || settings.version != 1) {
                Debug.LogError("[WB Gura VFX] Missing runtime assets/settings. Export Gura runtime assets and rebuild whitebeardassets."); return;
            }
            Debug.Log("[WB Gura VFX] Materials and settings loaded.");
        }
        public static void Spawn(RoR2.CharacterBody body, Ray aim, int tier) {
            if (!NetworkClient.active || !body) return;
            if (!surface || !cracks || !accent || settings == null || settings.version != 1) {
                if (!warned) { warned = true;
                    Debug.LogError("[WB Gura VFX] Spawn skipped: runtime assets missing."); }
                return;
            }
            // A near-zero aim direction falls back to the body's forward.
            var direction = aim.direction.sqrMagnitude > .0001f ? aim.direction.normalized : body.transform.forward;
            var model = body.modelLocator ? body.modelLocator.modelTransform : null;
            var locator = model ? model.GetComponent<ChildLocator>() : null;
            var source = locator ? locator.FindChild("GuraOrigin") : null;
            // The effect sits one unit above the body's core and GuraRelease.Reach ahead along the
            // aim.
            var position = body.corePosition + Vector3.up + direction * GuraRelease.Reach;
            bool prime = false;
            var skins = model ? model.GetComponent<RoR2.ModelSkinController>() : null;
            // The bounds check keeps an out-of-range skin index from indexing the array.
            if (skins && skins.skins != null && body.skinIndex < skins.skins.Length) {
                var skin = skins.skins[body.skinIndex];
                // Because && binds tighter than ||, the null check guards only the name-token
                // test; a match of PRIME in either the token or the object name, in any case,
                // picks the green tint over the pale blue.
                if (skin)
                    prime = !string.IsNullOrEmpty(skin.nameToken) &&
                             skin.nameToken.IndexOf("PRIME", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                             skin.name.IndexOf("PRIME", System.StringComparison.OrdinalIgnoreCase) >= 0;
            }
            // Near-vertical aim would make LookRotation's up hint parallel to the direction, so
            // forward is used as the hint instead.
            var up = Mathf.Abs(Vector3.Dot(direction, Vector3.up)) > .99f ? Vector3.forward : Vector3.up;
            var g = new GameObject("WB Gura Release VFX");
            g.transform.SetPositionAndRotation(position, Quaternion.LookRotation(direction, up));
            try {
                g.AddComponent<WBGuraPlayback>().Initialize(settings, surface, cracks, accent,
                    Mathf.Clamp(tier, 0, 3),
                    prime ? new Color(.35f, 1, .65f, 1) : new Color(.55f, .85f, 1, 1));
            } catch (System.Exception ex) {
                // Removes a partly built effect object when setup throws.
                Object.Destroy(g);
                Debug.LogError("[WB Gura VFX] " + ex);
            }
        }
    }

    public sealed class WBGuraPlayback : MonoBehaviour {
        WBGuraBranches branches; WBGuraLayers layers;
        float elapsed, duration, pixels;
        int tier;
        Color tint;
        bool ready;
        public void Initialize(WBGuraSettings s, Material surface, Material cracks, Material accent,
                               int charge, Color color) {
            // Duration is at least 0.1 s and the pixel offset is clamped to 0–40.
            duration = Mathf.Max(.1f, s.duration); pixels = Mathf.Clamp(s.offsetPixels, 0, 40); tier = charge; tint = color;
            branches = gameObject.AddComponent<WBGuraBranches>();
            branches.surfaceMaterial = surface; branches.crackMaterial = cracks;
            branches.tierWidths = s.tierWidths; branches.sizeMultiplier = s.fractureSize;
            branches.verticalRatio = s.verticalRatio; branches.depth = s.depth;
            branches.crackWidth = s.crackWidth; branches.faceTint = s.faceTint;
            branches.faceShade = s.faceShade; branches.seed = s.seed;
            layers = gameObject.AddComponent<WBGuraLayers>();
            layers.accentMaterial = accent; layers.chargeTier = tier;
            layers.sizeMultiplier = s.accentSize; layers.travelMultiplier = s.accentTravel;
            layers.showFlash = s.showFlash; layers.showRing = s.showRing; layers.showStreaks = s.showStreaks;
            // Update does nothing until both components exist, and the immediate Sample draws the
            // first frame at elapsed 0.
            ready = true; Sample();
        }
        void Update() {
            if (!ready) return;
            elapsed += Time.deltaTime;
            // Lifetime is the longer of the duration and the accent layers' 0.65 s, so a short
            // duration does not cut the accents off.
            if (elapsed >= Mathf.Max(duration, .65f)) { Destroy(gameObject); return; }
            Sample();
        }
        void Sample() {
            // Fade rises over the first 0.04 s and then eases out from 35% of the duration to its
            // end; with duration 1 and elapsed 0.675 the InverseLerp gives 0.5, the smoothstep
            // 0.5, so fade is 0.5.
            float fade = elapsed >= duration ? 0 :
                Mathf.SmoothStep(0, 1, Mathf.Clamp01(elapsed / .04f)) *
                (1 - Mathf.SmoothStep(0, 1, Mathf.InverseLerp(duration * .35f, duration, elapsed)));
            branches.Sample(elapsed, fade, tint, pixels, tier);
            layers.Sample(elapsed, tint);
        }
        /// <summary>
        /// Time -1 hides the accent root and resets its shot state.
        /// </summary>
        void OnDisable() { if (branches) branches.StopPreview(); if (layers) layers.Sample(-1, Color.white); }
    }
}

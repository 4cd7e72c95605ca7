/*
 * Spawns ground dust puffs on clients for footsteps and landings. Initialize copies the footstep
 * dust prefab and a ground-slam prefab found through Addressables into an inactive persistent
 * holder, stripping camera shake, audio and looping. Puff clones one of these templates at a
 * surface point, turns it to the surface normal, scales it and destroys it after a few seconds.
 * Footstep goes through a per-body WBFootDust that picks a foot and raycasts below it, while
 * Landing raycasts under the body. Puff initializes on first use if needed.
 */
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace WhitebeardVFX.Runtime
{
    public static class WBGroundVFX
    {
        /// <summary>
        /// Multipliers on the template scale; Landing can raise LandingScale by up to 2.5× more.
        /// </summary>
        public static float WalkScale = 1.6f, SprintScale = 2.1f, LandingScale = 3f, SlamScale = 1.8f;
        static GameObject dust, slam, storage;
        static bool initialized;

        public static void Initialize()
        {
            if (initialized) return;
            initialized = true;
            // Templates under this inactive holder stay inactive in the hierarchy, and
            // DontDestroyOnLoad keeps them across scene loads.
            storage = new GameObject("WB Ground VFX Templates");
            storage.SetActive(false);
            Object.DontDestroyOnLoad(storage);
            dust = Prepare(LegacyResourcesAPI.Load<GameObject>("Prefabs/GenericFootstepDust"));
            slam = Prepare(FindAsset("BeetleGuardGroundSlam.prefab"));
            if (!dust) Debug.LogWarning("[Whitebeard] GenericFootstepDust missing: ground dust disabled.");
            if (!slam) Debug.LogWarning("[Whitebeard] BeetleGuardGroundSlam missing: using enlarged vanilla dust for slam.");
        }

        /// <summary>
        /// Searches every Addressables key for one ending in /filename; when several match, the
        /// ordinally smallest wins, so the choice is repeatable. Loading blocks until done, and a
        /// failure returns null.
        /// </summary>
        static GameObject FindAsset(string filename)
        {
            string key = null;
            foreach (var locator in Addressables.ResourceLocators)
            {
                foreach (object candidateObject in locator.Keys)
                {
                    var candidate = candidateObject as string;
                    if (candidate != null && candidate.EndsWith("/" + filename, System.StringComparison.OrdinalIgnoreCase) && (key == null || string.CompareOrdinal(candidate, key) < 0)) key = candidate;
                }
            }
            if (key == null) return null;
            try
            {
                var handle = Addressables.LoadAssetAsync<GameObject>(key);
                return handle.WaitForCompletion();
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("[Whitebeard] Ground VFX load failed: " + ex.Message);
                return null;
            }
        }

        static GameObject Prepare(GameObject source)
        {
            if (!source) return null;
            var copy = Object.Instantiate(source, storage.transform);
            copy.SetActive(false);
            foreach (var shake in copy.GetComponentsInChildren<ShakeEmitter>(true)) shake.enabled = false;
            foreach (var audio in copy.GetComponentsInChildren<AudioSource>(true)) { audio.playOnAwake = false; audio.enabled = false; }
            // Clearing soundName silences the effect's sound.
            foreach (var effect in copy.GetComponentsInChildren<EffectComponent>(true)) { effect.soundName = ""; effect.applyScale = false; }
            // Hierarchy scaling lets the localScale that Puff sets resize the particles, and
            // non-looping systems end on their own.
            foreach (var particles in copy.GetComponentsInChildren<ParticleSystem>(true)) { var main = particles.main; main.loop = false; main.scalingMode = ParticleSystemScalingMode.Hierarchy; }
            return copy;
        }

        /// <summary>
        /// Casts from 2 units above the point straight down for 5 units, against world geometry
        /// only and ignoring triggers, so it finds surfaces from 2 above to 3 below.
        /// </summary>
        internal static bool Ground(Vector3 near, out RaycastHit hit)
        { return Physics.Raycast(near + Vector3.up * 2f, Vector3.down, out hit, 5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore); }

        internal static void Puff(Vector3 point, Vector3 normal, float scale, bool impact)
        {
            if (!UnityEngine.Networking.NetworkClient.active) return;
            if (!initialized) Initialize();
            var template = impact && slam ? slam : dust;
            if (!template) return;
            // Without the slam prefab, an impact falls back to dust at triple scale.
            if (impact && !slam) scale *= 3f;
            // Lifted 0.03 units along the normal and rotated so its up axis matches the surface.
            var vfx = Object.Instantiate(template, point + normal * 0.03f, Quaternion.FromToRotation(Vector3.up, normal));
            vfx.transform.localScale = template.transform.localScale * scale;
            var effect = vfx.GetComponent<EffectComponent>();
            if (effect) effect.effectData = new EffectData { origin = point, scale = scale };
            vfx.SetActive(true);
            // Each particle system is played individually, so children are not included in the
            // call.
            foreach (var particles in vfx.GetComponentsInChildren<ParticleSystem>()) particles.Play(false);
            // Impacts live 5 seconds, dust 3.
            Object.Destroy(vfx, impact ? 5f : 3f);
        }

        public static void Footstep(CharacterBody body)
        {
            if (!UnityEngine.Networking.NetworkClient.active || !body || !body.characterMotor || !body.characterMotor.isGrounded) return;
            var component = body.GetComponent<WBFootDust>();
            if (!component) component = body.gameObject.AddComponent<WBFootDust>();
            component.Step(body);
        }

        public static void Landing(CharacterBody body, bool dive = false, float strength = 0f)
        {
            if (!UnityEngine.Networking.NetworkClient.active || !body || !Ground(body.footPosition, out var hit)) return;
            // A dive uses SlamScale with the impact template; otherwise strength 0 to 1 raises
            // LandingScale from 1× to 2.5×, so 0.4 gives 3 × 1.6 = 4.8.
            Puff(hit.point, hit.normal, dive ? SlamScale : LandingScale * Mathf.Lerp(1f, 2.5f, Mathf.Clamp01(strength)), dive);
        }
    }

    /// <summary>
    /// Per-body helper that remembers the model's Foot.L and Foot.R transforms and alternates puffs
    /// between them.
    /// </summary>
    public sealed class WBFootDust : MonoBehaviour
    {
        bool nextLeft = true;
        Transform model, left, right;
        public void Step(CharacterBody body)
        {
            var modelTransform = body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform : null;
            if (!modelTransform) return;
            // Foot bones are looked up again only when the model transform changes.
            if (model != modelTransform)
            {
                model = modelTransform; left = right = null;
                foreach (var child in model.GetComponentsInChildren<Transform>(true))
                { if (child.name == "Foot.L") left = child; else if (child.name == "Foot.R") right = child; }
            }
            var source = nextLeft ? left : right;
            // When the feet differ in height by more than 0.12 units, the lower foot is used
            // regardless of alternation.
            if (left != null && right != null && Mathf.Abs(left.position.y - right.position.y) > 0.12f) source = left.position.y < right.position.y ? left : right;
            // The next step takes the other foot; if no foot transform was found, the flag simply
            // toggles and the body's foot position is used.
            nextLeft = source ? source != left : !nextLeft;
            if (!WBGroundVFX.Ground(source ? source.position : body.footPosition, out var hit)) return;
            WBGroundVFX.Puff(hit.point, hit.normal, body.isSprinting ? WBGroundVFX.SprintScale : WBGroundVFX.WalkScale, false);
        }
    }
}

/*
 * Registers a fixed set of impact effect prefabs and spawns them. Initialize loads the impact
 * material and builds one shared quad. For plain and prime skins it then makes two bisento prefabs
 * and four gura prefabs, registers each as an effect def and parks it under an inactive holder.
 * BisentoPrefab returns the prefab for the owner's skin and weight, and GuraHit spawns a gura
 * prefab through EffectManager from the server. Both go through Check, which fails, warning once,
 * until Initialize has finished.
 */
using System;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace WhitebeardVFX.Runtime
{
    // One shared quad and one bundle material; each prefab carries its role.
    public static class WBImpactVFX
    {
        // Fixed prefabs per skin: two bisento weights and four gura tiers.
        private static readonly GameObject[] bisento = new GameObject[4];
        /// <summary>
        /// Indexed as skin*4 + tier, so the prime tier 2 prefab sits at 6. The bisento array uses
        /// skin*2 + heavy in the same way.
        /// </summary>
        private static readonly GameObject[] gura = new GameObject[8];
        private static GameObject storage;
        private static Material material;
        private static Mesh quad;
        private static bool ready;
        private static bool warned;

        public static void Initialize(AssetBundle bundle)
        {
            // Runs to completion once. A failed load leaves ready false, so a later call tries
            // again.
            if (ready) return;
            material = bundle ? bundle.LoadAsset<Material>("wbImpact") : null;
            if (!material)
            {
                Debug.LogError("[WB Impact] wbImpact material missing. Run Create Impact Assets and rebuild bundle.");
                return;
            }
            storage = new GameObject("WB Impact Prefab Storage");
            // An inactive holder keeps its child prefabs inactive, so WBImpactPlayback's Start and
            // Update never run on the templates, only on spawned copies.
            storage.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(storage);
            quad = new Mesh { name = "WB Impact Quad" };
            quad.vertices = new[] { new Vector3(-.5f,-.5f,0f),new Vector3(.5f,-.5f,0f),new Vector3(.5f,.5f,0f),new Vector3(-.5f,.5f,0f) };
            quad.uv = new[] { Vector2.zero,Vector2.right,Vector2.one,Vector2.up };
            quad.triangles = new[] { 0,1,2,0,2,3 };
            // Gives the unit quad a 20-unit culling box, so culling tests that volume rather than
            // the quad's own half-unit extents.
            quad.bounds = new Bounds(Vector3.zero, Vector3.one * 20f);
            for (int prime = 0; prime < 2; prime++)
            {
                // Names encode the skin and then the weight or level, for example
                // WB_GuraImpact_1_3 for the prime level 3 gura.
                for (int heavy = 0; heavy < 2; heavy++) bisento[prime*2+heavy] = Make("WB_BisentoImpact_"+prime+"_"+heavy, prime==1, false, heavy);
                for (int level = 0; level < 4; level++) gura[prime*4+level] = Make("WB_GuraImpact_"+prime+"_"+level, prime==1, true, level);
            }
            ready = true;
        }

        private static GameObject Make(string name, bool prime, bool quake, int level)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(storage.transform, false);
            EffectComponent effect = go.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.soundName = "";
            go.AddComponent<VFXAttributes>();
            WBImpactPlayback playback = go.AddComponent<WBImpactPlayback>();
            playback.material = material;
            playback.geometry = quad;
            playback.prime = prime;
            playback.quake = quake;
            playback.level = level;
            WhitebeardMod.Modules.Content.CreateAndAddEffectDef(go);
            return go;
        }

        private static int Skin(CharacterBody body)
        {
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            ModelSkinController skin = model ? model.GetComponent<ModelSkinController>() : null;
            if (!body || !skin || skin.skins == null || body.skinIndex >= skin.skins.Length) return 0;
            SkinDef definition = skin.skins[body.skinIndex];
            // Joining the token and the name tests both in a single search. The result is only
            // ever 0 or 1 and selects the array block.
            return definition && (definition.nameToken + " " + definition.name).IndexOf("PRIME", StringComparison.OrdinalIgnoreCase) >= 0 ? 1 : 0;
        }

        private static bool Check()
        {
            if (ready) return true;
            if (!warned) { warned = true; Debug.LogWarning("[WB Impact] Initialize must run during content setup, before catalogs load."); }
            return false;
        }

        public static GameObject BisentoPrefab(CharacterBody owner, bool heavy)
        {
            return Check() ? bisento[Skin(owner)*2 + (heavy ? 1 : 0)] : null;
        }

        public static void GuraHit(CharacterBody owner, Vector3 point, Vector3 direction, int tier)
        {
            if (!NetworkServer.active || !Check()) return;
            if (direction.sqrMagnitude < .0001f) direction = Vector3.forward;
            direction.Normalize();
            // LookRotation needs an up hint that is not parallel to the facing, so near-vertical
            // directions use right instead.
            Vector3 side = Mathf.Abs(Vector3.Dot(direction, Vector3.up)) > .99f ? Vector3.right : Vector3.up;
            // Tiers outside 0 through 3 clamp to the nearest end, so tier 5 plays level 3.
            EffectManager.SpawnEffect(gura[Skin(owner)*4 + Mathf.Clamp(tier,0,3)], new EffectData{origin = point, rotation = Quaternion.LookRotation(direction, side), scale = 1f}, true);
        }
    }
}

/*
 * Spawns a client-side launch shock for a leap. Spawn builds a flattened, collider-free sphere
 * behind the body, turns it so its thin axis follows the travel direction, and tints it for a
 * prime or plain skin. Each frame Update advances the age, and Paint widens the disk and fades its
 * strength until the duration ends. At that point the object destroys itself.
 */
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace WhitebeardVFX.Runtime
{
    // Mobility feedback: one expanding shock reuses the Gura charge material at leap launch.
    public sealed class WBLeapVFX : MonoBehaviour
    {
        /// <summary>
        /// Public tunables that Spawn reads once. Changing them affects only shocks spawned later.
        /// </summary>
        public static float Duration = 0.3f, Radius = 3.5f, Strength = 0.14f, RearOffset = 1.3f;
        private static Material material;
        private Renderer target;
        private MaterialPropertyBlock block;
        private Color tint;
        private float age, duration, radius, strength;

        public static void Initialize(AssetBundle bundle)
        {
            material = bundle ? bundle.LoadAsset<Material>("wbGuraCharge") : null;
            if (!material) Debug.LogWarning("[WB Leap] wbGuraCharge missing: launch shock disabled.");
        }

        public static void Spawn(CharacterBody owner, Vector3 velocity)
        {
            if (!NetworkClient.active || !owner || !material) return; // client-side bounded presentation
            // Near-zero velocity falls back to the body's facing, so the rotation below stays
            // defined.
            Vector3 travel = velocity.sqrMagnitude > 1e-3f ? velocity.normalized : owner.transform.forward;
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "WB Leap Launch Shock";
            Collider visualCollider = go.GetComponent<Collider>(); visualCollider.enabled = false; Destroy(visualCollider);
            go.transform.rotation = Quaternion.FromToRotation(Vector3.up, travel);
            go.transform.position = owner.corePosition - travel * RearOffset;
            WBLeapVFX fx = go.AddComponent<WBLeapVFX>();
            fx.target = go.GetComponent<Renderer>(); fx.target.sharedMaterial = material;
            fx.target.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; fx.target.receiveShadows = false;
            fx.block = new MaterialPropertyBlock();
            // Duration is floored at 0.05 so the age / duration division in Update never divides
            // by zero.
            fx.duration = Mathf.Max(0.05f, Duration); fx.radius = Radius; fx.strength = Strength;
            Transform model = owner.modelLocator ? owner.modelLocator.modelTransform : null;
            ModelSkinController skin = model ? model.GetComponent<ModelSkinController>() : null;
            bool prime = false;
            if (skin && skin.skins != null && owner.skinIndex < skin.skins.Length)
            {
                SkinDef definition = skin.skins[owner.skinIndex];
                if (definition) prime = (definition.name + " " + definition.nameToken).IndexOf("PRIME", System.StringComparison.OrdinalIgnoreCase) >= 0;
            }
            fx.tint = prime ? new Color(0.35f,1f,0.65f) : new Color(0.55f,0.85f,1f);
            fx.Paint(0f);
        }

        private void Update()
        {
            age += Time.deltaTime; float u = age / duration;
            if (u >= 1f || !target) { Destroy(gameObject); return; }
            Paint(u);
        }

        private void Paint(float u)
        {
            // Diameter eases out from 0.5 to twice the radius. At u 0.5 it is 0.75 of the way,
            // about 5.4 with radius 3.5. Strength falls as (1 - u) squared.
            float diameter = Mathf.Lerp(0.5f, radius * 2f, 1f - (1f-u)*(1f-u));
            // Y stays at 0.18, making a thin disk whose face is perpendicular to the travel
            // direction set by the rotation.
            transform.localScale = new Vector3(diameter, 0.18f, diameter);
            block.SetColor("_Tint", tint); block.SetFloat("_PulseOnly", 1f); block.SetFloat("_Tier", 0f);
            block.SetFloat("_ChargeTime", age); block.SetFloat("_Strength", strength*(1f-u)*(1f-u));
            target.SetPropertyBlock(block);
        }
    }
}

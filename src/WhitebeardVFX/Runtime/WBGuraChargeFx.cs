/*
 * Builds and drives a client-only charge visual. Begin spawns a holder with two collider-free
 * spheres, a shell and a tier pulse, and anchors it at a named child of the body's model or at its
 * Hand.L bone. The caller feeds the elapsed charge through SetTime, which clamps it and records
 * when a higher tier is reached. LateUpdate then follows the anchor, sizes the shell from the
 * material's radii and the tier, and plays the pulse from that recorded time. Both spheres share
 * one material and one property block, which Paint writes. The object removes itself on Stop, or
 * once the body or the material is gone.
 */
using System;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using WhitebeardMod.Survivors.Whitebeard.SkillStates;

namespace WhitebeardVFX.Runtime
{
    // Client-side Gura charge presentation: a breathing membrane at the arm that grows per charge tier,
    // with a soft pulse each time a new tier is reached.
    public sealed class WBGuraChargeFx : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance. Begin returns null while it is unset, and LateUpdate destroys
        /// any live effect once it becomes unset.
        /// </summary>
        private static Material chargeMaterial;
        /// <summary>
        /// Keeps the missing-material warning in Begin to a single log until Initialize resets it.
        /// </summary>
        private static bool warned;
        private CharacterBody body;
        private Transform anchor;
        private GameObject shell;
        private GameObject pulse;
        private Renderer shellRenderer;
        private Renderer pulseRenderer;
        private MaterialPropertyBlock block;
        private float chargeTime;
        /// <summary>
        /// Starts far in the past so the pulse stays hidden until SetTime records the first tier
        /// rise.
        /// </summary>
        private float lastPulse = -100f;
        private int lastTier;
        private Color tint;

        public static void Initialize(AssetBundle bundle)
        {
            chargeMaterial = bundle ? bundle.LoadAsset<Material>("wbGuraCharge") : null;
            warned = false;
            if (!chargeMaterial) Debug.LogWarning("[WB Gura Charge] wbGuraCharge material missing; release is unaffected.");
        }

        public static WBGuraChargeFx Begin(CharacterBody body)
        {
            // Client-only: a headless server never builds this presentation.
            if (!NetworkClient.active || !body) return null;
            if (!chargeMaterial)
            {
                if (!warned) { warned = true; Debug.LogWarning("[WB Gura Charge] Export material and rebuild bundle."); }
                return null;
            }

            WBGuraChargeFx fx = new GameObject("WB Gura Charge VFX").AddComponent<WBGuraChargeFx>();
            fx.body = body;
            Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
            ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
            // The anchor search tries GuraChargeOrigin, then GuraOrigin, then any transform named
            // Hand.L. If none is found, LateUpdate floats the effect 1.5 units along the aim and
            // one unit above the body's core.
            fx.anchor = locator ? locator.FindChild("GuraChargeOrigin") : null;
            if (!fx.anchor && locator) fx.anchor = locator.FindChild("GuraOrigin");
            // Fallback: find Hand.L anywhere in hierarchy
            if (!fx.anchor && model)
            {
                foreach (Transform t in model.GetComponentsInChildren<Transform>(true))
                {
                    if (t.name == "Hand.L") { fx.anchor = t; break; }
                }
            }
            bool prime = false;
            ModelSkinController skin = model ? model.GetComponent<ModelSkinController>() : null;
            // The skin counts as prime when its name token or asset name contains PRIME, ignoring
            // case. This only switches the tint below.
            if (skin && skin.skins != null && body.skinIndex < skin.skins.Length)
            {
                SkinDef def = skin.skins[body.skinIndex];
                if (def) prime = (!string.IsNullOrEmpty(def.nameToken) && def.nameToken.IndexOf("PRIME", StringComparison.OrdinalIgnoreCase) >= 0) || def.name.IndexOf("PRIME", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            fx.tint = prime ? new Color(0.35f, 1f, 0.65f, 1f) : new Color(0.55f, 0.85f, 1f, 1f);
            fx.block = new MaterialPropertyBlock();
            fx.shell = fx.MakeSphere("Charge shell", out fx.shellRenderer);
            fx.pulse = fx.MakeSphere("Tier pulse", out fx.pulseRenderer);
            fx.pulse.SetActive(false);
            // Runs one frame of placement and painting right away, so the spheres never show for a
            // frame at the world origin at default scale.
            fx.LateUpdate();
            return fx;
        }

        private GameObject MakeSphere(string label, out Renderer renderer)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = label;
            go.transform.SetParent(transform, false);
            Collider collider = go.GetComponent<Collider>();
            // The collider is disabled before it is destroyed, because Destroy only takes effect
            // at the end of the frame.
            if (collider) { collider.enabled = false; Destroy(collider); }
            renderer = go.GetComponent<Renderer>();
            renderer.sharedMaterial = chargeMaterial;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return go;
        }

        public void SetTime(float seconds)
        {
            chargeTime = Mathf.Clamp(seconds, 0f, GuraCharge.MaxChargeTime);
            int tier = GuraCharge.Tier(chargeTime);
            // A pulse starts only when the tier rises. A falling or repeated tier updates lastTier
            // without starting one.
            if (tier > lastTier) lastPulse = chargeTime;
            lastTier = tier;
        }

        public void Stop() { Destroy(gameObject); }

        private void LateUpdate()
        {
            if (!body || !chargeMaterial) { Destroy(gameObject); return; }
            if (!shell) return;
            Vector3 aim = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            transform.position = anchor ? anchor.position : body.corePosition + Vector3.up + aim * 1.5f;
            // Example: _BaseRadius 0.3, _TierRadius 0.1 and tier 2 give 0.5, trimmed to 0.375, so
            // the shell is about 0.75 across before breathing.
            float baseRadius = Mathf.Max(0.05f, chargeMaterial.GetFloat("_BaseRadius")) + Mathf.Max(0f, chargeMaterial.GetFloat("_TierRadius")) * lastTier;
            // Trim ~25% so the membrane stays contained within the arm's gauntlet
            baseRadius *= 0.75f;
            // Small heartbeat, never a pop: two sine bands.
            float breathing = 1f + 0.012f * Mathf.Sin(chargeTime * 19f) + 0.008f * Mathf.Sin(chargeTime * 31f);
            shell.transform.localScale = Vector3.one * (baseRadius * 2f * breathing);
            shell.transform.localRotation = Quaternion.Euler(0f, chargeTime * 13f, 0f);
            // Shell strength eases from 0 to 1 over the first 0.18 seconds of charge, then stays
            // at 1.
            Paint(shellRenderer, Mathf.SmoothStep(0f, 1f, chargeTime / 0.18f), false);
            float pulseDuration = Mathf.Max(0.05f, chargeMaterial.GetFloat("_PulseDuration"));
            // The pulse clock runs on charge time, not frame time, so it only advances while
            // SetTime keeps being called with larger values. At t 0.5 the pulse is 1.55 times the
            // shell at strength 0.1625.
            float t = (chargeTime - lastPulse) / pulseDuration;
            pulse.SetActive(t >= 0f && t < 1f);
            if (pulse.activeSelf)
            {
                pulse.transform.localScale = Vector3.one * (baseRadius * 2f * Mathf.Lerp(1f, 2.1f, t));
                Paint(pulseRenderer, (1f - t) * (1f - t) * 0.65f, true);
            }
        }

        private void Paint(Renderer renderer, float strength, bool isPulse)
        {
            // One block serves both renderers, so it is cleared before each paint to keep the
            // other sphere's values out.
            block.Clear();
            block.SetColor("_Tint", tint);
            block.SetFloat("_Strength", strength);
            block.SetFloat("_Tier", lastTier);
            block.SetFloat("_PulseOnly", isPulse ? 1f : 0f);
            block.SetFloat("_ChargeTime", chargeTime);
            renderer.SetPropertyBlock(block);
        }
    }
}

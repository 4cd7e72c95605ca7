/*
 * Plays one short impact quad on a client. Start drops the instance when it is off the client,
 * lacks assets or is over budget; otherwise it adds the mesh renderer and fills a property block.
 * Update then moves _Progress from 0 to 1 and destroys the object when the duration ends. Static
 * counters shared by all instances cap how many run at once and how many start in one frame.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace WhitebeardVFX.Runtime
{
    public sealed class WBImpactPlayback : MonoBehaviour
    {
        public Material material;
        public Mesh geometry;
        public bool prime;
        public bool quake;
        public int level;
        /// <summary>
        /// live counts running instances across all impacts. frameStarts counts the starts within
        /// the frame stored in lastFrame.
        /// </summary>
        private static int live;
        private static int lastFrame;
        private static int frameStarts;
        private bool counted;
        private float elapsed;
        private float duration;
        private MeshRenderer draw;
        private MaterialPropertyBlock props;

        private void Start()
        {
            // Client-only and bounded: costs the server at most this cheap message check.
            if (!NetworkClient.active || !material || !geometry) { Destroy(gameObject); return; }
            if (lastFrame != Time.frameCount) { lastFrame = Time.frameCount; frameStarts = 0; }
            // Cross-effect per-frame budget: no mass-impact hitch; overflow is dropped silently.
            if (live >= 64 || frameStarts >= 32) { Destroy(gameObject); return; }
            live++;
            frameStarts++;
            // Marks this instance so that OnDestroy decrements live only for instances that passed
            // the budget check.
            counted = true;
            if (!quake) WBSfx.Play(UnityEngine.Random.value < .5f ? "SlashHit1" : "SlashHit2", transform.position, null, 0.5f, 90f);
            duration = quake ? 0.34f : 0.23f;
            gameObject.AddComponent<MeshFilter>().sharedMesh = geometry;
            draw = gameObject.AddComponent<MeshRenderer>();
            draw.sharedMaterial = material;
            draw.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            draw.receiveShadows = false;
            props = new MaterialPropertyBlock();
            props.SetColor("_Tint", material.GetColor(prime ? "_PrimeTint" : "_OldTint"));
            props.SetFloat("_Gura", quake ? 1f : 0f);
            // Quake size grows 18% per level, so level 3 is 1.54 times _GuraSize. A bisento hit
            // with level above 0 uses 1.35 times. The result is clamped to 0.2 through 8.
            float size = quake ? material.GetFloat("_GuraSize") * (1f + .18f*level)
                               : material.GetFloat("_BisentoSize") * (level > 0 ? 1.35f : 1f);
            props.SetFloat("_Size", Mathf.Clamp(size, .2f, 8f));
            // The seed comes from world position: x 10 and z 20 give 6.7, which wraps to 0.7.
            props.SetFloat("_Seed", Mathf.Repeat(transform.position.x * .13f + transform.position.z * .27f, 1f));
            props.SetVector("_Direction", transform.forward);
            props.SetFloat("_Progress", 0f);
            draw.SetPropertyBlock(props);
        }

        private void Update()
        {
            if (!draw) return;
            elapsed += Time.deltaTime;
            if (elapsed >= duration) { Destroy(gameObject); return; }
            props.SetFloat("_Progress", elapsed / duration);
            draw.SetPropertyBlock(props);
        }

        private void OnDestroy() { if (counted) { live = Mathf.Max(0, live - 1); counted = false; } }
    }
}

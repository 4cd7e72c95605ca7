/*
 * Serializable plain data holding tunable numbers for a Gura effect: timing, pixel offset,
 * per-tier widths, fracture and crack shape, face shading, a seed, and toggles and sizes for
 * companion layers. Nothing here reads or enforces them.
 */
using UnityEngine;

namespace WhitebeardVFX.Runtime
{
    [System.Serializable]
    public sealed class WBGuraSettings
    {
        public int version = 1;
        public float duration = 0.85f;
        public float offsetPixels = 12f;
        /// <summary>
        /// Holds one width per tier, packed into x through w.
        /// </summary>
        public Vector4 tierWidths = new Vector4(12f, 17f, 23f, 30f);
        public float fractureSize = 1.5f;
        public float verticalRatio = 0.766f;
        public float depth = 3f;
        public float crackWidth = 0.3f;
        public float faceTint = 0.023f;
        public float faceShade = 0.037f;
        public int seed = 17;

        // Companion layers, on by default.
        public bool showFlash = true;
        public bool showRing = true;
        public bool showStreaks = true;
        public float accentSize = 6f;
        public float accentTravel = 2f;
    }
}

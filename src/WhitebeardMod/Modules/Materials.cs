using UnityEngine;

namespace WhitebeardMod.Modules
{
    internal static class Materials
    {
        /// <summary>
        /// Moves a material from Unity's Standard shader to the game's own standard shader, which
        /// names the emission colour differently. Other shaders, or a game without that shader,
        /// leave the material as it is.
        /// </summary>
        public static Material ConvertDefaultShaderToHopoo(Material material)
        {
            Shader hopoo = Shader.Find("Hopoo Games/Deferred/Standard");
            if (!material || !hopoo || !material.shader || material.shader.name != "Standard") return material;
            Color emission = material.HasProperty("_EmissionColor") ? material.GetColor("_EmissionColor") : Color.black;
            material.shader = hopoo;
            material.SetColor("_EmColor", emission);
            return material;
        }
    }
}

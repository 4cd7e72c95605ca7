/*
 * Registers the English texts for the survivor's name, subtitle, description and outro lines, and
 * for its bisento, Gura Gura and leap skills, through R2API's LanguageAPI. Every key is built from
 * WhitebeardSurvivor.TOKEN_PREFIX, so it matches the tokens set on the body, the survivor def and
 * the skill defs.
 */
using R2API;
using WhitebeardMod.Survivors.Whitebeard;

namespace WhitebeardMod.Modules
{
    internal static class Language
    {
        /// <summary>
        /// The survivor's texts and those of its first three skills. World Tilt and the skins add
        /// their own.
        /// </summary>
        public static void Init()
        {
            // The suffixes must match those in WhitebeardSurvivor; NAME, for instance, is read
            // both as the body's baseNameToken and as the survivor's displayNameToken.
            string prefix = WhitebeardSurvivor.TOKEN_PREFIX;
            LanguageAPI.Add(prefix + "NAME", "Whitebeard");
            LanguageAPI.Add(prefix + "SUBTITLE", "The Strongest Man in the World");
            LanguageAPI.Add(prefix + "DESCRIPTION", "Whitebeard is a slow, heavy brawler whose bisento and quake punches shatter everything in front of him.");
            LanguageAPI.Add(prefix + "OUTRO_FLAVOR", "..and so he left, his legend unbroken.");
            LanguageAPI.Add(prefix + "OUTRO_FAILURE", "..and so he vanished, standing to the last.");
            LanguageAPI.Add(prefix + "BISENTO_NAME", "Bisento");
            LanguageAPI.Add(prefix + "BISENTO_DESCRIPTION", "Swing the bisento in a three-hit combo for 300%, 300% and 500% damage. In the air, swing twice for 300% damage each.");
            LanguageAPI.Add(prefix + "GURA_NAME", "Gura Gura");
            // At the top tier the text's numbers give a 12m radius (6 + 2×3) and 1600% damage (400
            // + 400×3), reached after 9 seconds of charging.
            LanguageAPI.Add(prefix + "GURA_DESCRIPTION", "Charge a quake punch, gaining a tier every 3 seconds up to 3; it releases by itself after 15 seconds. The quake hits 5m ahead in a 6m radius, 2m wider per tier, for 400% damage plus 400% per tier, up to 1600%.");
            LanguageAPI.Add(prefix + "LEAP_NAME", "Leap");
            LanguageAPI.Add(prefix + "LEAP_DESCRIPTION", "Leap forward and jump once more in the air. Attack during the leap to dive down, slamming for 800% damage in a 14m radius.");
        }
    }
}

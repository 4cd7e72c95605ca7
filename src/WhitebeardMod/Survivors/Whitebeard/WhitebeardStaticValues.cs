/*
 * Holds constant damage coefficients named for sword, gun and bomb attacks.
 */
namespace WhitebeardMod.Survivors.Whitebeard
{
    public static class WhitebeardStaticValues
    {
        public const float swordDamageCoefficient = 2.8f;
        public const float gunDamageCoefficient = 4.2f;
        public const float bombDamageCoefficient = 16f;
    }
}

using RoR2;
using UnityEngine;
using WhitebeardMod.Modules;
using WhitebeardMod.Survivors.Whitebeard.Achievements;

namespace WhitebeardMod.Survivors.Whitebeard
{
    /// <summary>
    /// The unlockables that lock the PRIME and TLS skins. Their names are the rewards of the
    /// achievements that grant them.
    /// </summary>
    internal static class WhitebeardUnlockables
    {
        public static UnlockableDef prime;
        public static UnlockableDef tls;

        public static void Init(AssetBundle bundle)
        {
            prime = Create(PrimeAchievement.reward, "PRIME", bundle);
            tls = Create(TLSAchievement.reward, "TLS", bundle);
        }

        /// <summary>
        /// Shows the skin's name and icon where the game lists the unlock.
        /// </summary>
        private static UnlockableDef Create(string name, string skin, AssetBundle bundle)
        {
            UnlockableDef unlockable = ScriptableObject.CreateInstance<UnlockableDef>();
            unlockable.cachedName = name;
            unlockable.nameToken = WhitebeardSurvivor.TOKEN_PREFIX + skin + "_SKIN_NAME";
            unlockable.achievementIcon = bundle.LoadAsset<Sprite>("texWhitebeardSkin" + skin);
            Content.AddUnlockableDef(unlockable);
            return unlockable;
        }
    }
}

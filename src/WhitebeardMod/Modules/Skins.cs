using RoR2;
using UnityEngine;

namespace WhitebeardMod.Modules
{
    internal static class Skins
    {
        /// <summary>
        /// A skin for the model under root, named by its token, locked behind unlockableDef when
        /// one is given.
        /// </summary>
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root, UnlockableDef unlockableDef)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rendererInfos = defaultRendererInfos;
            skinDef.rootObject = root;
            skinDef.unlockableDef = unlockableDef;
            return skinDef;
        }
    }
}

// Stand-in of the game's character model parts (not the game's code), written from the callers:
// model locator, child locator, character model renderers, skins and camera parameters.
using System;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>Named transforms of a model (the game keeps this type outside its namespace).</summary>
public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    public NameTransformPair[] transformPairs = new NameTransformPair[0];

    public Transform FindChild(string childName)
    {
        foreach (NameTransformPair pair in transformPairs)
            if (pair.name == childName) return pair.transform;
        return null;
    }
}

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
    }

    public class CameraTargetParams : MonoBehaviour { }

    /// <summary>Applies the skin of the body's skin index when the model starts.</summary>
    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];

        void Start()
        {
            CharacterModel model = GetComponent<CharacterModel>();
            if (model && model.body) ApplySkin((int)model.body.skinIndex);
        }

        public void ApplySkin(int skinIndex)
        {
            if (skins != null && skinIndex >= 0 && skinIndex < skins.Length && skins[skinIndex]) skins[skinIndex].Apply(gameObject);
        }
    }

    public class SkinDef : ScriptableObject
    {
        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public string nameToken;
        public Sprite icon;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObject rootObject;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];

        /// <summary>
        /// Sets each activation on the object at the same path under modelObject as it has under
        /// rootObject, so one skin serves every copy of the model.
        /// </summary>
        public void Apply(GameObject modelObject)
        {
            foreach (GameObjectActivation activation in gameObjectActivations)
            {
                if (!activation.gameObject || !rootObject) continue;
                string path = "";
                Transform node = activation.gameObject.transform;
                for (; node && node != rootObject.transform; node = node.parent) path = path.Length == 0 ? node.name : node.name + "/" + path;
                Transform target = !node ? null : path.Length == 0 ? modelObject.transform : modelObject.transform.Find(path);
                if (target) target.gameObject.SetActive(activation.shouldActivate);
            }
        }
    }
}

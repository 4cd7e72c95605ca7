// Stand-in of the game's effects and camera shakes (not the game's code), written from the callers:
// effect prefabs spawned with their data, effect defs, and shake emitters kept in a list while live.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    /// <summary>Scales the spawned effect by its data when applyScale is set.</summary>
    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool applyScale;
        public string soundName;

        void Start() { if (applyScale && effectData != null) transform.localScale = Vector3.one * effectData.scale; }
    }

    public class VFXAttributes : MonoBehaviour { }

    public class EffectDef
    {
        public GameObject prefab;
        public EffectDef(GameObject prefab) { this.prefab = prefab; }
    }

    public static class EffectManager
    {
        /// <summary>Instantiates the prefab at the data's origin and rotation, handing the data to its EffectComponent.</summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            GameObject effect = Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component) component.effectData = effectData;
        }
    }

    public struct Wave
    {
        public float amplitude, frequency, cycleOffset;
    }

    /// <summary>A camera shake at a place; it lives for its duration and is listed in instances meanwhile.</summary>
    public class ShakeEmitter : MonoBehaviour
    {
        public static readonly List<ShakeEmitter> instances = new List<ShakeEmitter>();
        public Wave wave;
        public float duration, age;
        public bool amplitudeTimeDecay;

        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool scaleShakeRadiusWithLocalScale)
        {
            GameObject shake = new GameObject("ShakeEmitter");
            shake.transform.position = position;
            ShakeEmitter emitter = shake.AddComponent<ShakeEmitter>();
            emitter.wave = wave;
            emitter.duration = duration;
            return emitter;
        }

        void OnEnable() { instances.Add(this); }
        void OnDisable() { instances.Remove(this); }

        void Update()
        {
            age += Time.deltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }
}

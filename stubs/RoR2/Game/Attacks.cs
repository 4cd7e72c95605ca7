// Stand-in of the game's attacks (not the game's code), written from the callers: hit boxes, the
// overlap attack (bodies inside the group's boxes, each once), the blast attack and on-hit events.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class HitBox : MonoBehaviour { }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public enum AttackerFiltering { NeverHitSelf }

    /// <summary>Damages each living body of another team whose core lies inside one of the group's boxes, once per attack.</summary>
    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public float damage, procCoefficient = 1f, pushAwayForce;
        public DamageTypeCombo damageType;
        public Vector3 forceVector;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        readonly HashSet<CharacterBody> ignoredBodies = new HashSet<CharacterBody>();

        /// <summary>True when a body not hit before by this attack was hit now.</summary>
        public bool Fire()
        {
            if (!hitBoxGroup) return false;
            bool hitAny = false;
            foreach (CharacterBody body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
            {
                if (!body || body.gameObject == attacker || ignoredBodies.Contains(body) || !body.healthComponent || !body.healthComponent.alive
                    || TeamComponent.GetObjectTeam(body.gameObject) == teamIndex || !Inside(body.corePosition)) continue;
                ignoredBodies.Add(body);
                hitAny = true;
                Vector3 away = attacker ? Vector3.ProjectOnPlane(body.corePosition - attacker.transform.position, Vector3.up).normalized : Vector3.zero;
                body.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, damageType = damageType,
                    procCoefficient = procCoefficient, position = body.corePosition, force = forceVector + away * pushAwayForce
                });
                if (hitEffectPrefab) EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = body.corePosition }, true);
            }
            return hitAny;
        }

        /// <summary>A box is its transform: position, rotation and lossyScale as size.</summary>
        bool Inside(Vector3 point)
        {
            foreach (HitBox hitBox in hitBoxGroup.hitBoxes)
            {
                if (!hitBox || !hitBox.gameObject.activeInHierarchy) continue;
                Transform box = hitBox.transform;
                Vector3 local = Quaternion.Inverse(box.rotation) * (point - box.position), half = box.lossyScale * 0.5f;
                if (Mathf.Abs(local.x) <= Mathf.Abs(half.x) && Mathf.Abs(local.y) <= Mathf.Abs(half.y) && Mathf.Abs(local.z) <= Mathf.Abs(half.z)) return true;
            }
            return false;
        }
    }

    /// <summary>Damages every living body of another team whose upright axis comes within radius of position.</summary>
    public class BlastAttack
    {
        public enum FalloffModel { None, Linear }

        public struct HitPoint { public Vector3 hitPosition; }

        public struct Result
        {
            public int hitCount;
            public HitPoint[] hitPoints;
        }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public AttackerFiltering attackerFiltering;

        public Result Fire()
        {
            List<HitPoint> hits = new List<HitPoint>();
            foreach (CharacterBody body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
            {
                if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                if (body.gameObject == attacker || TeamComponent.GetObjectTeam(body.gameObject) == teamIndex) continue;
                Vector3 foot = body.footPosition, core = body.corePosition;
                Vector3 closest = new Vector3(core.x, Mathf.Clamp(position.y, foot.y, 2f * core.y - foot.y), core.z);
                float distance = Vector3.Distance(closest, position);
                if (distance > radius) continue;
                float falloff = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(distance / radius) : 1f;
                body.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * falloff, crit = crit, procCoefficient = procCoefficient,
                    position = closest, force = (core - position).normalized * (baseForce * falloff) + bonusForce
                });
                hits.Add(new HitPoint { hitPosition = closest });
            }
            return new Result { hitCount = hits.Count, hitPoints = hits.ToArray() };
        }
    }

    /// <summary>The run's on-hit events; the stand-in has no items, so they do nothing.</summary>
    public class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance;
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
    }
}

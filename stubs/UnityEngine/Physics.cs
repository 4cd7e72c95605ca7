// Stand-in of the Unity engine's physics (not the engine's code): gravity, colliders, rigidbodies and
// Physics.Raycast against enabled box colliders on the masked layers.
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        /// <summary>
        /// Velocity changes as soon as this is called in this stub, while Unity applies added
        /// forces during the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            float dt = mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1f;
            velocity += force * dt / (mode == ForceMode.Force || mode == ForceMode.Impulse ? mass : 1f);
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            direction = direction.normalized;
            bool found = false;
            // Only box colliders are tested, so a SphereCollider is never hit, unlike Unity's
            // Physics.Raycast, which tests every collider type.
            foreach (BoxCollider box in Engine.live.OfType<BoxCollider>())
            {
                if (!box || !box.enabled || !box.gameObject.activeInHierarchy || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                // Axis-aligned in world space: the rotation of the box is not taken into account.
                Vector3 center = box.transform.TransformPoint(box.center), half = Vector3.Scale(box.size, box.transform.lossyScale) * 0.5f;
                float enter = 0f, exit = maxDistance; int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float lo = center[i] - Mathf.Abs(half[i]) - origin[i], hi = center[i] + Mathf.Abs(half[i]) - origin[i];
                    if (Mathf.Abs(direction[i]) < 1e-8f) { miss = lo > 0f || hi < 0f; continue; }
                    float t0 = lo / direction[i], t1 = hi / direction[i];
                    if (t0 > t1) { float swap = t0; t0 = t1; t1 = swap; }
                    if (t0 > enter) { enter = t0; axis = i; }
                    exit = Mathf.Min(exit, t1);
                    miss = enter > exit;
                }
                // A ray that starts inside a collider does not hit it.
                if (miss || axis < 0 || (found && enter >= hitInfo.distance)) continue;
                Vector3 normal = Vector3.zero; normal[axis] = -Mathf.Sign(direction[axis]);
                hitInfo = new RaycastHit { point = origin + direction * enter, normal = normal, distance = enter, collider = box };
                found = true;
            }
            return found;
        }
    }
}

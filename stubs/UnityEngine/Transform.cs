// Stand-in of the Unity engine's Transform (not the engine's code): hierarchy and local/world position,
// rotation and scale with Unity's maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        /// <summary>
        /// Enumerates a copy of the child list, so reparenting children inside a foreach skips
        /// none. Unity's enumerator instead reads the live children by index on each step.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 position
        {
            get => parentTransform ? parentTransform.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentTransform ? parentTransform.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => parentTransform ? parentTransform.rotation * localRotation : localRotation;
            set => localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value;
        }
        public Vector3 lossyScale => parentTransform ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        /// <summary>
        /// Scales the point by the combined lossy scale, then rotates and offsets it. Unity uses
        /// the full local-to-world matrix, so results differ under a rotated parent with
        /// non-uniform scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x != 0f ? local.x / s.x : 0f, s.y != 0f ? local.y / s.y : 0f, s.z != 0f ? local.z / s.z : 0f);
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays) => SetParent(p, worldPositionStays, true);
        internal void SetParent(Transform p, bool worldPositionStays, bool notify)
        {
            if (p == parentTransform) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position; Quaternion worldRotation = rotation; Vector3 worldScale = lossyScale;
            if (parentTransform) parentTransform.children.Remove(this);
            parentTransform = p;
            if (p) p.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition; rotation = worldRotation;
                Vector3 ps = p ? p.lossyScale : Vector3.one;
                localScale = new Vector3(ps.x != 0f ? worldScale.x / ps.x : 0f, ps.y != 0f ? worldScale.y / ps.y : 0f, ps.z != 0f ? worldScale.z / ps.z : 0f);
            }
            if (notify) Engine.HierarchyChanged(gameObject, wasActive);
        }

        public Transform Find(string path)
        {
            Transform node = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in node.children) if (child.name == part) { next = child; break; }
                if (!next) return null;
                node = next;
            }
            return node;
        }
        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t; t = t.parentTransform) if (t == other) return true;
            return false;
        }
    }
}

// Stand-in of the Unity engine's player loop (not the engine's code): the frame driver that the host's
// part (example, tests) calls, message methods found by name, activation, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Component> live = new List<Component>();
        internal static readonly List<(Object target, float at)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Assembly standIn = typeof(Engine).Assembly;
        static int sequence;
        static float fixedAccumulator;

        /// <summary>One frame: Start, the fixed steps that fit, Update, animators, LateUpdate, due destroys.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            fixedAccumulator += deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Run("Start", c => !c.started, c => c.started = true);
                    Run("FixedUpdate");
                    foreach (Animator animator in Snapshot().OfType<Animator>()) if (animator.updateMode == AnimatorUpdateMode.AnimatePhysics && animator.isActiveAndEnabled) animator.Advance(Time.fixedDeltaTime);
                }
                finally { Time.inFixedStep = false; }
            }
            Time.frameTime += deltaTime;
            Run("Start", c => !c.started, c => c.started = true);
            Run("Update");
            foreach (Animator animator in Snapshot().OfType<Animator>()) if (animator.updateMode != AnimatorUpdateMode.AnimatePhysics && animator.isActiveAndEnabled) animator.Advance(deltaTime);
            Run("LateUpdate");
            foreach (var pending in pendingDestroys.Where(p => p.at <= Time.time + 1e-5f).ToArray())
            {
                pendingDestroys.Remove(pending);
                DestroyNow(pending.target);
            }
        }

        /// <summary>Runs frames for the given span of game time.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-5f; t += deltaTime) Frame(deltaTime);
        }

        static List<Component> Snapshot() => live.Where(c => c).ToList();

        static void Run(string message, Func<Component, bool> filter = null, Action<Component> before = null)
        {
            foreach (Component c in Snapshot())
            {
                if (!(c is Behaviour b) || !b.isActiveAndEnabled || (filter != null && !filter(c))) continue;
                if (message != "Start" && !c.started) continue;
                before?.Invoke(c);
                Call(c, message, null);
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
            return methods[(type, name)] = found;
        }

        // Calls a message method by name, as Unity does; true when the component has one.
        internal static bool Call(Component c, string name, object value)
        {
            MethodInfo method = Find(c.GetType(), name);
            if (method == null) return false;
            try { method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); throw e.InnerException; }
            return true;
        }

        static int OrderOf(Component c) => c.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;

        internal static void Awaken(Component c)
        {
            if (!c.awoken && !c.destroyed)
            {
                c.awoken = true;
                c.order = ++sequence;
                int index = live.FindIndex(o => OrderOf(o) > OrderOf(c));
                live.Insert(index < 0 ? live.Count : index, c);
                if (c is Behaviour) Call(c, "Awake", null);
            }
            if (c is Behaviour b && b.enabled && !c.enableCalled && !c.destroyed && c.gameObject.activeInHierarchy) SetEnabledState(b, true);
        }

        internal static void SetEnabledState(Behaviour b, bool on)
        {
            if (b.enableCalled == on) return;
            b.enableCalled = on;
            Call(b, on ? "OnEnable" : "OnDisable", null);
        }

        static IEnumerable<Transform> Tree(Transform root)
        {
            yield return root;
            foreach (Transform child in root.children.ToArray())
                foreach (Transform t in Tree(child)) yield return t;
        }

        // Wakes or disables the subtree whose activity in the hierarchy changed.
        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (Transform t in Tree(go.transform).ToList())
            {
                if (!t.gameObject.activeInHierarchy && now) continue;
                foreach (Component c in t.gameObject.components.ToArray())
                {
                    if (now) Awaken(c);
                    else if (c is Behaviour b && c.enableCalled) SetEnabledState(b, false);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (!target) return;
            if (target is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.transform.SetParent(null, true);
                go.destroyed = true;
            }
            else if (target is Transform t) DestroyNow(t.gameObject);
            else if (target is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else target.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && c.enableCalled) SetEnabledState(b, false);
            if (c.awoken && c is Behaviour) Call(c, "OnDestroy", null);
            c.destroyed = true;
            live.Remove(c);
        }

        // Instantiate: copies an object, or a GameObject tree with its components, pointing references
        // inside the tree at the copies.
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? pose)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject g ? g : (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(), typeof(Object));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CopyNode(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map, typeof(Component));
            bool stays = worldPositionStays && pose == null;
            if (parent) root.transform.SetParent(parent, stays, false);
            if (pose != null) { root.transform.position = pose.Value.Item1; root.transform.rotation = pose.Value.Item2; }
            else if (!parent || stays) { root.transform.position = source.transform.position; root.transform.rotation = source.transform.rotation; }
            HierarchyChanged(root, false);
            return map[original];
        }

        static GameObject CopyNode(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.activeSelfValue = false;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || !c) continue;
                Component made = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(made);
                map[c] = made;
            }
            foreach (Transform child in source.transform.children)
                CopyNode(child.gameObject, map).transform.SetParent(copy.transform, false, false);
            copy.activeSelfValue = source.activeSelfValue;
            return copy;
        }

        // The stand-in's own types keep all their data; the project's behaviours copy what Unity
        // serializes: public fields and [SerializeField] ones.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, Type stop)
        {
            for (Type t = from.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = !f.IsNotSerialized
                        && (t.Assembly == standIn || f.IsPublic && !f.IsInitOnly || f.IsDefined(typeof(SerializeField)));
                    if (serialized) f.SetValue(to, Remap(f.GetValue(from), map, 0));
                }
        }

        static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || depth > 8) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate || value is Type) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(Remap(item, map, depth + 1));
                return copy;
            }
            // A public or [SerializeField] Dictionary or HashSet field gets a copy of the
            // original's contents here, while Unity does not serialize such collections, so its
            // clone keeps whatever the new instance starts with.
            if (type.Namespace == "System.Collections.Generic")
            {
                try { return Activator.CreateInstance(type, value); } catch (MissingMethodException) { return value; }
            }
            if (type.IsValueType || type.IsSerializable && !type.Namespace.StartsWith("System"))
            {
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(copy, Remap(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }
    }
}

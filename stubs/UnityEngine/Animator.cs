// Stand-in of the Unity engine's Animator (not the engine's code): the controller (layers, states,
// parameters, bool and exit-time transitions, animation events per state) comes from the asset
// bundle; states only keep time, and their events call SendMessage on the animator's GameObject. No
// poses are computed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public sealed class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public int nameHash => Animator.StringToHash(name);
    }

    public class RuntimeAnimatorController : Object
    {
        internal sealed class Event { public float time; public string function; }
        internal sealed class State { public float length = 1f; public bool loop = true; public Event[] events = new Event[0]; }
        internal sealed class Transition { public string from, to, @bool; public bool value = true; public float duration = 0.1f; }
        internal sealed class Layer { public string name, @default; public Dictionary<string, State> states = new Dictionary<string, State>(); public Transition[] transitions = new Transition[0]; }
        internal Dictionary<string, AnimatorControllerParameterType> parameters = new Dictionary<string, AnimatorControllerParameterType>();
        internal Layer[] layers = new Layer[0];
    }

    public struct AnimatorStateInfo
    {
        internal string layerName, stateName;
        public float normalizedTime, length;
        public bool IsName(string name) => stateName != null && (name == layerName + "." + stateName || name == stateName);
    }

    public class Animator : Behaviour
    {
        sealed class Playing { public string state; public float time; }
        sealed class LayerPlayback { public Playing current, next; public float fade, fadeElapsed; }

        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        public AnimatorCullingMode cullingMode;
        public AnimatorUpdateMode updateMode;
        public float speed = 1f;
        [NonSerialized] Dictionary<int, float> values;
        [NonSerialized] LayerPlayback[] playback;
        [NonSerialized] RuntimeAnimatorController boundTo;

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        RuntimeAnimatorController.Layer[] Layers => runtimeAnimatorController ? runtimeAnimatorController.layers : new RuntimeAnimatorController.Layer[0];

        // Binds the controller's parameters and default states the first time they are needed.
        LayerPlayback[] Playback()
        {
            if (boundTo != runtimeAnimatorController || playback == null)
            {
                boundTo = runtimeAnimatorController;
                values = new Dictionary<int, float>();
                if (boundTo) foreach (string p in boundTo.parameters.Keys) values[StringToHash(p)] = 0f;
                playback = Layers.Select(l => new LayerPlayback { current = new Playing { state = l.@default } }).ToArray();
            }
            return playback;
        }

        public AnimatorControllerParameter[] parameters => runtimeAnimatorController
            ? runtimeAnimatorController.parameters.Select(p => new AnimatorControllerParameter { name = p.Key, type = p.Value }).ToArray()
            : new AnimatorControllerParameter[0];
        public int GetLayerIndex(string layerName) => Array.FindIndex(Layers, l => l.name == layerName);
        public bool HasState(int layerIndex, int stateID) => FindState(layerIndex, stateID) != null;
        string FindState(int layerIndex, int stateID)
        {
            if (layerIndex < 0 || layerIndex >= Layers.Length) return null;
            RuntimeAnimatorController.Layer layer = Layers[layerIndex];
            return layer.states.Keys.FirstOrDefault(s => StringToHash(s) == stateID || StringToHash(layer.name + "." + s) == stateID);
        }

        void Set(int id, float value) { Playback(); if (values.ContainsKey(id)) values[id] = value; }
        float Get(int id) { Playback(); return values.TryGetValue(id, out float v) ? v : 0f; }
        public void SetFloat(string name, float value) => Set(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(id, value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => Set(id, dampTime <= 0f ? value : Mathf.Lerp(Get(id), value, deltaTime / dampTime));
        public float GetFloat(string name) => Get(StringToHash(name));
        public float GetFloat(int id) => Get(id);
        public void SetBool(string name, bool value) => Set(StringToHash(name), value ? 1f : 0f);
        public void SetBool(int id, bool value) => Set(id, value ? 1f : 0f);
        public bool GetBool(string name) => Get(StringToHash(name)) != 0f;
        public bool GetBool(int id) => Get(id) != 0f;
        public void SetTrigger(string name) => Set(StringToHash(name), 1f);
        public void SetTrigger(int id) => Set(id, 1f);
        public void ResetTrigger(string name) => Set(StringToHash(name), 0f);
        public void ResetTrigger(int id) => Set(id, 0f);

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => CrossFadeInFixedTime(StringToHash(stateName), fixedTransitionDuration, layer, fixedTimeOffset);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            LayerPlayback[] layers = Playback();
            int index = layer >= 0 ? layer : 0;
            string state = FindState(index, stateHashName);
            if (state == null) { Debug.LogWarning("Animator.CrossFadeInFixedTime: state could not be found"); return; }
            LayerPlayback l = layers[index];
            l.next = new Playing { state = state, time = fixedTimeOffset };
            l.fade = fixedTransitionDuration; l.fadeElapsed = 0f;
            if (fixedTransitionDuration <= 0f) { l.current = l.next; l.next = null; }
        }
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => CrossFadeInFixedTime(stateName, 0f, layer, 0f);

        public bool IsInTransition(int layerIndex) => layerIndex >= 0 && layerIndex < Playback().Length && playback[layerIndex].next != null;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Info(layerIndex, false);
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => Info(layerIndex, true);
        AnimatorStateInfo Info(int layerIndex, bool next)
        {
            if (layerIndex < 0 || layerIndex >= Playback().Length) return default;
            Playing p = next ? playback[layerIndex].next : playback[layerIndex].current;
            if (p == null || p.state == null) return default;
            float length = Layers[layerIndex].states[p.state].length;
            return new AnimatorStateInfo { layerName = Layers[layerIndex].name, stateName = p.state, length = length, normalizedTime = p.time / Mathf.Max(0.0001f, length) };
        }

        // Called by the frame driver: advances state time, finishes cross-fades, follows bool
        // transitions and fires the animation events whose time was passed.
        internal void Advance(float deltaTime)
        {
            LayerPlayback[] layers = Playback();
            for (int i = 0; i < layers.Length; i++)
            {
                LayerPlayback l = layers[i];
                RuntimeAnimatorController.Layer layer = Layers[i];
                Step(layer, l.current, deltaTime * speed);
                if (l.next != null)
                {
                    Step(layer, l.next, deltaTime * speed);
                    l.fadeElapsed += deltaTime;
                    if (l.fadeElapsed >= l.fade) { l.current = l.next; l.next = null; }
                }
                else if (l.current.state != null)
                    foreach (RuntimeAnimatorController.Transition t in layer.transitions)
                        if (t.from == l.current.state && (t.@bool == null ? !layer.states[t.from].loop && l.current.time >= layer.states[t.from].length : GetBool(t.@bool) == t.value))
                        {
                            CrossFadeInFixedTime(StringToHash(t.to), t.duration, i, 0f);
                            break;
                        }
            }
        }

        void Step(RuntimeAnimatorController.Layer layer, Playing p, float deltaTime)
        {
            if (p?.state == null || !layer.states.TryGetValue(p.state, out RuntimeAnimatorController.State state)) return;
            float before = p.time, after = before + deltaTime, length = Mathf.Max(0.0001f, state.length);
            if (!state.loop) after = Mathf.Min(after, length);
            p.time = after;
            foreach (RuntimeAnimatorController.Event e in state.events)
            {
                if (!state.loop) { if (before < e.time && after >= e.time) gameObject.SendMessage(e.function, null, SendMessageOptions.DontRequireReceiver); continue; }
                // Looping states fire each time a cycle passes the event's time.
                for (float cycle = Mathf.Floor(before / length) * length; cycle + e.time <= after; cycle += length)
                    if (cycle + e.time > before) gameObject.SendMessage(e.function, null, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}

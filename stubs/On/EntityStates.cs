// Stand-in of the generated hook assembly for the game's entity states (not generated code): each
// hooked method runs through the hooks added to its event, the last added outermost, each given orig.
using System;

namespace On.EntityStates
{
    public static class GenericCharacterMain
    {
        public delegate void orig_ProcessJump_bool(global::EntityStates.GenericCharacterMain self, bool ignoreRequirements);
        public delegate void hook_ProcessJump_bool(orig_ProcessJump_bool orig, global::EntityStates.GenericCharacterMain self, bool ignoreRequirements);
        public static event hook_ProcessJump_bool ProcessJump_bool;

        /// <summary>
        /// Hooks here take effect only when a caller goes through Run, whereas the generated hook
        /// assembly detours the game's own method as soon as a hook is added.
        /// </summary>
        internal static void Run(global::EntityStates.GenericCharacterMain self, bool ignoreRequirements)
        {
            orig_ProcessJump_bool call = (state, force) => state.OriginalProcessJump(force);
            foreach (hook_ProcessJump_bool hook in ProcessJump_bool?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                orig_ProcessJump_bool inner = call;
                call = (state, force) => hook(inner, state, force);
            }
            call(self, ignoreRequirements);
        }
    }

    public static class GenericCharacterDeath
    {
        public delegate void orig_OnEnter(global::EntityStates.GenericCharacterDeath self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.GenericCharacterDeath self);
        public static event hook_OnEnter OnEnter;

        internal static void Run(global::EntityStates.GenericCharacterDeath self)
        {
            orig_OnEnter call = state => state.OriginalOnEnter();
            foreach (hook_OnEnter hook in OnEnter?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                orig_OnEnter inner = call;
                call = state => hook(inner, state);
            }
            call(self);
        }
    }
}

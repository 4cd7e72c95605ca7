// Stand-in of the generated hook assembly for the game's character select bar (not generated code):
// each hooked method runs through the hooks added to its event, the last added outermost, each given orig.
using System;

namespace On.RoR2
{
    public static class CharacterSelectBarController
    {
        public delegate void orig_PickIcon(global::RoR2.CharacterSelectBarController self, global::RoR2.UI.SurvivorIconController newPickedIcon);
        public delegate void hook_PickIcon(orig_PickIcon orig, global::RoR2.CharacterSelectBarController self, global::RoR2.UI.SurvivorIconController newPickedIcon);
        public static event hook_PickIcon PickIcon;

        public delegate void orig_OnDisable(global::RoR2.CharacterSelectBarController self);
        public delegate void hook_OnDisable(orig_OnDisable orig, global::RoR2.CharacterSelectBarController self);
        public static event hook_OnDisable OnDisable;

        /// <summary>
        /// Hooks here run only when Run is called, unlike the generated hook assembly, where adding
        /// to the event detours the game's method so every call passes through them.
        /// </summary>
        internal static void Run(global::RoR2.CharacterSelectBarController self, global::RoR2.UI.SurvivorIconController newPickedIcon)
        {
            orig_PickIcon call = (bar, icon) => bar.OriginalPickIcon(icon);
            foreach (hook_PickIcon hook in PickIcon?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                orig_PickIcon inner = call;
                call = (bar, icon) => hook(inner, bar, icon);
            }
            call(self, newPickedIcon);
        }

        internal static void Run(global::RoR2.CharacterSelectBarController self)
        {
            orig_OnDisable call = bar => bar.OriginalOnDisable();
            foreach (hook_OnDisable hook in OnDisable?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                orig_OnDisable inner = call;
                call = bar => hook(inner, bar);
            }
            call(self);
        }
    }
}

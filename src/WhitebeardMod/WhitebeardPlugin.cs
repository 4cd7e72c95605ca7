/*
 * Boots the mod inside BepInEx. Awake binds a per-client volume setting and, if a soft-dependency
 * options plugin is loaded, exposes that setting as a slider through reflection. It then installs
 * game hooks and registers the survivor and the content pack. The hooks play a stage voice when
 * the character-select pick changes to this survivor's body, and stop that voice when the pick
 * changes again or the bar is disabled. They also offer a fresh jump press to a
 * WhitebeardLeapMemory component before the normal jump, and play a death sound for bodies that
 * carry WhitebeardWeight. The selection voice handle is the only instance state the hooks share.
 */
using UnityEngine; using System; using System.Reflection;
using BepInEx; using BepInEx.Configuration; using R2API;
using R2API.Utils;
using RoR2;
using RoR2.UI;
using WhitebeardMod.Modules;

namespace WhitebeardMod
{
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class WhitebeardPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.dorteren.WhitebeardMod"; public const string MODNAME = "WhitebeardMod";
        /// <summary>
        /// instance is assigned in Awake and is null until then.
        /// </summary>
        public const string MODVERSION = "1.0.1"; public const string DEVELOPER_PREFIX = "DORTEREN"; public static WhitebeardPlugin instance;
        /// <summary>
        /// Bound in Awake before RegisterVolumeSlider wraps this same entry, with a range of 0 to
        /// 100 and a default of 100.
        /// </summary>
        internal static ConfigEntry<float> WhitebeardVolume;
        /// <summary>
        /// Handle of the character-select voice that is playing now. The hooks silence it by
        /// setting its stopped flag, and null means nothing is playing.
        /// </summary>
        WBSfx.Voice selectionVoice;
        void RegisterVolumeSlider()
        {
            // Returns quietly when the options plugin is not loaded, so the setting still works
            // from the config file alone.
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("com.rune580.riskofoptions", out var pluginInfo)) return;
            try
            {
                Assembly risk = pluginInfo.Instance.GetType().Assembly;
                // Types are looked up by name with throwOnError true, so a missing type throws
                // into the catch, which logs a warning instead of aborting Awake.
                Type option = risk.GetType("RiskOfOptions.Options.SliderOption", true);
                object wrapped = Activator.CreateInstance(option, WhitebeardVolume);
                // Resolves the static AddOption overload that takes (BaseOption, string, string)
                // and calls it with the mod id and a display name.
                risk.GetType("RiskOfOptions.ModSettingsManager", true).GetMethod("AddOption", new Type[] { risk.GetType("RiskOfOptions.Options.BaseOption", true), typeof(string), typeof(string) })
                    .Invoke(null, new object[] { wrapped, MODUID, "Whitebeard" });
            }
            catch (Exception error) { Logger.LogWarning("Whitebeard volume slider registration failed: " + error.Message); }
        }
        void Awake()
        {
            instance = this; Log.Init(Logger); WhitebeardVolume = Config.Bind("Audio", "Whitebeard SFX Volume", 100f, new ConfigDescription("Volume of all nearby Whitebeard sound effects on this client.", new AcceptableValueRange<float>(0f, 100f)));
            RegisterVolumeSlider();
            // The picked survivor is read before and after the original PickIcon, so clicking the
            // same icon again does nothing. Otherwise the running voice is stopped, and a new one
            // starts only when the new pick's body prefab matches this survivor's registered
            // prefab.
            On.RoR2.CharacterSelectBarController.PickIcon += (orig, bar, icon) => { SurvivorDef before = bar.pickedIcon ? bar.pickedIcon.survivorDef : null; orig(bar, icon); SurvivorDef now = bar.pickedIcon ? bar.pickedIcon.survivorDef : null; if (now == before) return; if (selectionVoice != null) selectionVoice.stopped = true; selectionVoice = now && now.bodyPrefab == Modules.Characters.CharacterBase<Survivors.Whitebeard.WhitebeardSurvivor>.instance?.bodyPrefab ? WBSfx.Play("WB_Stage", Vector3.zero, null, 1f, 0f) : null; };
            // The voice is stopped and forgotten before the original OnDisable runs.
            On.RoR2.CharacterSelectBarController.OnDisable += (orig, bar) => { if (selectionVoice != null) selectionVoice.stopped = true; selectionVoice = null; orig(bar); };
            On.EntityStates.GenericCharacterMain.ProcessJump_bool += (orig, state, force) => {
                // Only an authority-run, unforced jump whose button was pressed this frame
                // qualifies. If the leap memory consumes it, jumpInputReceived is cleared and the
                // original is skipped, so no ordinary jump follows.
                if (!force && state.isAuthority && state.jumpInputReceived && state.inputBank && state.inputBank.jump.justPressed) {
                    var memory = state.GetComponent<Survivors.Whitebeard.Components.WhitebeardLeapMemory>();
                    if (memory && memory.TryLeapJump(state.characterBody)) { state.jumpInputReceived = false; return; }
                }
                // Every other case goes through to the normal jump.
                orig(state, force);
            };
            // The death sound plays only for objects carrying WhitebeardWeight, and it plays
            // before the original OnEnter runs.
            gameObject.AddComponent<WBSfx>(); On.EntityStates.GenericCharacterDeath.OnEnter += (orig, state) => { if (state.gameObject && state.gameObject.GetComponent<Survivors.Whitebeard.Components.WhitebeardWeight>()) WBSfx.Play("WB_Death", state.transform.position, null, 1f, 160f); orig(state); };
            Modules.Language.Init();
            // Survivor setup runs before the content pack is initialized.
            new Survivors.Whitebeard.WhitebeardSurvivor().Initialize(); new ContentPacks().Initialize();
        }
    }
}

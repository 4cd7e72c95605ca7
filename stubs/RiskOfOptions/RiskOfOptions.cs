// Stand-in of the options mod (not its code), written from the callers: a loadable plug-in and a
// settings manager keeping the options that mods add, each under its mod's id and name.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using RiskOfOptions.Options;

namespace RiskOfOptions
{
    [BepInPlugin("com.rune580.riskofoptions", "RiskOfOptions", "2.8.2")]
    public class RiskOfOptionsPlugin : BaseUnityPlugin { }

    public static class ModSettingsManager
    {
        /// <summary>Every option added, in order (the settings screen would list these).</summary>
        public static readonly List<BaseOption> options = new List<BaseOption>();

        public static void AddOption(BaseOption option, string modGuid, string modName)
        {
            option.ModGuid = modGuid;
            option.ModName = modName;
            options.Add(option);
        }
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        public string ModGuid { get; internal set; }
        public string ModName { get; internal set; }
    }

    /// <summary>A slider that edits the entry's value.</summary>
    public class SliderOption : BaseOption
    {
        public ConfigEntry<float> configEntry { get; }
        public SliderOption(ConfigEntry<float> configEntry) { this.configEntry = configEntry; }
    }
}

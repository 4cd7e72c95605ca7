// Stand-in of BepInEx's configuration (not its code), written from the callers: a config file of
// sections and keys whose entries keep their values, clamp them to their range and save as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public AcceptableValueBase AcceptableValues { get; }
        /// <summary>
        /// This stub drops the description text. BepInEx's ConfigDescription keeps that text in its
        /// Description property and writes it into the file as a comment.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues) { AcceptableValues = acceptableValues; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public override object Clamp(object value) => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, ConfigDescription description) { ConfigFile = configFile; Definition = definition; Description = description; }
        internal string ValueText => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);
    }

    /// <summary>Setting a value clamps it to the acceptable values and saves the file.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        public T DefaultValue { get; }

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description) : base(configFile, definition, description)
        {
            DefaultValue = defaultValue;
            value = Clamp(defaultValue);
        }

        T Clamp(T raw) => Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(raw) : raw;

        public T Value
        {
            get => value;
            set
            {
                T clamped = Clamp(value);
                if (Equals(this.value, clamped)) return;
                this.value = clamped;
                ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture); }
    }

    /// <summary>
    /// Entries by section and key. A value already in the file is taken when its entry is bound;
    /// the file is written as "[Section]" lines followed by "Key = value" lines.
    /// </summary>
    public class ConfigFile
    {
        readonly Dictionary<string, string> stored = new Dictionary<string, string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string line in File.ReadAllLines(configPath).Select(l => l.Trim()))
                {
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (line.Contains("=") && !line.StartsWith("#")) stored[section + "." + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            if (TryGetEntry(section, key, out ConfigEntry<T> existing)) return existing;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
            if (stored.TryGetValue(entry.Definition.ToString(), out string text)) entry.BoxedValue = text;
            entries.Add(entry);
            Save();
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entry = entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
            return entry != null;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            List<string> lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Definition.Section))
            {
                lines.Add("[" + section.Key + "]");
                lines.AddRange(section.Select(e => e.Definition.Key + " = " + e.ValueText));
                lines.Add("");
            }
            // This stub writes only the bound entries, without any description or default-value
            // comments, so a value read from the file whose key is never bound is lost at the next
            // save. BepInEx keeps such orphaned values and writes them back.
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}

// Stand-in of the BepInEx plug-in loader (not its code), written from the callers: plug-in
// attributes, the base class giving each plug-in its info, config file and log, and a plain load.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public class PluginInfo
    {
        /// <summary>Path of the plug-in's assembly file.</summary>
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    /// <summary>Where the loader keeps its files; the host may point the config folder elsewhere.</summary>
    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    /// <summary>
    /// A plug-in: its info, config file (named after its GUID) and log are ready before Awake.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location, Instance = this };
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
            Logger = new ManualLogSource(metadata.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Stand-in load of one plug-in class: added to a new GameObject (its Awake runs), then
        /// recorded under its GUID.
        /// </summary>
        public static BaseUnityPlugin LoadPlugin(Type pluginType)
        {
            BepInPlugin metadata = pluginType.GetCustomAttribute<BepInPlugin>();
            GameObject manager = new GameObject(metadata.GUID);
            BaseUnityPlugin plugin = (BaseUnityPlugin)manager.AddComponent(pluginType);
            PluginInfos[metadata.GUID] = plugin.Info;
            return plugin;
        }
    }
}

// Stand-in for BepInEx 5: the plugin attribute, its base class, config files and log sources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public sealed class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;
        /// <summary>
        /// This stub drops the version argument, while BepInEx keeps it as the plugin's Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T> { public T Value; }

    // Reads "Key = Value" lines under "[Section]" headers; "#" starts a comment line.
    public sealed class ConfigFile
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            string section = "";
            foreach (string raw in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (eq > 0 && !line.StartsWith("#")) values[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Bind here only reads values loaded when the file was constructed, ignores the
        /// description and never writes the file, while BepInEx saves missing entries with their
        /// defaults.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string text;
            return new ConfigEntry<T> { Value = values.TryGetValue(section + "." + key, out text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue };
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(object data) => Console.WriteLine("[Info   :" + source + "] " + data);
        public void LogDebug(object data) => Console.WriteLine("[Debug  :" + source + "] " + data);
    }
}

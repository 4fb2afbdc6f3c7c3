// Stand-in for BepInEx, the plug-in loader: the plug-in attribute and base class, its log and a
// settings file that really reads and writes BepInEx/config/<GUID>.cfg under the working folder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }

    public static class Utility
    {
        public static bool IsNullOrWhiteSpace(this string self) => self == null || self.All(char.IsWhiteSpace);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");

        public void LogFatal(object data) => Log("Fatal", data);
        public void LogError(object data) => Log("Error", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogInfo(object data) => Log("Info", data);
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }
}

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key);

    public class ConfigDescription
    {
        public string Description { get; }

        public ConfigDescription(string description)
        {
            Description = description;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; }

        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            DefaultValue = defaultValue;
            Description = description;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, defaultValue, description)
        {
            value = defaultValue;
        }

        /// <summary>Setting the value saves the file.</summary>
        public T Value
        {
            get => value;
            // This saves on every set, even when the value is unchanged, and raises no change
            // event. BepInEx saves only when the value actually changes, after firing
            // SettingChanged.
            set
            {
                this.value = value;
                ConfigFile.Save();
            }
        }

        public override object BoxedValue => value;

        internal void Load(string text)
        {
            try
            {
                value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text.Trim());
            }
            catch (Exception)
            {
                value = (T)DefaultValue;
            }
        }
    }

    /// <summary>
    /// A settings file of [Section] headers and "Key = Value" lines; lines starting with '#' are
    /// comments. Keys read from the file that nothing has bound are kept in OrphanedEntries and
    /// written back by Save.
    /// </summary>
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> entries = new();

        public string ConfigFilePath { get; }

        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (!File.Exists(ConfigFilePath))
                return;

            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line[1..^1].Trim();
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains('='))
                {
                    int split = line.IndexOf('=');
                    OrphanedEntries[new ConfigDefinition(section, line[..split].Trim())] = line[(split + 1)..].Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Takes the value from the file if it holds the key, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Binding the same section and key twice adds a second entry here. BepInEx hands back
            // the existing entry instead, and it also saves the file on Bind when save-on-set is
            // on; this method never saves.
            var definition = new ConfigDefinition(section, key);
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            if (OrphanedEntries.Remove(definition, out var text))
                entry.Load(text);
            entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// Only each description is written, as a "##" line. BepInEx also writes a file header and
        /// the setting's type and default value as "#" comments.
        /// </summary>
        public void Save()
        {
            var text = new StringBuilder();
            var values = entries.Select(e => (e.Definition, Comment: e.Description?.Description, Value: Format(e.BoxedValue)))
                .Concat(OrphanedEntries.Select(o => (Definition: o.Key, Comment: (string)null, Value: o.Value)));
            foreach (var group in values.GroupBy(v => v.Definition.Section))
            {
                text.AppendLine($"[{group.Key}]").AppendLine();
                foreach (var (definition, comment, value) in group)
                {
                    if (!string.IsNullOrEmpty(comment))
                        text.AppendLine("## " + comment);
                    text.AppendLine($"{definition.Key} = {value}").AppendLine();
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}

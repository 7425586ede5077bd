// Stand-in for the BepInEx mod loader, not BepInEx itself: the plug-in attributes, the base
// class that hands a plug-in its log and its config file, a console log, and a config file
// that reads and writes its entries as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
        public string ProcessName { get; }
    }

    public static class Paths
    {
        /// <summary>The folder of the plug-ins' config files, set by the host.</summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}: {SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _read = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        /// <summary>Reads the values already in the file, if there is one.</summary>
        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    _read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>The value already in the file, else the default; then the file is written.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (_read.TryGetValue(section + "." + key, out string text))
            {
                try { entry.SetQuietly((T)ConfigEntryBase.FromText(text, typeof(T))); }
                catch (FormatException) { }
                catch (ArgumentException) { }
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            var lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (ConfigEntryBase e in section)
                {
                    lines.Add(string.Empty);
                    lines.Add("## " + e.Description);
                    lines.Add($"{e.Key} = {ConfigEntryBase.ToText(e.BoxedValue)}");
                }
                lines.Add(string.Empty);
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        public abstract object BoxedValue { get; }

        internal static string ToText(object value) => value switch
        {
            bool b => b ? "true" : "false",
            float f => f.ToString(CultureInfo.InvariantCulture),
            _ => value.ToString()
        };

        internal static object FromText(string text, Type type)
        {
            if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            _file = file;
            Section = section;
            Key = key;
            Description = description;
            _value = defaultValue;
        }

        public override object BoxedValue => _value;

        /// <summary>Setting the value saves the file.</summary>
        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                _file.Save();
            }
        }

        internal void SetQuietly(T value) => _value = value;
    }

    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers ?? new KeyCode[0];
        }

        public KeyCode MainKey { get; }
        public KeyCode[] Modifiers { get; }

        /// <summary>The main key pressed this frame while every modifier is held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        /// <summary>The text form, such as "F + LeftControl".</summary>
        public override string ToString() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers ?? new KeyCode[0]));

        public static KeyboardShortcut Deserialize(string text)
        {
            KeyCode[] keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim())).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}

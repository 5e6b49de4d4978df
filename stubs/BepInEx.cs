// Stand-in for BepInEx, the game's plug-in loader: plug-in info, settings files and logging. It checks no
// dependencies.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Version is dropped here, while BepInEx keeps it as the plug-in's version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public BaseUnityPlugin Instance;
    }

    // Reads its settings from BepInEx/config/<GUID>.cfg under the working folder and registers itself as loaded.
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo { Metadata = metadata, Instance = this };
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
            Logger = Logging.Logger.CreateLogSource(metadata.Name);
            Bootstrap.Chainloader.PluginInfos[metadata.GUID] = Info;
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    // Prints each line as [Level:Source] text.
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string source)
        {
            this.source = source;
        }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data)
        {
            Console.WriteLine("[" + level.PadRight(7) + ":" + source + "] " + data);
        }
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }
    }
}

namespace BepInEx.Configuration
{
    // A plug-in's settings; Bind takes the file's value where it has one, else the default.
    public class ConfigFile : Dictionary<ConfigDefinition, ConfigEntryBase>
    {
        private readonly Dictionary<ConfigDefinition, string> saved = new Dictionary<ConfigDefinition, string>();

        // The file holds [Section] lines, each followed by its Key = value lines.
        public ConfigFile(string path)
        {
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()) : new string[0])
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0 && !line.StartsWith("#"))
                {
                    saved[new ConfigDefinition(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Binding a key that is already bound replaces the entry with a new one holding the new
        /// default, while BepInEx returns the existing entry. Nothing is ever written back to the
        /// file, while BepInEx saves it.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            ConfigEntry<T> entry = new ConfigEntry<T>(definition, configDescription, defaultValue);
            if (saved.TryGetValue(definition, out string text))
            {
                entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            this[definition] = entry;
            return entry;
        }
    }

    // Equal when the section and the key are.
    public struct ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min;
        private readonly T max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public override object Clamp(object value)
        {
            T given = (T)value;
            return given.CompareTo(min) < 0 ? min : given.CompareTo(max) > 0 ? max : given;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }
        public ConfigDescription Description { get; protected set; }
    }

    // Its value is kept within the description's acceptable values.
    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigDefinition definition, ConfigDescription description, T defaultValue)
        {
            Definition = definition;
            Description = description;
            Value = defaultValue;
        }

        /// <summary>
        /// Setting the value raises no change event and saves nothing, while BepInEx does both.
        /// </summary>
        public T Value
        {
            get => value;
            set => this.value = Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
        }
    }

    // A main key with modifiers; equal when both are.
    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers.Distinct().OrderBy(key => key).ToArray();
        }

        public KeyCode MainKey { get; }
        public KeyCode[] Modifiers { get; }

        public override bool Equals(object obj)
        {
            return obj is KeyboardShortcut other && MainKey == other.MainKey && Modifiers.SequenceEqual(other.Modifiers);
        }

        public override int GetHashCode()
        {
            return (int)MainKey;
        }

        public override string ToString()
        {
            return string.Join(" + ", Modifiers.Concat(new[] { MainKey }));
        }
    }
}

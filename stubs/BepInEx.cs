// Stand-in for BepInEx 5 (BepInEx, BepInEx.Configuration), written for this project: the plug-in base
// class and attribute, and a config file that really reads and writes its .cfg text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    public sealed class BepInPlugin : Attribute { public readonly string GUID; public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID; }

    // Where the loader keeps config files; example/ points it at its folder.
    public static class Paths { public static string ConfigPath = "."; }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public readonly ConfigFile Config;
        protected BaseUnityPlugin() => Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"), false);
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        // Every value in the file, kept even when nothing binds it.
        private readonly SortedDictionary<(string section, string key), string> stored = new();
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            string section = "";
            foreach (string line in File.Exists(path = configPath) ? File.ReadAllLines(path).Select(l => l.Trim()) : new string[0])
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') is int at && at > 0) stored[(section, line.Substring(0, at).Trim())] = line.Substring(at + 1).Trim();
        }

        // The file's value wins over the default; binding again gives the same entry.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T> { Value = defaultValue, Description = description };
            if (stored.TryGetValue((section, key), out string text))
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); } catch (FormatException) { }
            return (ConfigEntry<T>)(entries[(section, key)] = entry);
        }

        public void Save()
        {
            foreach (var pair in entries) stored[pair.Key] = Convert.ToString(pair.Value.BoxedValue, CultureInfo.InvariantCulture);
            string text = "", section = null;
            foreach (var p in stored)
                text += (p.Key.section == section ? "" : $"[{section = p.Key.section}]\n\n")
                    + (entries.TryGetValue(p.Key, out var e) ? "## " + e.Description + "\n" : "") + $"{p.Key.key} = {p.Value}\n\n";
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text);
        }
    }

    public abstract class ConfigEntryBase { internal string Description; internal abstract object BoxedValue { get; } }
    public sealed class ConfigEntry<T> : ConfigEntryBase { public T Value { get; set; } internal override object BoxedValue => Value; }
}

// Stand-in for the mod loader (BepInEx, IL2CPP build): what the plug-in calls, and what the start
// needs to play the loader's part (construct the plug-in, then call Load). Nothing more.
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
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        // Dossier des fichiers de configuration, réglable par qui lance le plug-in.
        public static string ConfigPath = Path.Combine("BepInEx", "config");

        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(ConfigPath, info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        // The component gets a GameObject of its own, so the engine's frames reach its Update.
        public T AddComponent<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();
    }
}

namespace BepInEx.Unity.IL2CPP.Utils
{
    // Plugin.cs imports this namespace and calls nothing in it.
    public static class Placeholder { }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string source) => _source = source;

        /// <summary>
        /// Writes straight to the console, unlike BepInEx, which hands the message to its log
        /// listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    // Fichier de réglages : lignes [Section] et « Clé = valeur », réécrit à chaque changement.
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _saved = new();
        private readonly List<(string Section, string Key, string Description, Func<object> Value)> _entries = new();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1];
                else if (eq > 0 && !line.StartsWith("#")) _saved[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // A second Bind of the same section and key adds another entry here, so the key is
            // written twice; BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T>(this, _saved.TryGetValue((section, key), out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue);
            _entries.Add((section, key, description, () => entry.Value));
            Save();
            return entry;
        }

        internal void Save()
        {
            var lines = new List<string>();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (var e in section)
                    lines.AddRange(new[] { "# " + e.Description, $"{e.Key} = {Convert.ToString(e.Value(), CultureInfo.InvariantCulture)}", "" });
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllLines(_path, lines);
        }
    }

    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            _file = file;
            _value = value;
        }

        public T Value
        {
            get => _value;
            // Each set rewrites the file here, even with an unchanged value, and no SettingChanged
            // event is raised as in BepInEx.
            set
            {
                _value = value;
                _file.Save();
            }
        }
    }
}

// Stand-in for BepInEx: the plugin attribute and base class, Paths, ThreadingHelper, logging to the console, and a
// ConfigFile that reads and writes a real .cfg file (sections, "## description", "Key = value").
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var guid = GetType().GetCustomAttribute<BepInPlugin>()!.GUID;
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"), false);
        }

        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.GetFullPath(Path.Combine("BepInEx", "config"));
    }

    public static class ThreadingHelper
    {
        // Runs what it is handed on the game's main thread.
        public static ISynchronizeInvoke SynchronizingObject { get; } = new MainThreadInvoke();

        private sealed class MainThreadInvoke : ISynchronizeInvoke
        {
            public bool InvokeRequired => true;

            public IAsyncResult BeginInvoke(Delegate method, object[] args)
            {
                Invoke(method, args);
                return Task.CompletedTask;
            }

            public object EndInvoke(IAsyncResult result) => null;

            public object Invoke(Delegate method, object[] args)
            {
                lock (MonoBehaviour.MainThread) return method.DynamicInvoke(args);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }

    public class ManualLogSource(string sourceName)
    {
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => System.Console.WriteLine($"[{level}:{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        internal readonly Dictionary<(string Section, string Key), ConfigEntryBase> _entries = new();
        private readonly Dictionary<(string Section, string Key), string> _fileValues = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            _path = configPath;
            Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
            if (File.Exists(_path)) Reload();
            else if (saveOnInit) Save();
        }

        public bool SaveOnConfigSet { get; set; } = true;

        // The value saved in the file, else the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, defaultValue, description);
            lock (_entries)
            {
                if (_fileValues.TryGetValue((section, key), out var text)) entry.SetSerializedValue(text);
                _entries[(section, key)] = entry;
            }
            OnSettingSet();
            return entry;
        }

        internal void OnSettingSet()
        {
            if (SaveOnConfigSet) Save();
        }

        public void Save()
        {
            lock (_entries)
            {
                var b = new StringBuilder();
                foreach (var section in _entries.Keys.Concat(_fileValues.Keys).GroupBy(k => k.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    b.AppendLine($"[{section.Key}]").AppendLine();
                    foreach (var key in section.Distinct().OrderBy(k => k.Key, StringComparer.Ordinal))
                    {
                        if (_entries.TryGetValue(key, out var entry))
                            b.AppendLine("## " + entry.Description).AppendLine($"{key.Key} = {entry.GetSerializedValue()}");
                        else
                            b.AppendLine($"{key.Key} = {_fileValues[key]}");
                        b.AppendLine();
                    }
                }
                File.WriteAllText(_path, b.ToString());
            }
        }

        // Re-reads the file; each bound entry whose value changed raises SettingChanged.
        public void Reload()
        {
            lock (_entries)
            {
                _fileValues.Clear();
                var section = "";
                foreach (var line in File.ReadAllLines(_path).Select(l => l.Trim()))
                {
                    if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                    else if (!line.StartsWith('#') && line.IndexOf('=') is var i and > 0)
                        _fileValues[(section, line[..i].Trim())] = line[(i + 1)..].Trim();
                }

                var saving = SaveOnConfigSet;
                SaveOnConfigSet = false;
                try
                {
                    foreach (var (key, entry) in _entries)
                        if (_fileValues.TryGetValue(key, out var text)) entry.SetSerializedValue(text);
                }
                finally
                {
                    SaveOnConfigSet = saving;
                }
            }
        }
    }

    public abstract class ConfigEntryBase(ConfigFile configFile, string description)
    {
        public ConfigFile ConfigFile { get; } = configFile;
        public string Description { get; } = description;

        public abstract string GetSerializedValue();
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T>(ConfigFile configFile, T defaultValue, string description) : ConfigEntryBase(configFile, description)
    {
        private T _value = defaultValue;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                // A reload waits until the new value is saved.
                lock (ConfigFile._entries)
                {
                    if (Equals(_value, value)) return;
                    _value = value;
                    SettingChanged?.Invoke(this, EventArgs.Empty);
                    ConfigFile.OnSettingSet();
                }
            }
        }

        // Flags enums are written "A, B".
        public override string GetSerializedValue() => Convert.ToString(_value, CultureInfo.InvariantCulture) ?? "";

        public override void SetSerializedValue(string value) => Value = typeof(T).IsEnum
            ? (T)Enum.Parse(typeof(T), value, true)
            : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}

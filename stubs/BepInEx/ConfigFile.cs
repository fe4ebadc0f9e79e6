/*
 * Stand-in for BepInEx's configuration (not the loader). A ConfigFile reads its .cfg once, in
 * BepInEx's plain form ("[Section]" lines, then "Key = Value"), and writes every setting back
 * whenever one is bound or changed; settings it holds but nothing has bound yet are kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string Section, string Key), string> values = new();
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> entries = new();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and var eq)
                    values[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            if (entries.TryGetValue((section, key), out ConfigEntryBase? bound)) return (ConfigEntry<T>)bound;
            // A stored text that cannot be parsed throws here, whereas BepInEx logs a warning and
            // keeps the default value.
            ConfigEntry<T> entry = new(this, configDescription, values.TryGetValue((section, key), out string? text)
                ? (T)Parse(text, typeof(T))
                : defaultValue);
            entries[(section, key)] = entry;
            values[(section, key)] = entry.Text;
            Save();
            return entry;
        }

        internal void Save()
        {
            foreach (var pair in entries) values[pair.Key] = pair.Value.Text;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            List<string> lines = new();
            foreach (var section in values.GroupBy(v => v.Key.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (var (setting, text) in section)
                {
                    if (entries.TryGetValue(setting, out ConfigEntryBase? entry)) lines.Add("## " + entry.Description.Description);
                    lines.Add($"{setting.Key} = {text}");
                }

                lines.Add("");
            }

            File.WriteAllLines(path, lines);
        }

        private static object Parse(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text)
            : type == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text)
            : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    public class ConfigDescription(string description)
    {
        public string Description { get; } = description;
    }

    public abstract class ConfigEntryBase(ConfigFile file, ConfigDescription description)
    {
        protected readonly ConfigFile File = file;
        public ConfigDescription Description { get; } = description;
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T>(ConfigFile file, ConfigDescription description, T value) : ConfigEntryBase(file, description)
    {
        private T value = value;

        public event EventHandler? SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                // BepInEx returns without saving or raising SettingChanged when the new value
                // equals the current one; this stub always saves and raises the event, even for an
                // unchanged value.
                this.value = value;
                File.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text => Convert.ToString(value, CultureInfo.InvariantCulture)!;
    }

    /// <summary>A main key with modifier keys, written like "F + LeftShift".</summary>
    public class KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
        public KeyCode MainKey { get; } = mainKey;
        public IEnumerable<KeyCode> Modifiers { get; } = modifiers;

        /// <summary>True in the frame the main key goes down while every modifier is held.</summary>
        public bool IsDown() => Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public override string ToString() => string.Join(" + ", Modifiers.Prepend(MainKey));

        public static KeyboardShortcut Deserialize(string text)
        {
            KeyCode[] keys = text.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim())).ToArray();
            return new KeyboardShortcut(keys[0], keys[1..]);
        }
    }
}

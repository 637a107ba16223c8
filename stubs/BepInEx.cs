// Stand-in for BepInEx: the plugin attributes, BaseUnityPlugin with its Logger and its Config file at
// BepInEx/config/<GUID>.cfg under the working folder, and a log source that prints each line with its
// level and source.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Version is accepted but not kept in this stub, unlike BepInEx, whose attribute also
        /// exposes it.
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
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// Both arguments are dropped, so this stub records no dependency; BepInEx keeps the GUID
        /// and flags and uses them when loading plugins.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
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

        void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,11}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here never rewrites the file, unlike BepInEx, which saves on each change
        /// while SaveOnConfigSet is on.
        /// </summary>
        public T Value { get; set; }
    }

    // The file's values are read once; every Bind writes the file anew with all entries bound so far.
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        readonly List<(string section, string key, string description, Func<object> value)> entries =
            new List<(string, string, string, Func<object>)>();

        /// <summary>
        /// saveOnInit is ignored, so no file is written until the first Bind; BepInEx saves at once
        /// when it is true.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) saved[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (saved.TryGetValue(section + "." + key, out string text)) entry.Value = (T)Parse(text, typeof(T));
            entries.Add((section, key, description, () => entry.Value));
            Save();
            return entry;
        }

        void Save()
        {
            var file = new StringBuilder();
            foreach (var section in entries.GroupBy(e => e.section))
            {
                file.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var e in section)
                    file.AppendLine("## " + e.description).AppendLine($"{e.key} = {Format(e.value())}").AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file.ToString());
        }

        static object Parse(string text, Type type)
        {
            if (type != typeof(Vector3)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            float[] xyz = text.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }

        static string Format(object value) => value is Vector3 v
            ? FormattableString.Invariant($"{v.x}, {v.y}, {v.z}")
            : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}

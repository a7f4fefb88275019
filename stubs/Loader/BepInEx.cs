// Stand-in of the BepInEx loader: plug-in base, attributes, logging and config files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name; public Version Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public string DependencyGUID;
        public BepInDependency(string DependencyGUID) { this.DependencyGUID = DependencyGUID; }
    }

    public class PluginInfo { public BepInPlugin Metadata; public string Location; public BaseUnityPlugin Instance; }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public PluginInfo Info;
        public ConfigFile Config;
        protected ManualLogSource Logger;

        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin)) ?? throw new InvalidOperationException(GetType() + " has no BepInPlugin attribute");
            Info = new PluginInfo { Metadata = meta, Location = GetType().Assembly.Location, Instance = this };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(StandIn.Host.GameDirectory, "BepInEx", "config", meta.GUID + ".cfg"), false);
        }
    }
}

namespace BepInEx.Logging
{
    [Flags] public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public class ManualLogSource
    {
        public static readonly List<string> Written = new List<string>();
        public string SourceName;
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        /// <summary>
        /// Each line goes into the static Written list and straight to the console. The BepInEx
        /// class instead raises its LogEvent for the registered listeners.
        /// </summary>
        public void Log(LogLevel level, object data)
        {
            string line = $"[{level,-7}:{SourceName,10}] {data}";
            lock (Written) Written.Add(line);
            Console.Out.WriteLine(line);
        }
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue, MaxValue;
        public AcceptableValueRange(T minValue, T maxValue)
        {
            if (minValue.CompareTo(maxValue) >= 0) throw new ArgumentException("minValue has to be lower than maxValue");
            MinValue = minValue; MaxValue = maxValue;
        }
        public override object Clamp(object value)
        {
            var v = (T)value;
            return MaxValue.CompareTo(v) < 0 ? MaxValue : MinValue.CompareTo(v) > 0 ? MinValue : v;
        }
    }

    public class ConfigDescription
    {
        public string Description; public AcceptableValueBase AcceptableValues; public object[] Tags;
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        { Description = description ?? ""; AcceptableValues = acceptableValues; Tags = tags; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile; public string Section, Key; public ConfigDescription Description;
        public event EventHandler SettingChanged;
        public abstract object BoxedValue { get; set; }
        protected void Changed() { SettingChanged?.Invoke(this, EventArgs.Empty); ConfigFile.Save(); }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public readonly T DefaultValue;
        T value;
        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            ConfigFile = file; Section = section; Key = key; Description = description ?? new ConfigDescription("");
            DefaultValue = value = Clamp(defaultValue);
        }
        T Clamp(T v) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(v) : v;
        internal void Load(T v) => value = Clamp(v);
        public T Value
        {
            get => value;
            set { var v = Clamp(value); if (EqualityComparer<T>.Default.Equals(v, this.value)) return; this.value = v; Changed(); }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        public string ConfigFilePath;
        readonly Dictionary<(string, string), string> raw = new Dictionary<(string, string), string>();
        readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (var l in File.ReadAllLines(configPath))
                {
                    var line = l.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                    int eq = line.IndexOf('=');
                    if (eq > 0) raw[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (entries.TryGetValue((section, key), out var old)) return (ConfigEntry<T>)old;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (raw.TryGetValue((section, key), out var text))
                try { entry.Load((T)Parse(text, typeof(T))); } catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
            entries[(section, key)] = entry;
            Save();
            return entry;
        }

        static object Parse(string text, Type t) =>
            t == typeof(string) ? text : t.IsEnum ? Enum.Parse(t, text, true) : Convert.ChangeType(text, t, CultureInfo.InvariantCulture);

        static string Write(object v) => v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString() ?? "";

        /// <summary>
        /// The file gets only section headers, the description lines and key = value pairs.
        /// BepInEx's writer also records each setting's type, its default value and its acceptable
        /// values.
        /// </summary>
        public void Save()
        {
            foreach (var e in entries) raw[e.Key] = Write(e.Value.BoxedValue);
            var w = new StringWriter();
            foreach (var section in raw.Keys.Select(k => k.Item1).Distinct().OrderBy(s => s, StringComparer.Ordinal))
            {
                w.WriteLine("[" + section + "]");
                foreach (var k in raw.Keys.Where(k => k.Item1 == section).OrderBy(k => k.Item2, StringComparer.Ordinal))
                {
                    w.WriteLine();
                    if (entries.TryGetValue(k, out var e) && e.Description.Description.Length > 0)
                        foreach (var d in e.Description.Description.Split('\n')) w.WriteLine("## " + d.TrimEnd('\r'));
                    w.WriteLine(k.Item2 + " = " + raw[k]);
                }
                w.WriteLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, w.ToString());
        }
    }
}

// Stand-in for Plugin.Settings: values kept in a JSON file, path from the environment variable
// CAJA_SETTINGS (default "settings.json" in the current directory), read on each get, written on each update.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        /// <summary>
        /// AddOrUpdateValue returns nothing in this stub and takes no optional file name, unlike
        /// Plugin.Settings, whose version returns a bool.
        /// </summary>
        void AddOrUpdateValue(string key, string value);
        void AddOrUpdateValue(string key, bool value);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new JsonFileSettings();
    }

    public class JsonFileSettings : ISettings
    {
        static string FilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("CAJA_SETTINGS");
                return string.IsNullOrEmpty(path) ? "settings.json" : path;
            }
        }

        static JObject Load() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

        static T Get<T>(string key, T defaultValue)
        {
            var value = Load()[key];
            return value == null ? defaultValue : value.ToObject<T>();
        }

        static void Set(string key, JToken value)
        {
            var all = Load();
            all[key] = value;
            File.WriteAllText(FilePath, all.ToString());
        }

        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue);
        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue);
        public void AddOrUpdateValue(string key, string value) => Set(key, value);
        public void AddOrUpdateValue(string key, bool value) => Set(key, value);
    }
}

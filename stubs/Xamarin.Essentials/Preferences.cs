// Stands in for Xamarin.Essentials' Preferences: values are kept in a JSON file (TALVOTIA_PREFERENCES, or talvotia-preferences.json in the temp folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object Gate = new object();

        static string FilePath =>
            Environment.GetEnvironmentVariable("TALVOTIA_PREFERENCES") is string path && path.Length > 0
                ? path
                : Path.Combine(Path.GetTempPath(), "talvotia-preferences.json");

        public static string Get(string key, string defaultValue)
        {
            lock (Gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static bool Get(string key, bool defaultValue) =>
            bool.TryParse(Get(key, (string)null), out var value) ? value : defaultValue;

        public static void Set(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                // As on the device, setting null removes the key.
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                Save(values);
            }
        }

        public static void Set(string key, bool value) => Set(key, value.ToString());

        public static void Remove(string key) => Set(key, null);

        static Dictionary<string, string> Load() =>
            File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();

        static void Save(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }
}

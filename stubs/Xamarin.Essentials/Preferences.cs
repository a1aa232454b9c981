// Stand-in for Xamarin.Essentials Preferences (the phone's app settings): values kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Settings stored in preferences.json under the data folder: QUABEDEX_DATA_DIR, or by default
    /// the user's local app data folder, QuabeDex. The file is read on every call, so a change of
    /// the folder takes effect at once.
    /// </summary>
    public static class Preferences
    {
        private static readonly object _Gate = new object();

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);

        public static int Get(string key, int defaultValue) => Read(key, defaultValue);

        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, int value) => Write(key, value);

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);

        public static void Set(string key, bool value) => Write(key, value);

        internal static string DataFolder()
        {
            var configured = Environment.GetEnvironmentVariable("QUABEDEX_DATA_DIR");
            return string.IsNullOrWhiteSpace(configured)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "QuabeDex")
                : configured;
        }

        private static string FilePath() => Path.Combine(DataFolder(), "preferences.json");

        private static Dictionary<string, object> Load()
        {
            var path = FilePath();
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }

        private static T Read<T>(string key, T defaultValue)
        {
            lock (_Gate)
            {
                var values = Load();
                return values.TryGetValue(key, out var value) && value != null
                    ? (T)Convert.ChangeType(value, typeof(T))
                    : defaultValue;
            }
        }

        private static void Write(string key, object value)
        {
            lock (_Gate)
            {
                var values = Load();
                // As on the phone, setting null removes the key.
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Directory.CreateDirectory(DataFolder());
                File.WriteAllText(FilePath(), JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }
}

// Stand-in for Xamarin.Essentials SecureStorage (the phone's key store): a plain JSON file, no encryption.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Keeps values in securestorage.json beside the preferences file.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly object _Gate = new object();

        private static string FilePath() => Path.Combine(Preferences.DataFolder(), "securestorage.json");

        public static Task SetAsync(string key, string value)
        {
            lock (_Gate)
            {
                var path = FilePath();
                var values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                // A null value is stored here, whereas Xamarin.Essentials throws
                // ArgumentNullException for it.
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Null when the key was never set.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            lock (_Gate)
            {
                var path = FilePath();
                var values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null;
                return Task.FromResult(values != null && values.TryGetValue(key, out var value) ? value : null);
            }
        }

        public static void RemoveAll()
        {
            lock (_Gate)
            {
                if (File.Exists(FilePath()))
                    File.Delete(FilePath());
            }
        }
    }
}

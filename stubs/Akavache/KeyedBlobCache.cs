// Stand-in for Akavache's storage back ends: values kept as JSON under their keys, in memory or in one file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// Keeps each value as JSON under its key. With a file path the entries are read from that file
    /// when the cache is made and written back after every change, so they outlive the process.
    /// </summary>
    public class KeyedBlobCache : IBlobCache
    {
        private readonly object _Gate = new object();
        private readonly string _FilePath;
        private readonly Dictionary<string, string> _Entries;

        public KeyedBlobCache(string filePath = null)
        {
            _FilePath = filePath;
            _Entries = filePath != null && File.Exists(filePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(filePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public IObservable<T> GetObject<T>(string key)
        {
            string json;
            lock (_Gate)
            {
                if (!_Entries.TryGetValue(key, out json))
                    return Observable.Throw<T>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
            }

            try
            {
                return Observable.Return(JsonConvert.DeserializeObject<T>(json));
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        public IObservable<Unit> InsertObject<T>(string key, T value)
        {
            try
            {
                var json = JsonConvert.SerializeObject(value);
                lock (_Gate)
                {
                    _Entries[key] = json;
                    Save();
                }
                return Observable.Return(Unit.Default);
            }
            catch (Exception ex)
            {
                return Observable.Throw<Unit>(ex);
            }
        }

        public IObservable<Unit> InvalidateAll()
        {
            try
            {
                lock (_Gate)
                {
                    _Entries.Clear();
                    Save();
                }
                return Observable.Return(Unit.Default);
            }
            catch (Exception ex)
            {
                return Observable.Throw<Unit>(ex);
            }
        }

        // Called under _Gate. Writes a temporary file first so a crash never leaves half a file.
        private void Save()
        {
            if (_FilePath == null)
                return;

            Directory.CreateDirectory(Path.GetDirectoryName(_FilePath));
            var temporary = _FilePath + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(_Entries));
            File.Move(temporary, _FilePath, true);
        }
    }
}

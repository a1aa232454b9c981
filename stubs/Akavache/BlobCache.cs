// Stand-in for Akavache's BlobCache and Registrations: the app-wide caches, kept under the app's data folder.
using System;
using System.IO;

namespace Akavache
{
    /// <summary>
    /// The app-wide caches. UserAccount, LocalMachine and Secure are files under
    /// QUABEDEX_DATA_DIR (default: the user's local app data folder, QuabeDex), in a folder named for
    /// ApplicationName; Secure is a plain file here, with no encryption. InMemory lasts as long as
    /// the process.
    /// </summary>
    public static class BlobCache
    {
        private static readonly object _Gate = new object();
        private static IBlobCache _UserAccount;
        private static IBlobCache _LocalMachine;
        private static IBlobCache _Secure;
        private static IBlobCache _InMemory;

        /// <summary>
        /// Names the folder the persistent caches live in; set it before a cache is first used.
        /// </summary>
        public static string ApplicationName { get; set; } = "QuabeDex";

        public static IBlobCache UserAccount { get { EnsureInitialized(); return _UserAccount; } }

        public static IBlobCache LocalMachine { get { EnsureInitialized(); return _LocalMachine; } }

        public static IBlobCache Secure { get { EnsureInitialized(); return _Secure; } }

        public static IBlobCache InMemory { get { EnsureInitialized(); return _InMemory; } }

        /// <summary>
        /// Opens the caches for ApplicationName; later calls leave them as they are.
        /// </summary>
        public static void EnsureInitialized()
        {
            lock (_Gate)
            {
                if (_InMemory != null)
                    return;

                var folder = Path.Combine(DataFolder(), ApplicationName);
                _UserAccount = new KeyedBlobCache(Path.Combine(folder, "useraccount.json"));
                _LocalMachine = new KeyedBlobCache(Path.Combine(folder, "localmachine.json"));
                _Secure = new KeyedBlobCache(Path.Combine(folder, "secure.json"));
                _InMemory = new KeyedBlobCache();
            }
        }

        private static string DataFolder()
        {
            var configured = Environment.GetEnvironmentVariable("QUABEDEX_DATA_DIR");
            return string.IsNullOrWhiteSpace(configured)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "QuabeDex")
                : configured;
        }
    }

    public static class Registrations
    {
        /// <summary>
        /// Sets the application name the caches are stored under.
        /// </summary>
        public static void Start(string applicationName)
        {
            BlobCache.ApplicationName = applicationName;
        }
    }
}

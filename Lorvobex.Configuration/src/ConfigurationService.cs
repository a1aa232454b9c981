/*
 * Keeps the chosen API environment and a device identifier in Xamarin.Essentials preferences, and
 * maps an environment to a base address. UpdateApiEnvironment stores the enum name that
 * CurrentApiEnvironment parses back, and Production is returned when nothing is stored.
 */
using System;
using Xamarin.Essentials;

namespace Lorvobex.Configuration
{
    public class ConfigurationService : IConfigurationService
    {
        private const string API_ENVIRONMENT_KEY = "apiEnvironment";
        private const string API_ENDPOINT_DEV = "https://development.clinic.example";
        private const string API_ENDPOINT_PROD = "https://trans-api.clinic.example";
        private const string WEB_URL_PROD = "https://clinic.example";

        public Environment CurrentApiEnvironment()
        {
            Environment env;
            // If the stored text does not parse, TryParse leaves env at its default, the first
            // member, Development.
            Enum.TryParse(Preferences.Get(API_ENVIRONMENT_KEY, Environment.Production.ToString()), out env);
            return env;
        }

        public string GetApiEnvironment(Environment env, bool takeWebUrl = false)
        {
            switch (env)
            {
                case Environment.Development:
                    // QUABEDEX_API_URL_DEVELOPMENT points Development at another address (off the
                    // phone: this machine); unset, the address above is used.
                    return System.Environment.GetEnvironmentVariable("QUABEDEX_API_URL_DEVELOPMENT") ?? API_ENDPOINT_DEV;
                // Production and any other value land here, and takeWebUrl is only honoured on
                // this branch.
                default:
                    if (takeWebUrl)
                    {
                        return WEB_URL_PROD;
                    }
                    return API_ENDPOINT_PROD;
            }
        }

        public string GetDeviceId()
        {
            var deviceId = Preferences.Get("deviceId", string.Empty);
            // An empty or whitespace-only stored value is replaced, so the first call creates the
            // identifier and later calls return the same one.
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                deviceId = Guid.NewGuid().ToString();
                Preferences.Set("deviceId", deviceId);
            }
            return deviceId;
        }

        public void UpdateApiEnvironment(Environment env)
        {
            // Saves the enum name, such as "Development", under the key that CurrentApiEnvironment
            // reads.
            Preferences.Set(API_ENVIRONMENT_KEY, env.ToString());
        }
    }

    public enum Environment
    {
        Development,
        Production
    }
}

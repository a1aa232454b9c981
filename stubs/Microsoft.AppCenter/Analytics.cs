// Stand-in for Microsoft.AppCenter.Analytics: events are written to standard error while analytics is enabled.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        private static bool _Enabled = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            _Enabled = enabled;
            return Task.CompletedTask;
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (_Enabled)
                AppCenter.Log($"Analytics.TrackEvent {name}{AppCenter.Describe(properties)}");
        }
    }
}

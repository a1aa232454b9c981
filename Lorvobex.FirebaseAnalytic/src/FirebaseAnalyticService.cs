// Stand-in for the Firebase Analytics SDK, which is not to be had here: each event and screen is
// written to the app's log instead of being sent.
using System.Collections.Generic;
using System.Linq;
using Splat;

namespace Lorvobex.FirebaseAnalytic
{
    /// <summary>
    /// Logs each analytics event and screen through the Splat logger, one line each.
    /// </summary>
    public class FirebaseAnalyticService : IFirebaseAnalyticService, IEnableLogger
    {
        public void SendEvent(string eventName) => SendEvent(eventName, new Dictionary<string, string>());

        public void SendEvent(string eventName, string parameterName, string parameterValue) =>
            SendEvent(eventName, new Dictionary<string, string> { { parameterName, parameterValue } });

        public void SendEvent(string eventName, IDictionary<string, string> parameters)
        {
            this.Log().Info($"Analytics event {eventName}: {string.Join(", ", parameters.Select(x => $"{x.Key}={x.Value}"))}");
        }

        public void SendPage<T>(string pageName, T page)
        {
            this.Log().Info($"Analytics screen {pageName} ({page?.GetType().Name ?? typeof(T).Name})");
        }
    }
}

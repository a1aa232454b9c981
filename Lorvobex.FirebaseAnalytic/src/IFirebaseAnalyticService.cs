using System.Collections.Generic;

namespace Lorvobex.FirebaseAnalytic
{
    /// <summary>
    /// Reports screens shown and user actions to analytics.
    /// </summary>
    public interface IFirebaseAnalyticService
    {
        void SendEvent(string eventName);

        /// <summary>
        /// An event with one parameter.
        /// </summary>
        void SendEvent(string eventName, string parameterName, string parameterValue);

        void SendEvent(string eventName, IDictionary<string, string> parameters);

        /// <summary>
        /// Reports the screen shown under pageName, with the type of the page or screen model that
        /// shows it.
        /// </summary>
        void SendPage<T>(string pageName, T page);
    }
}

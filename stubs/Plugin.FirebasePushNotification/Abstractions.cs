// Stand-in for Plugin.FirebasePushNotification.Abstractions: the arguments of the token and notification events.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification.Abstractions
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    /// <summary>
    /// A notification's data payload, e.g. "type", "title", "body", "target_id", "url".
    /// </summary>
    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    /// <summary>
    /// The payload of a notification that the user tapped.
    /// </summary>
    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }
}

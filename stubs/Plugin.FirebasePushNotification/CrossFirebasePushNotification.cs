// Stand-in for Plugin.FirebasePushNotification's CrossFirebasePushNotification: Firebase messaging on the device, driven by the host.
using System;
using System.Collections.Generic;
using Plugin.FirebasePushNotification.Abstractions;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static PushNotificationImplementation Current { get; } = new PushNotificationImplementation();
    }

    /// <summary>
    /// The device's push token and the three events; the host plays Firebase through the Raise methods.
    /// </summary>
    public class PushNotificationImplementation
    {
        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;

        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;

        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        /// <summary>
        /// Empty until the host hands out a token.
        /// </summary>
        public string Token { get; private set; }

        /// <summary>
        /// Gives the device a new token and tells the listeners.
        /// </summary>
        public void RaiseTokenRefresh(string token)
        {
            Token = token;
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));
        }

        /// <summary>
        /// A notification with this data payload arrives.
        /// </summary>
        public void RaiseReceived(IDictionary<string, object> data)
        {
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
        }

        /// <summary>
        /// The user taps a notification with this data payload.
        /// </summary>
        public void RaiseOpened(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
        }
    }
}

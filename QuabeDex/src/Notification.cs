using System.Collections.Generic;

namespace QuabeDex
{
    /// <summary>
    /// The push notification state the app carries between the platform and the tab menu. It
    /// stands in namespace QuabeDex, not QuabeDex.Commons, because its users also import
    /// System.Reactive, whose Notification would make the short name ambiguous there.
    /// </summary>
    public static class Notification
    {
        /// <summary>
        /// The payload of the notification the app was opened from, set by the platform before the
        /// tab menu shows; the tab menu opens it once and clears it.
        /// </summary>
        public static IDictionary<string, object> Data { get; set; }

        /// <summary>
        /// Set when a notification arrives; the tab menu resets it when it next appears.
        /// </summary>
        public static bool IsAnyNewNotification { get; set; }
    }
}

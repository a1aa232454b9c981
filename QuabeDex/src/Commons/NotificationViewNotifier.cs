using System;

namespace QuabeDex.Commons
{
    /// <summary>
    /// App-wide signal to the tab menu that a new notification arrived; while the tab menu is shown
    /// it ends any loading overlay when this is raised.
    /// </summary>
    public static class NotificationViewNotifier
    {
        public static event EventHandler ShowNewNotificationBadge;
    }
}

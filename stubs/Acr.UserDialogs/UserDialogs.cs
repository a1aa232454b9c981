// Stand-in for Acr.UserDialogs' UserDialogs: dialogs are kept for the host's screen instead of drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Instance is what the app calls. The host learns of each dialog through Shown as it comes, and
    /// prints Open (the dialogs still shown, oldest first) with its screen; its user closes an alert
    /// with Dismiss.
    /// </summary>
    public class UserDialogs : IUserDialogs
    {
        static readonly List<UserDialog> _Open = new List<UserDialog>();

        public static IUserDialogs Instance { get; } = new UserDialogs();

        public static event EventHandler<UserDialog> Shown;

        public static IReadOnlyList<UserDialog> Open
        {
            get
            {
                lock (_Open)
                    return _Open.ToArray();
            }
        }

        public void ShowLoading(string title = null)
        {
            HideLoading();
            Show(new UserDialog(UserDialogKind.Loading, title, null, null, null));
        }

        public void HideLoading()
        {
            foreach (var loading in Open.Where(x => x.Kind == UserDialogKind.Loading))
                Close(loading);
        }

        public IDisposable Toast(string message, TimeSpan? dismissTimer = null)
        {
            var toast = Show(new UserDialog(UserDialogKind.Toast, null, message, null, dismissTimer ?? TimeSpan.FromSeconds(3)));
            Task.Delay(toast.Duration.Value).ContinueWith(_ => Close(toast));
            return toast;
        }

        public IDisposable Alert(string message, string title = null, string okText = null) =>
            Show(new UserDialog(UserDialogKind.Alert, title, message, okText ?? "OK", null));

        static UserDialog Show(UserDialog dialog)
        {
            lock (_Open)
                _Open.Add(dialog);
            Shown?.Invoke(null, dialog);
            return dialog;
        }

        internal static bool IsOpen(UserDialog dialog)
        {
            lock (_Open)
                return _Open.Contains(dialog);
        }

        internal static void Close(UserDialog dialog)
        {
            lock (_Open)
                _Open.Remove(dialog);
        }
    }
}

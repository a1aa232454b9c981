// Stand-in for what Acr.UserDialogs draws on the phone: one shown dialog, as the host's screen prints it.
using System;

namespace Acr.UserDialogs
{
    public enum UserDialogKind
    {
        Loading,
        Toast,
        Alert
    }

    /// <summary>
    /// A shown loading box, toast or alert. It stays in UserDialogs.Open until it is closed: by the
    /// app (HideLoading, disposing it), by its timer (a toast), or by the host's user (Dismiss, the
    /// OK button of an alert).
    /// </summary>
    public class UserDialog : IDisposable
    {
        internal UserDialog(UserDialogKind kind, string title, string message, string okText, TimeSpan? duration)
        {
            Kind = kind;
            Title = title;
            Message = message;
            OkText = okText;
            Duration = duration;
        }

        public UserDialogKind Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public string OkText { get; }
        public TimeSpan? Duration { get; }
        public bool IsOpen => UserDialogs.IsOpen(this);

        public void Dismiss() => UserDialogs.Close(this);

        void IDisposable.Dispose() => Dismiss();

        public override string ToString() =>
            $"[{Kind}] {Title}{(string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Message) ? "" : ": ")}{Message}{(OkText == null ? "" : $" ({OkText})")}";
    }
}

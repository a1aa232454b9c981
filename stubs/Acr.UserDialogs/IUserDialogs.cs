// Stand-in for Acr.UserDialogs' IUserDialogs: the loading, toast and alert calls the app makes.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        /// <summary>Shows the loading box (one at a time: a new one replaces the shown one).</summary>
        void ShowLoading(string title = null);

        void HideLoading();

        /// <summary>Shows a message that closes by itself after the time given (3 seconds by default).</summary>
        IDisposable Toast(string message, TimeSpan? dismissTimer = null);

        /// <summary>Shows a message that stays until the user closes it with its OK button.</summary>
        IDisposable Alert(string message, string title = null, string okText = null);
    }
}

// Stand-in for Rg.Plugins.Popup's PopupNavigation: a real popup stack that sends Appearing and Disappearing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Keeps the shown popups in order. A pushed popup gets the application as its parent (so the
    /// app's resources reach it) and is sent Appearing; a popped or removed one leaves the stack
    /// first and is then sent Disappearing. The work runs on the main thread; a failure (pushing a
    /// shown popup, popping an empty stack, removing a popup that is not shown) faults the task.
    /// </summary>
    public class PopupNavigation : IPopupNavigation
    {
        static readonly Lazy<IPopupNavigation> _Instance = new Lazy<IPopupNavigation>(() => new PopupNavigation());

        public static IPopupNavigation Instance => _Instance.Value;

        readonly List<PopupPage> _Stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _Stack.AsReadOnly();

        public event EventHandler<PopupPage> Pushed;
        public event EventHandler<PopupPage> Popped;

        public Task PushAsync(PopupPage page, bool animate = true) => OnMainThread(() =>
        {
            if (_Stack.Contains(page))
                throw new InvalidOperationException("The popup is shown already.");
            _Stack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            Pushed?.Invoke(this, page);
        });

        public Task PopAsync(bool animate = true) => OnMainThread(() =>
        {
            if (_Stack.Count == 0)
                throw new InvalidOperationException("No popup is shown.");
            Remove(_Stack[_Stack.Count - 1]);
        });

        public Task PopAllAsync(bool animate = true) => OnMainThread(() =>
        {
            while (_Stack.Count > 0)
                Remove(_Stack[_Stack.Count - 1]);
        });

        public Task RemovePageAsync(PopupPage page, bool animate = true) => OnMainThread(() =>
        {
            if (!_Stack.Contains(page))
                throw new InvalidOperationException("The popup is not shown.");
            Remove(page);
        });

        void Remove(PopupPage page)
        {
            _Stack.Remove(page);
            page.SendDisappearing();
            page.Parent = null;
            Popped?.Invoke(this, page);
        }

        static Task OnMainThread(Action action)
        {
            bool invokeRequired;
            try
            {
                invokeRequired = Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                // No platform is set up (a unit test): the caller's thread is the only one.
                invokeRequired = false;
            }
            if (invokeRequired)
                return Device.InvokeOnMainThreadAsync(action);
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception exception)
            {
                return Task.FromException(exception);
            }
        }
    }
}

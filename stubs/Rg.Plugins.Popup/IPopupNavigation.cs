// Stand-in for Rg.Plugins.Popup's IPopupNavigation: the popup stack as the app calls it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>The shown popups, the top one last.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        /// <summary>Raised after a popup is shown, and after one is closed, for the host's screen.</summary>
        event EventHandler<PopupPage> Pushed;
        event EventHandler<PopupPage> Popped;

        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

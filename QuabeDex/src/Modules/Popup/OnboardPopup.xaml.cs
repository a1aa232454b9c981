/*
 * Code-behind for an onboarding popup that closes itself when its background is tapped or its
 * close button is clicked, setting Constant.HideOnboarding to true first in both cases.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using QuabeDex.Common;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardPopup : PopupPage
    {
        public OnboardPopup()
        {
            InitializeComponent();

            // FromEvent adapts the EventHandler into an observable of EventArgs, and Do sets the
            // flag before SelectMany starts PopAsync for each tap.
            Observable.FromEvent<EventHandler, EventArgs>(h => (s, e) => h(e),
                                                          h => BgPopup.Tapped += h,
                                                          h => BgPopup.Tapped -= h)
                   .Do(_ => Constant.HideOnboarding = true)
                   .SelectMany(_ => PopupNavigation.Instance.PopAsync().ToObservable())
                   .Subscribe();

            // Same pipeline for the close button, so either way of closing leaves the same flag
            // set.
            Observable.FromEvent<EventHandler, EventArgs>(h => (s, e) => h(e),
                                                          h => CloseButton.Clicked += h,
                                                          h => CloseButton.Clicked -= h)
                       .Do(_ => Constant.HideOnboarding = true)
                       .SelectMany(_ => PopupNavigation.Instance.PopAsync().ToObservable())
                       .Subscribe();
        }
    }
}

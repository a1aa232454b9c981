/*
 * Base view model for popups: it holds a popup stack service and offers a command that closes the
 * top popup, logging any failure.
 */
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using Lorvobex.FirebaseAnalytic;
using Splat;
using System;

namespace QuabeDex.Modules
{
    public class BasePopupViewModel : Lorvobex.ViewBaseModule.BaseViewModel, IPopupPageViewModel
    {
        protected IPopupViewStackService PopupViewStackService { get; }

        public BasePopupViewModel(IPopupViewStackService popupViewStackService = null
                                                    , IViewStackService viewStackService = null
                                                    , IFirebaseAnalyticService firebaseAnalyticService = null
                                                    , string title = null) : base(viewStackService, firebaseAnalyticService, title)
        {
            // A null argument falls back to the service registered in Splat's Locator.
            PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();

            ClosePopup = ReactiveCommand.CreateFromObservable(() => PopupViewStackService.PopPopup());
            // Failures of PopPopup are logged at error level instead of reaching ReactiveUI's
            // default exception handler.
            ClosePopup.ThrownExceptions
                      .Do(ex => LogHost.Log(this).Write(ex, VmName + "/ClosePopup", Splat.LogLevel.Error))
                      .Subscribe();
        }

        public ReactiveCommand<Unit, Unit> ClosePopup { get; }
    }
}

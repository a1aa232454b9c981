/*
 * Connects a popup page to app-wide loading and message interactions while it is active. Starting
 * a load shows a loading indicator and finishing hides it. A failure or a message hides the
 * indicator, shows an alert and returns the alert's result as the interaction's output. Each
 * handler is registered on activation and tied to the activation disposable, so it lasts only
 * while the page is active.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using Acr.UserDialogs;
using QuabeDex.Resx;
using Lorvobex.Common;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Popup
{
    public partial class ResendEmailPopup : Lorvobex.ReactivePopup.ReactivePopupPage<ResendEmailViewModel>
    {
        public ResendEmailPopup()
        {
            this.InitializeComponent();

            // DisposeWith ties each registration to this activation, so the handler is removed
            // when the page deactivates.
            this.WhenActivated(disposable =>
            {
                Interactions.LoadingDataStarted.RegisterHandler(arg =>
                {
                    UserDialogs.Instance.ShowLoading();
                    arg.SetOutput(Unit.Default);
                }).DisposeWith(disposable);
                Interactions.LoadingDataFinished.RegisterHandler(arg =>
                {
                    UserDialogs.Instance.HideLoading();
                    // Finishing outputs an AlertEventArgs built with false, the same type the
                    // failure and message handlers set, but no dialog is shown.
                    arg.SetOutput(new AlertEventArgs(false));
                }).DisposeWith(disposable);
                Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                {
                    UserDialogs.Instance.HideLoading();
                    AlertEventArgs args = null;
                    // An ApiException shows its own message with an OK button. Any other input is
                    // shown as given with a retry button, and the alert's result comes back in
                    // args.
                    if (arg.Input is ApiException apiException)
                    {
                        args = await AlertPopup.Instance.ShowErrorAsync("", apiException.Message, "OK");
                    }
                    else
                    {
                        args = await AlertPopup.Instance.ShowErrorAsync("", arg.Input, AppResources.RETRY_ALL_CAPS);
                    }

                    arg.SetOutput(args);

                }).DisposeWith(disposable);
                Interactions.ShowMessage.RegisterHandler(async arg =>
                {
                    // Any loading indicator is hidden before the alert is shown.
                    UserDialogs.Instance.HideLoading();
                    AlertEventArgs alertEventArgs =
                        await AlertPopup.Instance.ShowAlertAsync("", arg.Input.Message, "OK");
                    arg.SetOutput(alertEventArgs);
                }).DisposeWith(disposable);
            }, null);
        }
    }
}

/*
 * Connects a change-password form to its view model while the view is active. It registers
 * handlers that show a loading indicator, an error popup or a success alert when the view model
 * raises the matching interaction. It binds the three password entries two-way, and each entry's
 * error flag and message one-way. A mismatch error is shown on whichever new-password entry has
 * focus. All handlers, bindings and subscriptions are disposed when the view deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using Humanizer;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using ReactiveUI;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Lorvobex.ViewBaseModule;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordView : BaseContentView<ChangePasswordViewModel>
    {
        public ChangePasswordView()
        {
            InitializeComponent();

            // Registrations are made on each activation and disposed on deactivation, so handlers
            // do not pile up when the view is shown again.
            this.WhenActivated(disposable =>
            {
                Interactions.LoadingDataStarted.RegisterHandler(interaction =>
                {
                    // Output is set at once, so the caller's Handle completes without waiting for
                    // the loading indicator.
                    interaction.SetOutput(Unit.Default);
                    UserDialogs.Instance.ShowLoading();
                }).DisposeWith(disposable);

                // The loading indicator is hidden before the popup appears; output is set only
                // after the popup is answered, so the caller waits for the user.
                Interactions.LoadingDataFailed.RegisterHandler(async interaction =>
                {
                    UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowErrorAsync(interaction.Input);
                    interaction.SetOutput(result);
                }).DisposeWith(disposable);

                Interactions.ShowMessage.RegisterHandler(async interaction =>
                {
                    UserDialogs.Instance.HideLoading();
                    // Title comes from resources and the message from the interaction input, with
                    // a single OK button.
                    var result = await AlertPopup.Instance.ShowAlertAsync(AppResources.CHANGE_PASSWORD_SUCCESS_TITLE_CAPS, interaction.Input.Message,
                        "OK");
                    interaction.SetOutput(result);
                }).DisposeWith(disposable);
                
                this.Bind(ViewModel, v => v.OldPassword, v => v.CurrentPasswordEntry.Text)
                    .DisposeWith(disposable);
                
                // The error is a tuple: Item1 is the flag and Item2 the message, the same elements
                // read below by name as isError and message.
                this.OneWayBind(ViewModel, vm => vm.OldPasswordError.Item1, v => v.CurrentPasswordEntry.IsErrorMessageShown).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.OldPasswordError.Item2, v => v.CurrentPasswordEntry.ErrorMessage).DisposeWith(disposable);
                
                this.Bind(ViewModel, v => v.NewPassword, v => v.NewPasswordEntry.Text)
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel, vm => vm.NewPasswordError.Item1, v => v.NewPasswordEntry.IsErrorMessageShown).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.NewPasswordError.Item2, v => v.NewPasswordEntry.ErrorMessage).DisposeWith(disposable);
                
                this.Bind(ViewModel, v => v.ConfirmNewPassword, v => v.NewConfirmPasswordEntry.Text)
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel, vm => vm.ConfirmNewPasswordError.Item1, v => v.NewConfirmPasswordEntry.IsErrorMessageShown).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.ConfirmNewPasswordError.Item2, v => v.NewConfirmPasswordEntry.ErrorMessage).DisposeWith(disposable);

                // Throttle keeps only the last value of a burst arriving within 10 ms and emits
                // off the UI thread, so ObserveOn brings the entry updates back to the main
                // thread.
                this.ViewModel.IsCombinedNewPasswordError
                    .Throttle(TimeSpan.FromMilliseconds(10))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(isCombinedPasswordError =>
                    {
                        // Clearing a mismatch puts back each entry's own error from
                        // NewPasswordError and ConfirmNewPasswordError.
                        if (!isCombinedPasswordError)
                        {
                            NewPasswordEntry.ErrorMessage = ViewModel.NewPasswordError.message;
                            NewPasswordEntry.IsErrorMessageShown = ViewModel.NewPasswordError.isError;
                            NewConfirmPasswordEntry.ErrorMessage = ViewModel.ConfirmNewPasswordError.message;
                            NewConfirmPasswordEntry.IsErrorMessageShown = ViewModel.ConfirmNewPasswordError.isError;
                            
                            return;
                        }

                        // The mismatch message goes only to the focused entry; if neither
                        // new-password entry has focus, nothing changes here.
                        if (NewPasswordEntry.IsFocused)
                        {
                            NewPasswordEntry.ErrorMessage = AppResources.PASSWORD_NOT_SAME_WITH_CONFIRM_PASSWORD;
                            NewPasswordEntry.IsErrorMessageShown = true;                  
                        }
                        else if (NewConfirmPasswordEntry.IsFocused)
                        {
                            NewConfirmPasswordEntry.ErrorMessage =
                                AppResources.PASSWORD_NOT_SAME_WITH_CONFIRM_PASSWORD;
                            NewConfirmPasswordEntry.IsErrorMessageShown = true;
                        }
                    })
                    .Subscribe()
                    .DisposeWith(disposable);
                
                // Tapping the button executes ChangePassword, and the button's enabled state
                // follows the command's ability to execute.
                this.BindCommand(ViewModel, vm => vm.ChangePassword, v => v.ChangePasswordButton)
                        .DisposeWith(disposable);
            });
        }
    }
}

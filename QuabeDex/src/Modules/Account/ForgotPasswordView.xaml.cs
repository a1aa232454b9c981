/*
 * Forgot-password screen that, while active, handles its view model's loading, failure and message
 * interactions with a spinner and popups, binds the email field and the submit and close commands,
 * and flips the email entry's error display from the validity stream. Interaction handlers and the
 * validity subscription are tied to the activation disposable and released on deactivation. The
 * hardware back button runs the same command as the close button.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using ReactiveUI;
using Lorvobex.ViewBaseModule;

using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

namespace QuabeDex.Modules.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordView : BaseContentView<ForgotPasswordViewModel>
    {
        public ForgotPasswordView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                Interactions.LoadingDataStarted.RegisterHandler(interaction =>
                {
                    UserDialogs.Instance.ShowLoading();
                    // Setting an output marks the interaction handled, so the view model's
                    // awaiting call can continue.
                    interaction.SetOutput(System.Reactive.Unit.Default);
                }).DisposeWith(disposable);

                Interactions.LoadingDataFailed.RegisterHandler(async interaction =>
                {
                    // Hides the spinner shown on load start before the error popup opens.
                    UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowErrorAsync(interaction.Input);
                    interaction.SetOutput(result);
                }).DisposeWith(disposable);

                Interactions.ShowMessage.RegisterHandler(async interaction =>
                {
                    UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowAlertAsync(AppResources.PASSWORD_CONFIRM, interaction.Input.Message, "OK", false, null);
                    interaction.SetOutput(result);
                }).DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.Email, v => v.MailEntry.Text);

                this.BindCommand(ViewModel, vm => vm.SubmitForgotPassword, v => v.SubmitButton);
                this.BindCommand(ViewModel, vm => vm.GoBackModal, v => v.CloseButton);

                ViewModel.IsEmailValid.DistinctUntilChanged().Subscribe(isValid =>
                {
                    // Error text appears only for invalid input; repeated equal values are skipped
                    // upstream.
                    MailEntry.IsErrorMessageShown = !isValid;
                }).DisposeWith(disposable);
            });
        }

        protected override bool OnBackButtonPressed()
        {
            Observable.Return(Unit.Default).InvokeCommand(ViewModel.GoBackModal);
            // Returning true suppresses the default back navigation, leaving closing to
            // GoBackModal.
            return true;
        }
    }
}

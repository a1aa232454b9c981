/*
 * Drives a password-reset form: the Email property feeds a validity stream that enables
 * SubmitForgotPassword, which sends the current email to the authentication service. The returned
 * string is shown as an alert, then GoBackModal runs on the main thread; errors go to
 * LoadingDataFailed and the log.
 */
using QuabeDex.Resx;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using RxNavigation;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Lorvobex.Validations;

namespace QuabeDex.Modules.Account
{
    public class ForgotPasswordViewModel : BaseViewModel
    {
        private readonly IAuthenticationService _AccountService;

        public ForgotPasswordViewModel(IAuthenticationService accountService = null, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "Forgot Password")
        {
            // Falls back to the Splat locator when no service is passed in.
            _AccountService = accountService ?? Locator.Current.GetService<IAuthenticationService>();

            IsEmailValid = this.WhenAnyValue(x => x.Email).Select(email => ValidationHelper.IsEmailValid(email));

            SubmitForgotPassword = ReactiveCommand.CreateFromObservable(
            () => { Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe(); return _AccountService.ForgotPassword(_Email); }, IsEmailValid);

            // An empty or whitespace result shows the default sent message, and any other text is
            // shown as is. GoBackModal runs only after the alert handler produces its output.
            SubmitForgotPassword.SelectMany(x => Interactions.ShowMessage.Handle(new AlertInfo(string.IsNullOrWhiteSpace(x) ? AppResources.FORGOT_PASSWORD_EMAIL_SENDED : x)))
                             .Select(x => Unit.Default).ObserveOn(RxApp.MainThreadScheduler).InvokeCommand(GoBackModal);

            // Without this subscription, a failing ForgotPassword call would reach ReactiveUI's
            // default exception handler.
            SubmitForgotPassword.ThrownExceptions.Subscribe(ex =>
            {
                Interactions.LoadingDataFailed.Handle(ex).Subscribe();
                this.Log().Write(ex, "ForgotPasswordViewModel/SubmitForgotPassword", Splat.LogLevel.Error);
            });
        }

        public ReactiveCommand<Unit, string> SubmitForgotPassword { get; }

        public IObservable<bool> IsEmailValid;

        private string _Email;
        public string Email { get => _Email; set => this.RaiseAndSetIfChanged(ref _Email, value); }
    }
}

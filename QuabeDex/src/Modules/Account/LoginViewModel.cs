/*
 * Drives the login screen: it validates email and password as they are typed, runs email, Facebook
 * or Google sign-in, and opens the forgot-password and registration modals. Email and password
 * validation each set an error message and flag, and their combined result enables the email login
 * command. Each login command starts the shared loading indicator before calling the
 * authentication service. Failures are logged and reported through the loading interactions.
 * Successful email sign-in goes through SaveLoginAndFinishLoading(User), which stores the user,
 * registers the push token and closes all modals, while social sign-ins only end the loading
 * state.
 */
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using QuabeDex.Services.Profiles;
using QuabeDex.Services.PushNotifications;
using Plugin.FirebasePushNotification;
using Lorvobex.AuthenticationService.Models;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.Common;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ServiceBaseModule;
using Lorvobex.Validations;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace QuabeDex.Modules.Account
{
    public class LoginViewModel : BaseViewModel
    {
        #region Private Fields

        private readonly IAuthenticationService _AuthService;
        private readonly IProfileService _ProfileService;
        private readonly IPushNotificationService _PushNotificationService;
        private readonly IPopupViewStackService _PopupViewStackService;
        private string _Email;
        private string _Password;
        private string _EmailErrorMessage;
        private bool _IsEmailError;
        private string _PasswordErrorMessage;
        private bool _IsPasswordError;

        #endregion

        #region Constructor

        /// <summary>
        /// Every dependency is optional; a null argument falls back to the Splat locator, so
        /// callers can inject substitutes or rely on registered services.
        /// </summary>
        public LoginViewModel(
            IAuthenticationService authService = null,
            IProfileService profileService = null,
            IPushNotificationService pushNotificationService = null,
            IViewStackService viewStackService = null,
            IPopupViewStackService popupViewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, $"Login")
        {
            _AuthService = authService ?? Locator.Current.GetService<IAuthenticationService>();
            _ProfileService = profileService ?? Locator.Current.GetService<IProfileService>();
            _PushNotificationService = pushNotificationService ?? Locator.Current.GetService<IPushNotificationService>();
            _PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();

            // WhenAnyValue emits the current Email at subscription and again on every change, so
            // the error properties are set as soon as canLogin is subscribed, even before the user
            // types.
            IObservable<bool> emailValid = this.WhenAnyValue(x => x.Email).Select(email =>
            {
                if (string.IsNullOrWhiteSpace(email))
                {
                    EmailErrorMessage = AppResources.INSERT_EMAIL;
                    IsEmailError = true;
                }
                else if (!email.IsEmailValid())
                {
                    EmailErrorMessage = AppResources.INSERT_VALID_EMAIL;
                    IsEmailError = true;
                }
                else
                {
                    IsEmailError = false;
                    EmailErrorMessage = string.Empty;
                }
                // Reads the backing field just set by the branch above, so the returned validity
                // always matches the displayed error flag.
                return !_IsEmailError;
            });

            IObservable<bool> passwordValid = this.WhenAnyValue(x => x.Password).Select(password =>
            {
                if (string.IsNullOrWhiteSpace(password))
                {
                    PasswordErrorMessage = AppResources.INSERT_PASSWORD;
                    IsPasswordError = true;
                }
                else if (password.Length < 6)
                {
                    PasswordErrorMessage = AppResources.INSERT_PASSWORD_MORE_THAN_5_CHARS;
                    IsPasswordError = true;
                }
                else
                {
                    PasswordErrorMessage = string.Empty;
                    IsPasswordError = false;
                }
                return !_IsPasswordError;
            });

            // CombineLatest emits only after both sources have emitted once, then re-evaluates on
            // any change; with both fields empty at start, the result is false and LoginCommand
            // starts disabled.
            IObservable<bool> canLogin = emailValid.CombineLatest(passwordValid, (isEmailValid, isPasswordValid) => isEmailValid && isPasswordValid);

            // Facebook and Google logins have no canExecute condition, since they need neither
            // field.
            LoginFacebookCommand = ReactiveCommand.CreateFromObservable((Unit arg) =>
            {
                // Interaction handles are cold, so Subscribe is what actually triggers the loading
                // handler; its result is ignored.
                Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                return _AuthService.FacebookLogin();
            });

            // A failed social login is logged under the view model name and the loading state
            // switches to failure.
            LoginFacebookCommand.ThrownExceptions.Subscribe(exc =>
            {
                this.Log().Write(exc, $"{VmName}/LoginFacebookCommand", LogLevel.Error);
                Interactions.LoadingDataFailed.Handle(exc).Subscribe();
            });

            // The command yields an Account, so this binds to the Account overload, which only
            // ends loading.
            LoginFacebookCommand.Subscribe(SaveLoginAndFinishLoading);

            LoginGoogleCommand = ReactiveCommand.CreateFromObservable((Unit arg) =>
            {
                Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                return _AuthService.GoogleLogin();
            });

            LoginGoogleCommand.ThrownExceptions.Subscribe(exc =>
            {
                this.Log().Write(exc, $"{VmName}/LoginGoogleCommand", LogLevel.Error);
                Interactions.LoadingDataFailed.Handle(exc).Subscribe();
            });

            LoginGoogleCommand.Subscribe(SaveLoginAndFinishLoading);

            LoginCommand = ReactiveCommand.CreateFromObservable((Unit arg) =>
            {
                //Log Event Analytic
                FirebaseAnalyticService.SendEvent("login", "email", Email);
                Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                return _AuthService.Login(Email, Password);
            }, canLogin);

            // SelectMany turns each exception into a follow-up observable, so the popup or failure
            // interaction runs inside this single subscription.
            LoginCommand.ThrownExceptions.SelectMany(exception =>
            {
                this.Log().Write(exception, $"{VmName}/LoginCommand", LogLevel.Error);

                if (exception is ApiException apiException)
                {
                    // Alert code 101 is handled apart from other errors. Loading is marked
                    // finished rather than failed, and a ResendEmailViewModel built from the email
                    // and the server's message is pushed as a popup.
                    if (apiException.Alert?.Code == 101)
                    {
                        var viewModel = new ResendEmailViewModel(Email, apiException.Alert.Message);
                        Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe();

                        return _PopupViewStackService.PushPopup(viewModel);
                    }
                }

                // Other errors report a failure; the interaction result is mapped to Unit so both
                // branches return the same type.
                return Interactions.LoadingDataFailed.Handle(exception).Select(v => Unit.Default);
            }).Subscribe();

            // Successful email login yields a User and takes the full save, token and
            // modal-closing path.
            LoginCommand.Subscribe(SaveLoginAndFinishLoading);

            ForgotPasswordCommand = ReactiveCommand.CreateFromObservable(() =>
            {
                // Each execution pushes a fresh ForgotPasswordViewModel as a modal.
                return ViewStackService.PushModal(new Account.ForgotPasswordViewModel());
            });

            RegisterCommand = ReactiveCommand.CreateFromObservable(() =>
            {
                return ViewStackService.PushModal(new Account.RegisterViewModel());
            });

            // Registration errors are only logged; no loading interaction is involved because this
            // command never started one.
            RegisterCommand.ThrownExceptions.Do(ex =>
            {
                this.Log().Write(ex, $"{VmName}/RegisterCommand", LogLevel.Error);
            }).Subscribe();
        }
        #endregion

        #region Private Method

        /// <summary>
        /// The account value is ignored; only the loading indicator is ended, with no saving or
        /// modal closing.
        /// </summary>
        private void SaveLoginAndFinishLoading(Lorvobex.ServiceBaseModule.Account account)
        {
            Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe();
        }

        /// <summary>
        /// Stores the signed-in user, then registers this device's push token when one exists, then
        /// shows the welcome alert or ends loading, and finally closes every modal on the main
        /// thread. A failed token registration is swallowed and replaced with an empty User, so a
        /// push problem never blocks sign-in; a failure in SaveUser or in the alert is logged and
        /// reported through LoadingDataFailed, and no modal is closed.
        /// </summary>
        private void SaveLoginAndFinishLoading(User user)
        {
            _ProfileService.SaveUser(user)
                .SelectMany(v => string.IsNullOrWhiteSpace(CrossFirebasePushNotification.Current.Token) ? Observable.Return(new User())
                : _PushNotificationService.RegisterToken(CrossFirebasePushNotification.Current.Token).Catch(Observable.Return(new User()))).SelectMany(_ =>
                {
                    // For a first login the welcome alert uses the user's register message and the
                    // congrats icon; otherwise this branch just ends loading.
                    return user.IsFirstLogin ? Interactions.ShowMessage.Handle(new AlertInfo(AppResources.REGISTER_SUCCESS_TITLE,
                        user.MessageCollectionPoint.Register, imageName: "ic_congrats"))
                    : Interactions.LoadingDataFinished.Handle(Unit.Default);
                }).Select(x => Unit.Default)
                .Catch((Exception ex) =>
                {
                    // Because Catch returns an empty sequence, no value reaches InvokeCommand, so
                    // DestroyAllModal is skipped on error.
                    this.Log().Write(ex, $"{VmName}/SaveLoginAndFinishLoading", LogLevel.Error);
                    Interactions.LoadingDataFailed.Handle(ex).Subscribe();
                    return Observable.Empty<Unit>();
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .InvokeCommand(DestroyAllModal);
        }

        #endregion Private Method

        #region Public Properties

        /// <summary>
        /// Executions emit an Account, which goes to the Account overload.
        /// </summary>
        public ReactiveCommand<Unit, Lorvobex.ServiceBaseModule.Account> LoginFacebookCommand { get; }

        public ReactiveCommand<Unit, Lorvobex.ServiceBaseModule.Account> LoginGoogleCommand { get; }

        /// <summary>
        /// Enabled only while canLogin is true.
        /// </summary>
        public ReactiveCommand<Unit, User> LoginCommand { get; }

        public ReactiveCommand<Unit, Unit> ForgotPasswordCommand { get; }

        public ReactiveCommand<Unit, Unit> RegisterCommand { get; }

        /// <summary>
        /// Each change re-runs the email validation built in the constructor.
        /// </summary>
        public string Email { get => _Email; set => this.RaiseAndSetIfChanged(ref _Email, value); }

        /// <summary>
        /// Each change re-runs the password validation, including the six-character minimum.
        /// </summary>
        public string Password { get => _Password; set => this.RaiseAndSetIfChanged(ref _Password, value); }

        /// <summary>
        /// Set by the email validation to one of two resource messages, or to an empty string when
        /// the email is valid.
        /// </summary>
        public string EmailErrorMessage { get => _EmailErrorMessage; set => this.RaiseAndSetIfChanged(ref _EmailErrorMessage, value); }

        /// <summary>
        /// Also read directly through its field by the email validation to produce its result.
        /// </summary>
        public bool IsEmailError { get => _IsEmailError; set => this.RaiseAndSetIfChanged(ref _IsEmailError, value); }

        public string PasswordErrorMessage { get => _PasswordErrorMessage; set => this.RaiseAndSetIfChanged(ref _PasswordErrorMessage, value); }

        /// <summary>
        /// Also read through its field to decide password validity.
        /// </summary>
        public bool IsPasswordError { get => _IsPasswordError; set => this.RaiseAndSetIfChanged(ref _IsPasswordError, value); }

        #endregion Public Properties
    }
}

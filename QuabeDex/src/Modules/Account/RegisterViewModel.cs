using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using Lorvobex.AuthenticationService.Services;
using RxNavigation;
using Lorvobex.ViewBaseModule;
using QuabeDex.Resx;
using Lorvobex.Validations;
using ReactiveUI.Fody.Helpers;
using Lorvobex.FirebaseAnalytic;
using RxNavigation.XamForms.PopupNavigation;
using QuabeDex.Modules.Popup;

namespace QuabeDex.Modules.Account
{
    /// <summary>
    /// Registration form state. Submit is enabled only when both names are non-blank, the e-mail is
    /// valid, both passwords are valid and equal, and the terms box is ticked.
    /// </summary>
    public class RegisterViewModel : BaseViewModel
    {
        readonly ObservableAsPropertyHelper<bool> _IsFirstNameError;
        readonly ObservableAsPropertyHelper<bool> _IsLastNameError;
        readonly ObservableAsPropertyHelper<(bool isError, string Error)> _EmailError;
        readonly ObservableAsPropertyHelper<(bool isError, string Error)> _PasswordError;
        readonly ObservableAsPropertyHelper<(bool isError, string Error)> _ConfirmPasswordError;

        public IObservable<bool> IsCombinedPasswordError;


        readonly IAuthenticationService _AuthService;
        readonly IPopupViewStackService _PopupViewStackService;
        readonly InputReferralViewModel _InputReferralViewModel;


        public ReactiveCommand<Unit, Unit> PreRegisterCommand;
        public ReactiveCommand<Unit, string> RegisterCommand;
        public ReactiveCommand<Unit, Unit> LoginCommand;
        public ReactiveCommand<Unit, Unit> TermsConditionsCommand;
        public ReactiveCommand<Unit, Unit> CheckBoxCommand;

        [Reactive] public string FirstName { get; set; }
        public bool IsFirstNameError => _IsFirstNameError.Value;

        [Reactive] public string LastName { get; set; }
        public bool IsLastNameError => _IsLastNameError.Value;

        [Reactive] public string Email { get; set; }
        public (bool isError, string Error) EmailError => _EmailError.Value;

        [Reactive] public string Password { get; set; }
        public (bool isError, string Error) PasswordError => _PasswordError.Value;

        [Reactive] public string ConfirmPassword { get; set; }
        public (bool isError, string Error) ConfirmPasswordError => _ConfirmPasswordError.Value;

        [Reactive] public bool IsSubscribeNewsletter { get; set; }

        [Reactive] public bool IsAcceptTermsConditions { get; set; }

        public RegisterViewModel(IAuthenticationService authService = null,
                                 IViewStackService viewStackService = null,
                                 IFirebaseAnalyticService firebaseAnalyticService = null,
                                 IPopupViewStackService popupViewStackService = null)
            : base(viewStackService, firebaseAnalyticService, "Register")
        {
            _AuthService = authService ?? Splat.Locator.Current.GetService<IAuthenticationService>();
            _PopupViewStackService = popupViewStackService ?? Splat.Locator.Current.GetService<IPopupViewStackService>();
            _InputReferralViewModel = new InputReferralViewModel();

            // Validity is re-evaluated on every change; a null or whitespace-only name counts as
            // an error.
            var isFirstNameError = this.WhenAnyValue(x => x.FirstName)
                                           .Select(x => string.IsNullOrWhiteSpace(x));
            _IsFirstNameError = isFirstNameError.ToProperty(this, nameof(IsFirstNameError));


            var isLastNameError = this.WhenAnyValue(x => x.LastName)
                                          .Select(x => string.IsNullOrWhiteSpace(x));
            _IsLastNameError = isLastNameError.ToProperty(this, nameof(IsLastNameError));

            var isEmailError = this.WhenAnyValue(x => x.Email)
                                   .Select(x => !string.IsNullOrWhiteSpace(x) ? ValidationHelper.IsEmailValid(x) ? (false, string.Empty) : (true, AppResources.INSERT_VALID_EMAIL) : (true, AppResources.INSERT_EMAIL));
            _EmailError = isEmailError.ToProperty(this, nameof(EmailError));


            // Passwords need at least 6 characters, so "abcde" (5) fails and "abcdef" passes. A
            // whitespace-only value reports the empty-password message, not the length one.
            var isPasswordError = this.WhenAnyValue(x => x.Password)
                                      .Select(x => !string.IsNullOrWhiteSpace(x) ? x.Length >= 6 ? (false, string.Empty) : (true, AppResources.INSERT_PASSWORD_MORE_THAN_5_CHARS) : (true, AppResources.INSERT_PASSWORD));
            _PasswordError = isPasswordError.ToProperty(this, nameof(PasswordError));

            var isConfirmPasswordError = this.WhenAnyValue(x => x.ConfirmPassword)
                                             .Select(x => !string.IsNullOrWhiteSpace(x) ? x.Length >= 6 ? (false, string.Empty) : (true, AppResources.INSERT_CONFIRM_PASSWORD_MORE_THAN_5_CHARS) : (true, AppResources.INSERT_CONFIRM_PASSWORD));
            _ConfirmPasswordError = isConfirmPasswordError.ToProperty(this, nameof(ConfirmPasswordError));
            // Emits only once both fields have passed their own checks. The value is true when the
            // two strings differ ordinally, so "Abc123" and "abc123" count as a mismatch.
            IsCombinedPasswordError = isPasswordError.Select(x => x.Item1)
                                                     .Where(x => !x)
                                                     .CombineLatest(isConfirmPasswordError.Select(x => x.Item1)
                                                                                          .Where(x => !x),
                                                                    (isPassError, isConfirmPassError) => Password != null && ConfirmPassword != null && !Password.Equals(ConfirmPassword, StringComparison.Ordinal));

            var isTermsChecked = this.WhenAnyValue(x => x.IsAcceptTermsConditions)
                                     .DistinctUntilChanged();

            // CombineLatest waits for every source, so the command stays disabled until both
            // passwords have each been valid at least once.
            var enableSubmit = isFirstNameError.CombineLatest(isLastNameError,
                                                              isEmailError,
                                                              isPasswordError,
                                                              isConfirmPasswordError,
                                                              IsCombinedPasswordError,
                                                              isTermsChecked,
                                                              (firstNameError, lastNameError, emailError, passwordError, confirmPasswordError, combinedPasswordError, termsChecked) => !(firstNameError ||
                                                                                                                                                                                         lastNameError ||
                                                                                                                                                                                         emailError.Item1 ||
                                                                                                                                                                                         passwordError.Item1 ||
                                                                                                                                                                                         confirmPasswordError.Item1 ||
                                                                                                                                                                                         combinedPasswordError) && termsChecked);


            // Pressing register first opens the referral popup; the actual registration runs when
            // that popup's confirmation fires.
            PreRegisterCommand = ReactiveCommand.CreateFromObservable(() => _PopupViewStackService.PushPopup(_InputReferralViewModel),
                                                                      enableSubmit);

            RegisterCommand = ReactiveCommand.CreateFromObservable<Unit, string>(_ =>
                                                                                 {
                                                                                     // The analytics event carries the e-mail address as
                                                                                     // its value.
                                                                                     FirebaseAnalyticService.SendEvent("register", "email", Email);
                                                                                     // The loading indicator is started here and only
                                                                                     // dismissed by the failure handler or by the message
                                                                                     // and modal flow that follows success.
                                                                                     Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                                                                                     // The full name is sent as "First Last" with a
                                                                                     // single space. The nulls fill optional fields this
                                                                                     // form does not collect.
                                                                                     return _AuthService.Register(Email,
                                                                                                                  null,
                                                                                                                  FirstName + " " + LastName,
                                                                                                                  Password,
                                                                                                                  null,
                                                                                                                  null,
                                                                                                                  null,
                                                                                                                  IsSubscribeNewsletter,
                                                                                                                  _InputReferralViewModel.ReferralCode);
                                                                                 },
                                                                                 enableSubmit);


            RegisterCommand.ThrownExceptions.Subscribe(exc =>
            {
                Interactions.LoadingDataFailed.Handle(exc).Subscribe();
            });

            // An empty or whitespace server message falls back to the localized success text. All
            // modals close only after the user answers the alert.
            RegisterCommand.SelectMany(x =>
            {
                var message = x;
                if (string.IsNullOrWhiteSpace(message))
                    message = AppResources.REGISTER_SUCCESS_MESSAGE;

                return Interactions.ShowMessage.Handle(new AlertInfo(AppResources.REGISTER_SUCCESS_TITLE,
                                                                     message,
				                                             AppResources.LOGIN_ALLCAPS,
				                                             "ic_congrats"));
            })
            .Select(_ => Unit.Default)
                           .ObserveOn(RxApp.MainThreadScheduler)
                           .InvokeCommand(DestroyAllModal);

            LoginCommand = ReactiveCommand.CreateFromObservable(() => ViewStackService.PushModal(new LoginViewModel()));

            TermsConditionsCommand = ReactiveCommand.CreateFromObservable(() => ViewStackService.PushModal(new Information.TermsAndConditionsViewModel()));

            // The referral confirmation is wired while the view is active and disposed on
            // deactivation, so repeated activations do not stack subscriptions.
            this.WhenActivated(d =>
            {
                _InputReferralViewModel.ConfirmationClicked.Select(_ => Unit.Default).InvokeCommand(RegisterCommand).DisposeWith(d);
            });
        }
    }
}

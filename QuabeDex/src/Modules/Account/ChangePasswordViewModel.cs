/*
 * Lets the user change their password: it validates the old, new and confirmation fields as they
 * are typed and sends the old and new passwords to the profile service. Each field's error tuple
 * is derived from its own property, and the three tuples plus a mismatch check gate the
 * ChangePassword command. While the request runs, a loading interaction is raised. Any failure is
 * logged and reported through the failure interaction; on success, the returned string is shown as
 * a message and the view navigates back.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Resx;
using QuabeDex.Services.Profiles;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using RxNavigation;
using Splat;

namespace QuabeDex.Modules.Account
{
    public class ChangePasswordViewModel : BaseViewModel
    {
        private readonly IProfileService _ProfileService;
        private readonly ObservableAsPropertyHelper<(bool isError, string message)> _OldPasswordError;
        private readonly ObservableAsPropertyHelper<(bool isError, string message)> _NewPasswordError;
        private readonly ObservableAsPropertyHelper<(bool isError, string message)> _ConfirmNewPasswordError;

        /// <summary>
        /// Null arguments are resolved from the Splat service locator or handled by the base class,
        /// so the view model can be built with no arguments or with test doubles.
        /// </summary>
        public ChangePasswordViewModel(IProfileService profileService = null,
                                       IViewStackService viewStackService = null,
                                       IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "Change Password")
        {
            _ProfileService = profileService ?? Locator.Current.GetService<IProfileService>();

            // Empty or whitespace input reports a missing password; fewer than 6 characters (for
            // example "abc", length 3) reports the length error; anything else, such as "abcdef",
            // clears the error.
            var getOldPasswordChange = this.WhenAnyValue(x => x.OldPassword)
                                           .DistinctUntilChanged()
                                           .Select(x => string.IsNullOrWhiteSpace(x) ?
                                                      (isError: true, message: AppResources.INSERT_PASSWORD) :
                                                      x.Length < 6 ? (isError: true, message: AppResources.INSERT_PASSWORD_MORE_THAN_5_CHARS) :
                                                      (isError: false, message: string.Empty));
            _OldPasswordError = getOldPasswordChange.ToProperty(this, nameof(OldPasswordError));

            var getNewPasswordChange = this.WhenAnyValue(x => x.NewPassword)
                                           .DistinctUntilChanged()
                                           .Select(x => string.IsNullOrWhiteSpace(x) ?
                                                      (isError: true, message: AppResources.INSERT_PASSWORD) :
                                                      x.Length < 6 ? (isError: true, message: AppResources.INSERT_PASSWORD_MORE_THAN_5_CHARS) :
                                                      (isError: false, message: string.Empty));
            _NewPasswordError = getNewPasswordChange.ToProperty(this, nameof(NewPasswordError));

            // Uses the same rules as the new password but with its own confirmation messages.
            var getConfirmNewPasswordChange = this.WhenAnyValue(x => x.ConfirmNewPassword)
                                                  .DistinctUntilChanged()
                                                  .Select(x => string.IsNullOrWhiteSpace(x) ?
                                                             (isError: true, message: AppResources.INSERT_CONFIRM_PASSWORD) :
                                                             x.Length < 6 ? (isError: true, message: AppResources.INSERT_CONFIRM_PASSWORD_MORE_THAN_5_CHARS) :
                                                             (isError: false, message: string.Empty));

            _ConfirmNewPasswordError = getConfirmNewPasswordChange.ToProperty(this, nameof(ConfirmNewPasswordError));

            // Combine Validations
            var canNewPassword = getNewPasswordChange.Select(x => x.isError).Where(x => !x);
            // Both streams pass only values with no error, so the combined check below cannot emit
            // until the new and confirmation fields have each been valid at least once.
            var canConfirmNewPassword = getConfirmNewPasswordChange.Select(x => x.isError).Where(x => !x);
            // The lambda ignores its arguments and reads the current properties. It is true when
            // both are set and differ by ordinal comparison, so "secret1" and "Secret1" count as a
            // mismatch.
            IsCombinedNewPasswordError = Observable.CombineLatest(canNewPassword, canConfirmNewPassword, (isPassError, isConfirmPassError) =>
            {
                return NewPassword != null && ConfirmNewPassword != null && !NewPassword.Equals(ConfirmNewPassword, StringComparison.Ordinal);
            });

            // CombineLatest emits nothing until all four sources have produced a value. Submission
            // is allowed only when no field has an error and the new passwords match.
            var CanSubmit = Observable.CombineLatest(getOldPasswordChange,
                                                     getNewPasswordChange,
                                                     getConfirmNewPasswordChange,
                                                     IsCombinedNewPasswordError,
                                                     (oldPassError, passwordError, confirmPasswordError, combinedNewPasswordError) =>
                                                     {
                                                         return !oldPassError.isError
                                                         && !passwordError.isError
                                                         && !confirmPasswordError.isError
                                                         && !combinedNewPasswordError;
                                                     });

            // Runs only while CanSubmit is true; the service call's result becomes the command's
            // output string.
            ChangePassword = ReactiveCommand.CreateFromObservable(() =>
            {
                // The subscription starts the loading indicator without waiting for its handler to
                // finish.
                Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                return _ProfileService.ChangePassword(OldPassword, NewPassword);
            }, CanSubmit);

            // Errors from the service call arrive here rather than on the command's result stream;
            // each is logged under the view model name and passed to the failure interaction.
            ChangePassword
                .ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Error(VmName + "/ChangePassword", ex);
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            // After the user dismisses the message built from the returned string, the inherited
            // GoBack command is invoked on the main thread.
            ChangePassword
                .SelectMany(x => Interactions.ShowMessage.Handle(new AlertInfo(x)))
                .Select(_ => Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .InvokeCommand(GoBack);
        }

        [Reactive]
        public string OldPassword { get; set; }
        /// <summary>
        /// The value is available immediately because ToProperty subscribes in the constructor and
        /// WhenAnyValue emits the property's current value.
        /// </summary>
        public (bool isError, string message) OldPasswordError => _OldPasswordError.Value;

        [Reactive]
        public string NewPassword { get; set; }
        public (bool isError, string message) NewPasswordError => _NewPasswordError.Value;

        [Reactive]
        public string ConfirmNewPassword { get; set; }
        public (bool isError, string message) ConfirmNewPasswordError => _ConfirmNewPasswordError.Value;

        /// <summary>
        /// True means the new and confirmation passwords differ, so this value blocks submission.
        /// </summary>
        public IObservable<bool> IsCombinedNewPasswordError { get; }

        public ReactiveCommand<Unit, string> ChangePassword { get; }
    }
}

/*
 * View model behind the profile menu page. It reads the login flag from settings on request and
 * loads the full patient-loyalty profile into User. It also exposes commands that push login,
 * patients, settings, edit and patient-card pages. User drives several things at once: the loading
 * overlay, which shows only while no profile is held; whether a failed reload raises an alert; and
 * whether the patient-card command can run. Profile editing stays disabled while a profile load is
 * running.
 */
using System;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Extensions;
using QuabeDex.Modules.Account;
using QuabeDex.Modules.Information;
using QuabeDex.Services.Profiles;
using QuabeDex.Services.WebView;
using Lorvobex.AuthenticationService.Models;
using Lorvobex.Common;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using Lorvobex.FirebaseAnalytic;
using RxNavigation;
using Splat;

namespace QuabeDex.Modules.Menu
{
    public class ProfileViewModel : BaseViewModel
    {
        private readonly IProfileService _ProfileService;
        private readonly ISettings _Settings;
        private readonly IOpenWebView _OpenWebView;
        private bool _IsLogin;
        private PatientLoyalty _User;


        /// <summary>
        /// Any dependency left null is resolved from the Splat service locator, so callers can
        /// inject their own instances or rely on registrations.
        /// </summary>
        public ProfileViewModel(IProfileService profileService = null,
            ISettings settings = null, IViewStackService viewStackService = null,
            IOpenWebView openWebView = null, IFirebaseAnalyticService firebaseAnalyticService = null) :
            base(viewStackService, firebaseAnalyticService, "Profile")
        {
            _ProfileService = profileService ?? Locator.Current.GetService<IProfileService>();
            _Settings = settings ?? Locator.Current.GetService<ISettings>();
            _OpenWebView = openWebView ?? Locator.Current.GetService<IOpenWebView>();

            GotoLogin = ReactiveCommand.CreateFromObservable<Unit, Unit>(_ =>
                ViewStackService.PushModal(new LoginViewModel()));

            // The patient id is read from User when the command runs, not when it is built, so it
            // uses the latest loaded profile.
            GoToPatients = ReactiveCommand.CreateFromObservable<Unit, Unit>(_ =>
                ViewStackService.PushPage(new PatientsViewModel(new User()
                {
                    PatientId = User.Patient.PatientId
                })));

            GoToSetting = ReactiveCommand.CreateFromObservable<Unit, Unit>(_ =>
                ViewStackService.PushPage(new SettingViewModel()));

            GetMyProfile = ReactiveCommand.CreateFromObservable(() =>
            {
                // The overlay only blocks the page on the first load; a reload over an existing
                // User runs without it.
                InteractionExtension.ShowLoading(User == null);
                return _ProfileService.GetMyFullProfileFromPatientLoyalty();
            });

            GetMyProfile.Subscribe(x =>
            {
                InteractionExtension.ShowLoading(false);
                // Setting User raises a change notification, which enables GoToPatientCard through
                // canShowBelbelorPatientCard.
                User = x;
            });

            //Load profile error
            GetMyProfile.ThrownExceptions
                .SelectMany(ex =>
                {
                    // Subscribing to ThrownExceptions keeps ReactiveUI from rethrowing load
                    // failures to its default exception handler; each failure is logged here.
                    InteractionExtension.ShowLoading(false);
                    this.Log().Write(ex, VmName + "/GetMyProfile", LogLevel.Error);
                    // The user is alerted only when nothing has been loaded yet or the credentials
                    // are invalid. Otherwise the earlier profile stays shown and a plain
                    // AlertEventArgs(false) is emitted instead of handling the interaction.
                    return _User == null || ValidationHelper.IsInvalidCredentialException(ex)
                        ? Interactions.LoadingDataFailed.Handle(ex)
                        : Observable.Return(new AlertEventArgs(false));
                })
                .Subscribe();

            // Editing is allowed only while GetMyProfile is not executing. StartWith(false) keeps
            // it disabled until IsExecuting reports its state.
            EditProfile = ReactiveCommand.CreateFromObservable<Unit, Unit>(_ =>
                    ViewStackService.PushPage(new EditProfileViewModel()),
                GetMyProfile.IsExecuting.Select(x => !x).StartWith(false));

            // The empty subscription exists so edit-navigation errors are logged rather than
            // rethrown.
            EditProfile.ThrownExceptions.Do(ex => this.Log().Error(ex, VmName + "/EditProfile")).Subscribe();

            // The patient card is reachable only once a profile is held; each change in that state
            // is logged at debug level.
            var canShowBelbelorPatientCard =
                this.WhenAnyValue(x => x.User)
                    .Select(x => x != null)
                    .Do(x => this.Log().Debug($"{VmName}/Can see patient card: {x}"));

            GoToPatientCard = ReactiveCommand.CreateFromObservable(() =>
                ViewStackService.PushPage(new BelbelorPointViewModel(User)), canShowBelbelorPatientCard);
        }

        /// <summary>
        /// IsLogin does not follow settings on its own, so it changes only when this is called.
        /// </summary>
        public void CheckLoginState()
        {
            IsLogin = _Settings.IsLogin;
        }

        public bool IsLogin
        {
            get => _IsLogin;
            // RaiseAndSetIfChanged notifies bindings only when the value actually differs.
            private set => this.RaiseAndSetIfChanged(ref _IsLogin, value);
        }

        public PatientLoyalty User
        {
            get => _User;
            private set => this.RaiseAndSetIfChanged(ref _User, value);
        }


        public ReactiveCommand<Unit, Unit> GotoLogin { get; }

        public ReactiveCommand<Unit, Unit> GoToPatients { get; }

        public ReactiveCommand<Unit, Unit> EditProfile { get; }
        
        /// <summary>
        /// Emits the loaded profile; the constructor's subscription stores it in User.
        /// </summary>
        public ReactiveCommand<Unit, PatientLoyalty> GetMyProfile { get; }
        
        public ReactiveCommand<Unit, Unit> GoToSetting { get; }

        public ReactiveCommand<Unit, Unit> GoToPatientCard { get; }
    }
}

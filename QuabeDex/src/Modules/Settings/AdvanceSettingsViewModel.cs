/*
 * Backs an advanced settings screen that shows the push token and a fatal error text, copies
 * either one to the clipboard, and switches the backend between development and production. The
 * constructor resolves its services, reads the current API environment to set the endpoint text
 * and picker index, and wires two commands. Saving signs the user out, switches image loading and
 * the API together, then pushes a new tab menu. Results and errors are shown as toasts on the main
 * thread.
 */
using Acr.UserDialogs;
using QuabeDex.Modules.Menu;
using QuabeDex.NativeFeatures;
using QuabeDex.Resx;
using QuabeDex.Services.Profiles;
using QuabeDex.Services.PushNotifications;
using RxNavigation;
using Lorvobex.AuthenticationService;
using Lorvobex.Configuration;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ReactivePopup;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Reactive.Linq;
using System.Reactive;
using Xamarin.Essentials;
using Lorvobex.ViewBaseModule;
using Environment = Lorvobex.Configuration.Environment;

namespace QuabeDex.Modules.Settings
{
    public class AdvanceSettingsViewModel : BaseViewModel
    {
        private readonly IPushNotificationService _PushNotificationService;
        private readonly IConfigurationService _ConfigurationService;
        private readonly IProfileService _ProfileService;
        private readonly IPlatformEnvironment _PlatformEnvironment;
        public ReactiveCommand<string, string> CopyToClipboard { get; private set; }
        public ReactiveCommand<Unit, Unit> SaveSettings { get; protected set; }
        [Reactive] public int SelectedEndpoint { get; set; }
        [Reactive] public string ApiEndpoint { get; set; }
        [Reactive] public string FirebaseToken { get; private set; }
        [Reactive] public string FatalError { get; set; }
        public AdvanceSettingsViewModel(IPushNotificationService pushNotificationService = default,
            IConfigurationService configurationService = default,
            IProfileService profileService = default,
            IPlatformEnvironment platformEnvironment = default) : base()
        {
            // A service passed in is used as given; a null or omitted one is resolved from the
            // Splat locator, so tests can inject fakes.
            _PushNotificationService = pushNotificationService ?? Locator.Current.GetService<IPushNotificationService>();
            _ConfigurationService = configurationService ?? Locator.Current.GetService<IConfigurationService>();
            _ProfileService = profileService ?? Locator.Current.GetService<IProfileService>();
            _PlatformEnvironment = platformEnvironment ?? Locator.Current.GetService<IPlatformEnvironment>();

            // FirebaseToken stays null until the token observable emits, and each later emission
            // replaces it.
            _PushNotificationService.GetToken().Subscribe(x => FirebaseToken = x);

            ApiEndpoint = _ConfigurationService.CurrentApiEnvironment() == Environment.Development
                ? "https://development.example"
                : "https://trans-api.example";

            // Index 0 means Development and 1 means Production; SaveSettings maps it back the same
            // way, treating any value other than 0 as Production.
            SelectedEndpoint = _ConfigurationService.CurrentApiEnvironment() == Environment.Development
                ? 0
                : 1;

            // The argument picks the text: "token" copies FirebaseToken and any other string
            // copies FatalError. The argument is passed on only after the clipboard write
            // finishes, so the toast comes after the copy.
            CopyToClipboard = ReactiveCommand.CreateFromObservable<string, string>(arg =>
            {
                return Observable
                .StartAsync(() => Clipboard.SetTextAsync(arg == "token" ? FirebaseToken : FatalError))
                .Select(_ => arg);
            });

            // The toast label uses the same "token" test, so an argument of "error" shows Fatal
            // Error.
            CopyToClipboard
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(x => UserDialogs.Instance.Toast(string.Format(AppResources.COPIED_TO_CLIPBOARD, x == "token" ? "Token" : "Fatal Error")))
                .Subscribe();

            SaveSettings = ReactiveCommand.CreateFromObservable(() =>
            {
                var env = SelectedEndpoint == 0 ? Environment.Development : Environment.Production;

                // The image client and the API environment are both switched, so images and API
                // calls go to the same server after the save.
                // Logout runs before the switch and before the menu is pushed, so the new menu starts
                // with no user signed in. An error from Logout ends the command before the switch or
                // any navigation.
                return _ProfileService.Logout(true)
                    .Do(_ =>
                    {
                        _PlatformEnvironment.SetFFImageHttpClient(env);
                        _ConfigurationService.UpdateApiEnvironment(env);
                    })
                    .SelectMany(_ => ViewStackService.PushPage(new TabMenuViewModel(), default, true, true));
            });

            // Errors from SaveSettings, such as a failed Logout, come out here and their message
            // is shown as a toast.
            SaveSettings.ThrownExceptions
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(ex => UserDialogs.Instance.Toast(ex.Message));
        }
    }
}

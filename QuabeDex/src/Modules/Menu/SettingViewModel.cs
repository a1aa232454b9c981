using System;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Commons;
using QuabeDex.Extensions;
using QuabeDex.Modules.Account;
using QuabeDex.Modules.Popup;
using QuabeDex.Modules.Settings;
using QuabeDex.Resx;
using QuabeDex.Services.Profiles;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Language;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using Splat;

namespace QuabeDex.Modules.Menu
{
    /// <summary>
    /// Settings reached from the profile tab: the app's language, the signed-in user's QR code,
    /// password and log out, and the advanced settings behind the access key.
    /// </summary>
    public class SettingViewModel : BaseViewModel
    {
        private readonly ILanguageService _LanguageService;
        private readonly IPopupViewStackService _PopupViewStackService;

        private readonly ReactiveCommand<Language, Unit> _ApplyLanguage;
        private readonly ReactiveCommand<Unit, Unit> _GoToAdvanceSettings;

        public SettingViewModel(ILanguageService languageService = null,
                                IPopupViewStackService popupViewStackService = null,
                                IViewStackService viewStackService = null,
                                IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, "Setting")
        {
            _LanguageService = languageService ?? Locator.Current.GetService<ILanguageService>();
            _PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();

            CurrentLanguage = _LanguageService.GetCurrentLanguage();

            // The texts of a page are read when it is built, so after the language is saved the app
            // starts over on a new tab menu, built in that language.
            _ApplyLanguage = ReactiveCommand.CreateFromObservable<Language, Unit>(language =>
            {
                _LanguageService.ChangeLanguage(language);
                AppResources.Culture = language.ToCultureInfo();
                return ViewStackService.PushPage(new TabMenuViewModel(), default, true, true);
            });
            _ApplyLanguage.ThrownExceptions.Subscribe(ex => this.Log().Error(ex, $"{VmName}/ApplyLanguage"));

            // Choosing the language in use does nothing; another one is asked about first, and only
            // a yes applies it.
            ChangeLanguage = ReactiveCommand.CreateFromObservable<Language, Unit>(language =>
            {
                if (language == CurrentLanguage)
                    return Observable.Return(Unit.Default);

                var confirmation = new ConfirmationViewModel(AppResources.CHANGE_LANGUAGE_QUESTION_TITLE_CAPS,
                    AppResources.CHANGE_LANGUAGE_DESCRIPTION_QUESTION_TITLE_CAPS,
                    AppResources.YES_ALL_CAPS, AppResources.CANCEL_ALL_CAPS, true);
                confirmation.ConfirmationClicked
                    .Where(x => x.IsYes)
                    .Select(_ => language)
                    .InvokeCommand(_ApplyLanguage);

                return _PopupViewStackService.PushPopup(confirmation);
            });
            ChangeLanguage.ThrownExceptions.Subscribe(ex => this.Log().Error(ex, $"{VmName}/ChangeLanguage"));

            _GoToAdvanceSettings = ReactiveCommand.CreateFromObservable(() =>
                _PopupViewStackService.PopPopup(true)
                    .SelectMany(_ => ViewStackService.PushPage(new AdvanceSettingsViewModel())));
            _GoToAdvanceSettings.ThrownExceptions.Subscribe(ex => this.Log().Error(ex, $"{VmName}/GoToAdvanceSettings"));

            // The advanced settings open only once the access key popup accepts the key; a wrong
            // key leaves the popup open.
            OpenAdvanceSettings = ReactiveCommand.CreateFromObservable(() =>
            {
                var askKey = new AskKeyViewModel();
                askKey.AccessAccepted
                    .Select(_ => Unit.Default)
                    .InvokeCommand(_GoToAdvanceSettings);

                return _PopupViewStackService.PushPopup(askKey);
            });
            OpenAdvanceSettings.ThrownExceptions.Subscribe(ex => this.Log().Error(ex, $"{VmName}/OpenAdvanceSettings"));

            IsLogin = Locator.Current.GetService<ISettings>().IsLogin;
            GoToMyQrCode = ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(new MyQrCodeViewModel()));
            GoToChangePassword = ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(new ChangePasswordViewModel()));

            // As the advanced settings do after a save: the session ends even when the server call
            // fails, and the app starts over on a new tab menu with no user signed in.
            Logout = ReactiveCommand.CreateFromObservable(() => Locator.Current.GetService<IProfileService>().Logout(true)
                .SelectMany(_ => ViewStackService.PushPage(new TabMenuViewModel(), default, true, true)));
            Logout.ThrownExceptions.Subscribe(ex => this.Log().Error(ex, $"{VmName}/Logout"));
        }

        public bool IsLogin { get; }

        public ReactiveCommand<Unit, Unit> GoToMyQrCode { get; }

        public ReactiveCommand<Unit, Unit> GoToChangePassword { get; }

        public ReactiveCommand<Unit, Unit> Logout { get; }

        public Language CurrentLanguage { get; }

        public ReactiveCommand<Language, Unit> ChangeLanguage { get; }

        public ReactiveCommand<Unit, Unit> OpenAdvanceSettings { get; }
    }
}

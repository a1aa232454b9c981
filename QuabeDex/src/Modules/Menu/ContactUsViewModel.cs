/*
 * A contact form view model that validates the user's name, email, address and message as they
 * change, and sends them through the contact service. When the user is logged in, GetMyFullProfile
 * fills the form from their patient profile. SendMessage is enabled only while name, email and
 * message pass validation, and on success it shows the reply and clears the message. The other
 * commands open social links, the dialer or WhatsApp. Any command failure is logged and handed to
 * the LoadingDataFailed interaction.
 */
using QuabeDex.Commons;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Extensions;
using QuabeDex.Resx;
using QuabeDex.Services.Informations;
using QuabeDex.Services.Profiles;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Validations;
using Lorvobex.ViewBaseModule;
using RxNavigation;
using Splat;
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Xamarin.Essentials;
using static Lorvobex.ViewBaseModule.Interactions;
using System.Reactive;

namespace QuabeDex.Modules.Menu
{
    public class ContactUsViewModel : BaseViewModel
    {
        private readonly IProfileService _ProfileService;
        private readonly ISettings _Settings;
        private readonly IContactUsService _ContactUsService;

        private readonly ObservableAsPropertyHelper<bool> _IsNameError;
        /// <summary>
        /// Holds the email flag together with the resource text to show, so the view can show why
        /// the address was rejected.
        /// </summary>
        private readonly ObservableAsPropertyHelper<(bool IsError, string ErrorMessage)> _EmailError;
        /// <summary>
        /// Holds the mobile number flag and its message, but this one does not feed the SendMessage
        /// enable check.
        /// </summary>
        private readonly ObservableAsPropertyHelper<(bool IsError, string ErrorMessage)> _MobileNumberError;
        private readonly ObservableAsPropertyHelper<bool> _IsAddressError;
        private readonly ObservableAsPropertyHelper<bool> _IsMessageError;

        [Reactive] public string Name { get; set; }
        public bool IsNameError => _IsNameError.Value;
        [Reactive] public string Email { get; set; }
        public (bool IsError, string ErrorMessage) EmailError => _EmailError.Value;
        public (bool IsError, string ErrorMessage) MobileNumberError => _MobileNumberError.Value;
        [Reactive] public string Address { get; set; }
        public bool IsAddressError => _IsAddressError.Value;
        [Reactive] public string Message { get; set; }
        public bool IsMessageError => _IsMessageError.Value;

        /// <summary>
        /// The setter is private, and only the profile load assigns it.
        /// </summary>
        [Reactive] public string UserMobileNumber { get; private set; }

        [Reactive] public string BelbelorPhoneNumber { get; set; }

        [Reactive] public string BelbelorWhatsappNumber { get; private set; }

        public Uri FacebookUri { get; }

        public Uri TwitterUri { get; }

        public Uri InstagramUri { get; }

        public Uri YoutubeUri { get; }

        public ReactiveCommand<Uri, Unit> OpenSocialMedia { get; }

        public ReactiveCommand<string, Unit> CallNumber { get; }

        public ReactiveCommand<string, Unit> OpenWhatsapp { get; }

        public ReactiveCommand<Unit, string> SendMessage { get; }

        public ReactiveCommand<Unit, Patient> GetMyFullProfile { get; }

        public ContactUsViewModel(
            IProfileService profileService = null,
            ISettings settings = null,
            IContactUsService contactUsService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, "Contact Us")
        {
            // Each dependency that is not passed in is resolved from the Splat locator, so a
            // missing registration leaves the field null.
            _ProfileService = profileService ?? Locator.Current.GetService<IProfileService>();
            _Settings = settings ?? Locator.Current.GetService<ISettings>();
            _ContactUsService = contactUsService ?? Locator.Current.GetService<IContactUsService>();
            
            BelbelorPhoneNumber = "0800 000 0000";
            BelbelorWhatsappNumber = "0800 0000 0000";
            FacebookUri = new Uri("https://www.facebook.com/ExampleClinic/");
            TwitterUri = new Uri("https://twitter.com/exampleclinic");
            InstagramUri = new Uri("https://www.instagram.com/exampleclinic/");
            YoutubeUri = new Uri("https://www.youtube.com/user/exampleclinic");
            
            OpenSocialMedia = ReactiveCommand.CreateFromObservable((Uri arg) => Browser.OpenAsync(arg, BrowserLaunchMode.External).ToObservable());
            // Because ThrownExceptions has a subscriber, ReactiveUI does not route command errors
            // to its default handler; this pattern repeats for every command below.
            OpenSocialMedia.ThrownExceptions.SelectMany(ex =>
            {
                this.Log().Error(ex, $"{VmName}/{nameof(OpenSocialMedia)}");
                return LoadingDataFailed.Handle(ex);
            }).Subscribe();

            CallNumber = ReactiveCommand.Create((string arg) =>
            {
                PhoneDialer.Open(arg);
                return Unit.Default;
            });
            CallNumber.ThrownExceptions.SelectMany(ex =>
            {
                this.Log().Error(ex, $"{VmName}/{nameof(CallNumber)}");
                return LoadingDataFailed.Handle(ex);
            }).Subscribe();

            OpenWhatsapp = ReactiveCommand.Create((string arg) =>
            {
                // The number loses its first character, gets "62" prepended and has its spaces
                // removed: "0800 0000 0000" becomes "800 0000 0000", then "62800 0000 0000", then
                // "6280000000000". A null or empty argument throws here, and that exception
                // surfaces through ThrownExceptions.
                Launcher.OpenAsync(new Uri($"https://wa.me/{arg.Substring(1).Insert(0, "62").Replace(" ", string.Empty)}"));
                return Unit.Default;
            });
            OpenWhatsapp.ThrownExceptions.SelectMany(ex =>
            {
                this.Log().Error(ex, $"{VmName}/{nameof(OpenWhatsapp)}");
                return LoadingDataFailed.Handle(ex);
            }).Subscribe();

            GetMyFullProfile = ReactiveCommand.CreateFromObservable((Unit arg) =>
            {
                // Logged-out users get a single null, which the subscriber below ignores, so no
                // service call is made.
                if (!_Settings.IsLogin)
                    return Observable.Return<Patient>(null);
                return _ProfileService.GetMyFullProfileFromPatient(false);
            });
            GetMyFullProfile.ThrownExceptions.SelectMany(ex =>
            {
                this.Log().Error(ex, $"{VmName}/{nameof(GetMyFullProfile)}");
                return LoadingDataFailed.Handle(ex);
            }).Subscribe();
            GetMyFullProfile.Subscribe(patient =>
            {
                if (patient == null)
                    return;

                // Loading the profile overwrites anything already typed into these fields.
                Name = patient.FirstName.ToFullName(patient.LastName);
                Email = patient.Email;
                UserMobileNumber = patient.Mobile;
                Address = patient.Address;
            });

            // WhenAnyValue emits the current value at once, so a null Name is flagged before the
            // user types anything.
            var nameErrors = this.WhenAnyValue(x => x.Name)
                .Select(x => string.IsNullOrWhiteSpace(x));
            _IsNameError = nameErrors
                .ToProperty(this, nameof(IsNameError));

            // A blank email gives the "insert" message; a non-blank email that fails the helper
            // gives the "valid" message; otherwise the result is (false, null).
            var emailErrors = this.WhenAnyValue(x => x.Email)
                .Select(x => string.IsNullOrWhiteSpace(x) ? (true, AppResources.INSERT_EMAIL) : ValidationHelper.IsEmailValid(x) ? (false, null) : (true, AppResources.INSERT_VALID_EMAIL));
            _EmailError = emailErrors
                .ToProperty(this, nameof(EmailError));

            var mobileNumberErrors = this.WhenAnyValue(x => x.UserMobileNumber)
                .Select(x => !string.IsNullOrWhiteSpace(x) && ValidationHelper.IsPhoneNumberValid(x) ? (false, null) : !string.IsNullOrWhiteSpace(x) ? (true, AppResources.INSERT_VALID_MOBILE_NUMBER) : (false, null));
            _MobileNumberError = mobileNumberErrors
                .ToProperty(this, nameof(MobileNumberError));

            var addressErrors = this.WhenAnyValue(x => x.Address)
                .Select(x => string.IsNullOrWhiteSpace(x));
            _IsAddressError = addressErrors
                .ToProperty(this, nameof(IsAddressError));

            var messageErrors = this.WhenAnyValue(x => x.Message)
                .Select(x => string.IsNullOrWhiteSpace(x));
            _IsMessageError = messageErrors
                .ToProperty(this, nameof(IsMessageError));

            // Address and mobile number are not part of this check, so their error states never
            // disable sending. It starts false because name and message begin blank.
            var sendMessageIsValid = Observable.CombineLatest(nameErrors, emailErrors, messageErrors, (nameError, emailError, messageError) => !nameError && !emailError.Item1 && !messageError);

            SendMessage = ReactiveCommand.CreateFromObservable((Unit arg) =>
            {
                // The loading interaction is fired without waiting for a handler before the send
                // starts.
                LoadingDataStarted.Handle(arg).Subscribe();
                return _ContactUsService.SendMessage(Name, Email, Message, UserMobileNumber, Address);
            }, sendMessageIsValid);

            SendMessage.ThrownExceptions.SelectMany(ex =>
            {
                this.Log().Error(ex, $"{VmName}/{nameof(SendMessage)}");
                return LoadingDataFailed.Handle(ex);
            }).Subscribe();

            // The dialog shows the string the service returned. Clearing Message afterwards on the
            // main thread makes IsMessageError true again, which disables SendMessage until new
            // text is entered.
            SendMessage.SelectMany(x => ShowMessageWithTitle.Handle((AppResources.DATA_SENT_TITLE_CAPS, x))).ObserveOn(RxApp.MainThreadScheduler).Do(x => Message = string.Empty).Subscribe();
        }
    }
}

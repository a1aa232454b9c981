/*
 * Drives a profile editing screen: it loads the signed-in patient's profile into bindable fields,
 * validates each field reactively, uploads newly picked pictures and saves the whole form.
 * Activation triggers the profile load, whose result fills the fields and the two picture
 * previews. Picking a picture runs as a chain: ChangeImage records which slot is being edited and
 * opens a camera-or-gallery popup, the popup's choice feeds _PickImage, and its file feeds
 * _SaveImage, whose uploaded URL lands in SavedImages under that slot's key. Save is enabled only
 * while every field validator reports no error, and on success it shows the server message and
 * invokes GoBack.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using static QuabeDex.Controls.GenderControl;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Data.Models;
using QuabeDex.Extensions;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using QuabeDex.Services.Profiles;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using Lorvobex.Validations;

namespace QuabeDex.Modules.Account
{
    public class EditProfileViewModel : BaseViewModel, IEnableLogger
    {
        /// <summary>
        /// Resolved from the Splat locator when the constructor receives null, as is the popup
        /// stack service.
        /// </summary>
        readonly IProfileService _ProfileService;
        /// <summary>
        /// Camera-or-gallery popup pushed by ChangeImage; it is assigned near the end of the
        /// constructor, which works because the ChangeImage lambda only reads it when the command
        /// runs.
        /// </summary>
        readonly ConfirmationViewModel _PickPictureFrom;
        /// <summary>
        /// Slot key ("ImageProfile" or anything else, treated as the KTP slot) set by ChangeImage
        /// and read later by the preview, upload-failure and AddImage steps, so it must be set
        /// before a picture is picked.
        /// </summary>
        string _CurrentImage;
        /// <summary>
        /// Filled by the profile load; it is sent with the save analytics event and, while empty,
        /// makes each activation reload the profile.
        /// </summary>
        string _PatientId;
        bool _IsSleep;

        public EditProfileViewModel(
            IProfileService profileService = default,
            IViewStackService viewStackService = default,
            IPopupViewStackService popupViewStackService = default,
            IFirebaseAnalyticService firebaseAnalyticService = default) : base(
            viewStackService,
            firebaseAnalyticService,
            "Edit Profile")
        {
            _ProfileService = profileService ?? Locator.Current.GetService<IProfileService>();
            popupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();

            GetMyFullProfile = ReactiveCommand.CreateFromObservable(
                () => _ProfileService
                    .GetMyFullProfileFromPatient()
            );

            // Copies the loaded patient into the bound properties; an empty picture URL falls back
            // to a bundled placeholder image instead of a remote one.
            GetMyFullProfile.Subscribe(patient =>
            {
                _PatientId = patient.PatientId;
                FirstName = patient.FirstName;
                LastName = patient.LastName;
                Email = patient.Email;
                Mobile = patient.Mobile;
                DateOfBirth = patient.Dob;
                Address = patient.Address;
                Gender = patient.Gender.ToGender();
                ImageProfile = string.IsNullOrEmpty(patient.ProfilePicture) ?
                    "avapc".ToImageSource() :
                    ImageSource.FromUri(new Uri(patient.ProfilePicture));
                ImageKtp = string.IsNullOrEmpty(patient.KtpPicture) ?
                    "ktp_blank".ToImageSource() :
                    ImageSource.FromUri(new Uri(patient.KtpPicture));
            });

            GetMyFullProfile.ThrownExceptions.Subscribe(ex =>
            {
                this.Log().Write(ex, $"{VmName}/GetMyFullProfile", LogLevel.Fatal);
            });

            // Passes each executing flag to ShowLoading, so the loading state follows the profile
            // request.
            GetMyFullProfile.IsExecuting.Subscribe(x => x.ShowLoading());

            // Each validator below starts from WhenAnyValue, which emits the current value at
            // once, so every error flag has a value before the user types anything.
            IObservable<bool> isFirstNameError = this
                .WhenAnyValue(x => x.FirstName)
                .Select(x => string.IsNullOrWhiteSpace(x));

            // With deferSubscription the helper subscribes to the validator only when
            // IsFirstNameError is first read.
            _IsFirstNameError = isFirstNameError
                .ToProperty(this, nameof(IsFirstNameError), deferSubscription: true);

            IObservable<bool> isLastNameError = this
                .WhenAnyValue(x => x.LastName)
                .Select(x => string.IsNullOrWhiteSpace(x));

            _IsLastNameError = isLastNameError
                .ToProperty(this, nameof(IsLastNameError), deferSubscription: true);

            IObservable<(bool, string)> emailErrors = this
                .WhenAnyValue(x => x.Email)
                .Select(x =>
                {
                    // A blank value gets the "enter an email" message, and a malformed one gets
                    // the "enter a valid email" message. A valid address yields (false, ""), so
                    // no message is shown.
                    if (!string.IsNullOrWhiteSpace(x))
                        return ValidationHelper.IsEmailValid(x) ? (false, string.Empty) : (true, AppResources.INSERT_VALID_EMAIL);
                    else
                        return (true, AppResources.INSERT_EMAIL);
                });

            _EmailError = emailErrors
                .ToProperty(this, nameof(EmailError), deferSubscription: true);

            // Same rules as the email check, applied to the phone number: blank gives the "insert
            // number" message, an invalid number gives the "valid number" message, and a valid one
            // gives (false, "").
            IObservable<(bool, string)> MobileError = this
             .WhenAnyValue(x => x.Mobile)
             .Select(x =>
             {
                 if (!string.IsNullOrWhiteSpace(x))
                     return ValidationHelper.IsPhoneNumberValid(x) ? (false, string.Empty) : (true, AppResources.INSERT_VALID_MOBILE_NUMBER);
                 else
                     return (true, AppResources.INSERT_MOBILE_NUMBER);
             });

            _MobileNumberError = MobileError
                .ToProperty(this, nameof(MobileNumberError), deferSubscription: true);

            IObservable<bool> isGenderError = this
                .WhenAnyValue(x => x.Gender)
                .Select(x => !x.HasValue);

            _IsGenderError = isGenderError
                .ToProperty(this, nameof(IsGenderError), deferSubscription: true);

            IObservable<bool> isDateOfBirthError = this
                .WhenAnyValue(x => x.DateOfBirth)
                .Select(x => !x.HasValue);

            _IsDateOfBirthError = isDateOfBirthError
                .ToProperty(this, nameof(IsDateOfBirthError), deferSubscription: true);

            IObservable<bool> isAddressError = this
              .WhenAnyValue(x => x.Address)
              .Select(x => string.IsNullOrWhiteSpace(x));

            _IsAddressError = isAddressError
                .ToProperty(this, nameof(IsAddressError), deferSubscription: true);

            // CombineLatest emits only once all seven validators have produced a value, then on
            // every later change; for example FirstName "Ana" with a blank LastName gives
            // lastNameError true, so the result is false and Save stays disabled.
            IObservable<bool> isCompleteFormReady = isFirstNameError
                .CombineLatest(
                    isLastNameError,
                    emailErrors,
                    MobileError,
                    isDateOfBirthError,
                    isAddressError,
                    isGenderError,
                    (firstNameError, lastNameError, emailError, mobileError, dateOfBirthError, addressError, genderError) =>
                        !firstNameError && !lastNameError && !emailError.Item1 && !mobileError.Item1 && !dateOfBirthError && !addressError && !genderError
                );

            // Runs only while isCompleteFormReady is true, which also guarantees Gender has a
            // value when it is lowercased below.
            Save = ReactiveCommand.CreateFromObservable(
                (IDictionary<string, string> arg) =>
                {
                    FirebaseAnalyticService.SendEvent(
                        "save_profile", 
                        new Dictionary<string, string>{{ "patient_id", _PatientId }}
                    );
                    Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                    // A null argument becomes an empty dictionary, so both picture URLs are sent
                    // as null and the existing pictures are left to the service.
                    arg = arg ?? new Dictionary<string, string>();

                    // The picture keys looked up here match the keys AddImage writes, which come
                    // from the ChangeImage argument.
                    return _ProfileService
                        .SaveMyProfile(
                            FirstName
                            , LastName
                            , Email
                            , Mobile
                            , DateOfBirth
                            , Address
                            , Gender.ToString().ToLowerInvariant()
                            , arg.TryGetValue("ImageProfile", out var imageProfile) ? imageProfile : default
                            , arg.TryGetValue("ImageKtp", out var ktp) ? ktp : default
                        );

                }, isCompleteFormReady);

            // On success the server string is shown as an alert, then once the loading-finished
            // interaction completes, the base GoBack command is invoked on the main thread.
            Save.SelectMany(s =>
            {
                Interactions.ShowMessage.Handle(new AlertInfo(s)).Subscribe();
                return Interactions.LoadingDataFinished.Handle(Unit.Default);
            })
                .Select(_ => Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .InvokeCommand(GoBack);


            // Failures are logged and reported through LoadingDataFailed, which also ends the
            // loading state started in Save.
            Save.ThrownExceptions.SelectMany(ex =>
            {
                this.Log().Write(ex, $"{VmName}/Save", LogLevel.Fatal);

                return Interactions.LoadingDataFailed.Handle(ex);
            })
            .Subscribe();

            // One dictionary shared by every upload; it accumulates one URL per slot key and is
            // handed out as SavedImages.
            var images = new Dictionary<string, string>();

            // Writes or overwrites the URL for a slot, so picking the same slot twice keeps only
            // the last upload, and returns the same dictionary instance each time.
            IDictionary<string, string> AddImage(string key, string image)
            {
                images[key] = image;
                return images;
            }

            // Uploads the picked file under a fresh GUID string; loading is restarted here because
            // _PickImage already signalled it finished.
            _SaveImage = ReactiveCommand.CreateFromObservable(
                    (MediaFile arg) =>
                    {
                       Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                       return _ProfileService
                        .SendAsset(arg, Guid.NewGuid().ToString());
                    });

            // Each upload result ends loading and stores its Image URL under the slot recorded in
            // _CurrentImage, feeding SavedImages.
            _SaveImage
                .Select(x => 
                {
                    Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe();
                    return AddImage(_CurrentImage, x.Image);
                })
                .ToPropertyEx(
                this,
                x => x.SavedImages);

            // The preview was already replaced when the file was picked, so a failed upload resets
            // that slot to its placeholder before reporting the error.
            _SaveImage
            .ThrownExceptions
            .SelectMany(ex =>
            {
                if (_CurrentImage == "ImageProfile")
                {
                    ImageProfile = "avapc".ToImageSource();
                }
                else
                {
                    ImageKtp = "ktp_blank".ToImageSource();
                }
                this.Log().Write(ex, $"{VmName}/_SaveImage", LogLevel.Fatal);
                return Interactions.LoadingDataFailed.Handle(ex);
            })
            .Subscribe();

            // Remembers the slot first, since every later step reads _CurrentImage, then shows the
            // camera-or-gallery popup.
            ChangeImage = ReactiveCommand.CreateFromObservable(
                    (string arg) =>
                    {
                        _CurrentImage = arg;
                        return popupViewStackService.PushPopup(_PickPictureFrom);

                    });

            ChangeImage
            .ThrownExceptions
            .SelectMany(ex =>
            {
                this.Log().Write(ex, $"{VmName}/ChangeImage", LogLevel.Fatal);
                return Interactions.LoadingDataFailed.Handle(ex);
            })
            .Subscribe();

            // Checks the permission, switches to the main thread, then gets the image; the Do step
            // shows the preview from the file stream and ends the loading started by the popup
            // click.
            _PickImage = ReactiveCommand.CreateFromObservable(
                (Plugin.Permissions.Abstractions.Permission arg) => 
                    MediaExtension
                        .CheckMediaPermission(arg)
                        .ToObservable()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .SelectMany(_ => MediaExtension.GetImage(arg).ToObservable())
                        .Do(x =>
                        {
                            if (_CurrentImage == "ImageProfile")
                            {
                                ImageProfile = ImageSource.FromStream(x.GetStream);
                            }
                            else
                            {
                                ImageKtp = ImageSource.FromStream(x.GetStream);
                            }
                            Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe();
                        })
            );

            // Every picked file is passed straight to _SaveImage for upload.
            _PickImage
            .InvokeCommand(_SaveImage);

            // Permission errors and cancellation only end the loading state without a failure
            // message; any other error goes through LoadingDataFailed.
            _PickImage
            .ThrownExceptions
            .SelectMany(ex =>
            {
                this.Log().Write(ex, $"{VmName}/_PickImage", LogLevel.Fatal);
                if (ex is Xamarin.Essentials.PermissionException || ex is Plugin.Media.Abstractions.MediaPermissionException)
                {
                    return Interactions.LoadingDataFinished.Handle(Unit.Default);
                }
                if (ex is OperationCanceledException)
                {
                    return Interactions.LoadingDataFinished.Handle(Unit.Default);
                }
                return Interactions.LoadingDataFailed.Handle(ex);
            })
            .Subscribe();

            // The first button (camera) reports IsYes, the second (gallery) does not; both take
            // the WhiteRoundedButton style from application resources.
            _PickPictureFrom = new ConfirmationViewModel(
                AppResources.TAKE_PICTURE_TITLE_CAPS,
                AppResources.TAKE_PICTURE_DESC,
                AppResources.CAMERA,
                (Style)Application.Current.Resources["WhiteRoundedButton"],
                AppResources.GALLERY, (Style)Application.Current.Resources["WhiteRoundedButton"]);

            // Each click starts loading, but Throttle lets a choice through only after 500 ms with
            // no further click, so a quick double tap opens one picker; yes maps to Camera and no
            // to Storage.
            _PickPictureFrom.ConfirmationClicked
                .Do(_ => Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe())
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Select(x => x.IsYes ? Permission.Camera : Permission.Storage)
                .InvokeCommand(_PickImage);

            // Loads the profile only while _PatientId is empty, so returning to an already loaded
            // screen keeps the user's unsaved edits.
            this.WhenActivated(disposable =>
            {
                _IsSleep = false;
                if (string.IsNullOrEmpty(_PatientId))
                    Observable.Return(Unit.Default).InvokeCommand(GetMyFullProfile);
            });
        }

        public ReactiveCommand<Unit, Patient> GetMyFullProfile { get; }

        public ReactiveCommand<IDictionary<string, string>, string> Save { get; }

        public ReactiveCommand<string, Unit> ChangeImage { get; }

        /// <summary>
        /// Private commands linking the popup choice to the picker and the picker to the upload.
        /// </summary>
        ReactiveCommand<MediaFile, Content> _SaveImage { get; }
        ReactiveCommand<Permission, MediaFile> _PickImage { get; }

        [Reactive]
        public string Email { get; set; }
        /// <summary>
        /// Pair of (has error, message); the message is empty when the address is valid.
        /// </summary>
        readonly ObservableAsPropertyHelper<(bool, string)> _EmailError;
        public (bool, string) EmailError => _EmailError.Value;

        [Reactive]
        public string FirstName { get; set; }
        readonly ObservableAsPropertyHelper<bool> _IsFirstNameError;
        public bool IsFirstNameError => _IsFirstNameError.Value;

        [Reactive]
        public string LastName { get; set; }
        readonly ObservableAsPropertyHelper<bool> _IsLastNameError;
        public bool IsLastNameError => _IsLastNameError.Value;

        [Reactive]
        public string Mobile { get; set; }
        /// <summary>
        /// Same (has error, message) pair as EmailError, for the phone number.
        /// </summary>
        readonly ObservableAsPropertyHelper<(bool, string)> _MobileNumberError;
        public (bool, string) MobileNumberError => _MobileNumberError.Value;

        [Reactive]
        public Gender? Gender { get; set; }
        readonly ObservableAsPropertyHelper<bool> _IsGenderError;
        public bool IsGenderError => _IsGenderError.Value;

        [Reactive]
        public DateTimeOffset? DateOfBirth { get; set; }
        readonly ObservableAsPropertyHelper<bool> _IsDateOfBirthError;
        public bool IsDateOfBirthError => _IsDateOfBirthError.Value;

        [Reactive]
        public string Address { get; set; }
        readonly ObservableAsPropertyHelper<bool> _IsAddressError;
        public bool IsAddressError => _IsAddressError.Value;

        [Reactive]
        public ImageSource ImageProfile { get; set; }

        [Reactive]
        public ImageSource ImageKtp { get; set; }

        /// <summary>
        /// Slot key to uploaded URL, from the shared images dictionary; it has no value until the
        /// first upload succeeds.
        /// </summary>
        [ObservableAsProperty]
        public IDictionary<string, string> SavedImages { get; }
    }
}

/*
 * A view model for editing one patient. It copies the given Patient into bindable fields and
 * checks each field with its own reactive validator, and the combined result gates the Save
 * command. Save calls UpdatePatient with the current values and any uploaded picture, then
 * navigates back. Delete only opens a confirmation popup; a yes answer, wired only while the view
 * is active, runs DeletePatient, shows a message and goes back. Changing the picture chains a
 * camera-or-gallery popup, _PickImage (permission check, pick, preview) and _SaveImage (upload),
 * which stores the returned reference in _SavedImage for the next Save.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using static QuabeDex.Controls.GenderControl;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Extensions;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using QuabeDex.Services.Profiles;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Validations;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using Xamarin.Forms;

namespace QuabeDex.Modules.Account
{
    public class EditPatientViewModel : BaseViewModel
    {
        #region Global Variable

        private readonly IPatientService _PatientService;
        private readonly IProfileService _ProfileService;
        private readonly IPopupViewStackService _PopupViewStackService;
        /// <summary>
        /// Yes/no popup for deleting. Its yes clicks are what actually trigger DeletePatient, not
        /// the Delete command itself.
        /// </summary>
        private readonly ConfirmationViewModel _ConfirmationPopupViewModel;
        /// <summary>
        /// Camera-or-gallery popup. It is assigned near the end of the constructor, but ChangeImage
        /// reads the field only when it runs, by which time it is set.
        /// </summary>
        private readonly ConfirmationViewModel _PickPictureFrom;
        /// <summary>
        /// The message is empty when the email is valid, and a resource text otherwise.
        /// </summary>
        private readonly ObservableAsPropertyHelper<(bool hasError, string errorMessage)> _EmailError;
        private readonly ObservableAsPropertyHelper<bool> _IsFirstNameError;
        private readonly ObservableAsPropertyHelper<bool> _IsLastNameError;
        private readonly ObservableAsPropertyHelper<(bool hasError, string errorMessage)> _MobileNumberError;
        private readonly ObservableAsPropertyHelper<bool> _IsGenderError;
        private readonly ObservableAsPropertyHelper<bool> _IsDateOfBirthError;
        private readonly ObservableAsPropertyHelper<bool> _IsAddressError;
        /// <summary>
        /// Asset reference returned by the last successful upload. It stays null until a picture is
        /// uploaded and is passed to UpdatePatient as is.
        /// </summary>
        private string _SavedImage;

        #endregion


        #region Constructor

        /// <summary>
        /// Services left null are resolved from Splat's Locator, so callers can inject their own.
        /// The base constructor gets the view stack, analytics service and the name "Edit Patient".
        /// </summary>
        public EditPatientViewModel(Patient patient, bool isCurrentUser, IPatientService patientService = null, IProfileService profileService = null, IPopupViewStackService popupViewStackService = null, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "Edit Patient")
        {
            _PatientService = patientService ?? Locator.Current.GetService<IPatientService>();
            _ProfileService = profileService ?? Locator.Current.GetService<IProfileService>();
            _PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();
            IsCurrentUser = isCurrentUser;

            // A patient without a picture shows the "ktp_blank" image, which the upload error path
            // also restores.
            ImageKtp = patient.KtpPicture ?? "ktp_blank";
            FirstName = patient.FirstName;
            LastName = patient.LastName;
            Email = patient.Email;
            Mobile = patient.Mobile;
            // Gender is nullable here; if ToGender yields null, IsGenderError turns true and Save
            // stays disabled until one is chosen.
            Gender = patient.Gender.ToGender();
            DateOfBirth = patient.Dob;
            Address = patient.Address;

            _ConfirmationPopupViewModel = new ConfirmationViewModel(
                                                                    AppResources.DELETE_PATIENT_TITLE_QUESTION_TITLE_CAPS,
                                                                    AppResources.DELETE_PATIENT_DESCRIPTION_QUESTION_TITLE_CAPS,
                                                                    AppResources.YES_ALL_CAPS,
                                                                    AppResources.NO_ALL_CAPS);

            #region Validations


            // Each of these observables yields true when the field is in error, for example an
            // empty or whitespace-only first name. The combination below relies on that meaning.
            var isFirstNameError = this.WhenAnyValue(x => x.FirstName).Select(x => string.IsNullOrWhiteSpace(x));
            // ToProperty exposes the latest value for binding, while the raw observable is reused
            // in the isValid combination below.
            _IsFirstNameError = isFirstNameError.ToProperty(this, x => x.IsFirstNameError);


            var isLastNameError = this.WhenAnyValue(x => x.LastName).Select(x => string.IsNullOrWhiteSpace(x));
            _IsLastNameError = isLastNameError.ToProperty(this, x => x.IsLastNameError);

            // The email check has two levels. An empty email gives "insert email"; a non-empty
            // email that fails the format check gives "insert valid email". A valid email carries
            // an empty message.
            var isEmailError = this.WhenAnyValue(x => x.Email)
                                   .Select(x => !String.IsNullOrWhiteSpace(x) ? (
                                                    ValidationHelper.IsEmailValid(x) ? (false, string.Empty) : (true, AppResources.INSERT_VALID_EMAIL)) : (true, AppResources.INSERT_EMAIL));
            _EmailError = isEmailError.ToProperty(this, x => x.EmailError);


            // Same two-level scheme as email: an empty number gives INSERT_MOBILE_NUMBER, and a
            // non-empty one failing IsPhoneNumberValid gives INSERT_VALID_MOBILE_NUMBER.
            var isMobileError = this.WhenAnyValue(x => x.Mobile)
                                    .Select(x => !String.IsNullOrWhiteSpace(x) ?
                                                    ValidationHelper.IsPhoneNumberValid(x) ? (false, string.Empty) : (true, AppResources.INSERT_VALID_MOBILE_NUMBER) :
                                                    (true, AppResources.INSERT_MOBILE_NUMBER));

            _MobileNumberError = isMobileError.ToProperty(this, x => x.MobileNumberError);

            // Null means no date was picked; any non-null date passes, with no range check.
            var isDateOfBirthError = this.WhenAnyValue(x => x.DateOfBirth).Select(x => x == null);
            _IsDateOfBirthError = isDateOfBirthError.ToProperty(this, x => x.IsDateOfBirthError);

            var isGenderError = this.WhenAnyValue(x => x.Gender).Select(x => x == null);
            _IsGenderError = isGenderError.ToProperty(this, x => x.IsGenderError);

            var isAddressError = this.WhenAnyValue(x => x.Address).Select(x => string.IsNullOrWhiteSpace(x));
            _IsAddressError = isAddressError.ToProperty(this, x => x.IsAddressError);

            // CombineLatest emits only once all seven sources have a value. WhenAnyValue emits the
            // current value at once, so isValid is known from construction. For the tuple sources
            // only Item1 counts. Example: every field filled but email "abc" gives (true,
            // INSERT_VALID_EMAIL), so isValid is false and Save is disabled.
            var isValid = isFirstNameError
                .CombineLatest(isLastNameError, isEmailError, isMobileError, isDateOfBirthError, isAddressError, isGenderError,
                               (firstNameError, lastNameError, emailError, mobileError, dateOfBirthError, addressError, genderError) => !firstNameError && !lastNameError && !emailError.Item1 &&
                                                                                                                                       !mobileError.Item1 && !dateOfBirthError && !addressError &&
                                                                                                                                       !genderError);

            #endregion


            #region Data Event

            Save = ReactiveCommand.CreateFromObservable(() =>
                                                        {
                                                            // The analytics event uses the id and the name
                                                            // passed to the constructor, not the edited names.
                                                            FirebaseAnalyticService.SendEvent("edit_patient", new System.Collections.Generic.Dictionary<string, string>
                                                                                                                    { { "patient_id", patient.PatientId }, { "patient_name", patient.FirstName.ToFullName(patient.LastName) }});
                                                            
                                                            // The loading indicator is started fire-and-forget;
                                                            // it is ended in the success pipeline below or by
                                                            // LoadingDataFailed.
                                                            Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                                                            // Gender is non-null here because isValid requires
                                                            // it, and it is sent as its enum name in lower case.
                                                            // _SavedImage is null unless a picture was uploaded
                                                            // in this session.
                                                            return _PatientService.UpdatePatient(patient.PatientId, FirstName, LastName, Email, Mobile, DateOfBirth, Address, Gender.ToString().ToLowerInvariant(), null, _SavedImage);
                                                        }
                                                      , isValid);

            // Only successful saves reach here: the loading indicator is closed, then GoBack runs
            // on the main thread.
            Save.SelectMany(_ => Interactions.LoadingDataFinished.Handle(Unit.Default)).Select(_ => Unit.Default).ObserveOn(RxApp.MainThreadScheduler).InvokeCommand(GoBack);

            // A failed update is routed to LoadingDataFailed and does not navigate, so the user
            // stays on the form.
            Save.ThrownExceptions.SelectMany(ex => Interactions.LoadingDataFailed.Handle(ex)).Subscribe();


            Delete = ReactiveCommand.CreateFromObservable(() => _PopupViewStackService.PushPopup(_ConfirmationPopupViewModel));

            DeletePatient = ReactiveCommand.CreateFromObservable(() =>
                                                                 {
                                                                     Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();

                                                                     // Loading is finished inside Do, so it runs only on
                                                                     // a successful result; errors take the
                                                                     // ThrownExceptions path below.
                                                                     return _PatientService.DeletePatient(patient.PatientId)
                                                                                           .Do(_ => Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe());
                                                                 });

            // The service's string result becomes the alert text. An empty or whitespace result,
            // for example "", is replaced by SELECTED_PATIENT_HAS_BEEN_DELETED. GoBack runs after
            // the alert interaction completes.
            DeletePatient.SelectMany(x =>
                                    {
                                        var message = x;
                                        if(string.IsNullOrWhiteSpace(message))
                                            message = AppResources.SELECTED_PATIENT_HAS_BEEN_DELETED;
                                        return Interactions.ShowMessage.Handle(new AlertInfo(message));
                                    })
                         .Select(_ => Unit.Default)
                         .ObserveOn(RxApp.MainThreadScheduler)
                         .InvokeCommand(GoBack);

            // A failed delete shows the failure through LoadingDataFailed and does not navigate.
            DeletePatient.ThrownExceptions.SelectMany(x => Interactions.LoadingDataFailed.Handle(x)).Subscribe();


            // Uploads the picked file under a fresh GUID string as its name.
            _SaveImage = ReactiveCommand.CreateFromObservable<MediaFile, Unit>(arg =>
                                                                               {
                                                                                   Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                                                                                   return _ProfileService.SendAsset(arg, Guid.NewGuid().ToString())
                                                                                                         .Do(x => { _SavedImage = x.Image; Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe(); })
                                                                                                         .Select(a => Unit.Default);
                                                                               });

            // The picked picture was already previewed by _PickImage, so a failed upload resets
            // the preview to the placeholder. _SavedImage keeps its previous value.
            _SaveImage.ThrownExceptions.SelectMany(ex =>
                                                   {
                                                       ImageKtp = "ktp_blank";
                                                       this.Log().Write(ex, $"{VmName}/_SaveImage", LogLevel.Error);
                                                       return Interactions.LoadingDataFailed.Handle(ex);
                                                   }).Subscribe();


            ChangeImage = ReactiveCommand.CreateFromObservable(() => _PopupViewStackService.PushPopup(_PickPictureFrom));

            ChangeImage.ThrownExceptions.SelectMany(ex =>
                                                    {
                                                        this.Log().Write(ex, $"{VmName}/ChangeImage", LogLevel.Error);
                                                        return Interactions.LoadingDataFailed.Handle(ex);
                                                    }).Subscribe();


            // The argument is Camera or Storage from the popup. The permission is checked first,
            // then the image is fetched after switching to the main thread, and Do previews it
            // from the file stream before the upload.
            _PickImage = ReactiveCommand.CreateFromObservable((Permission arg) =>
                                                              {
                                                                  return MediaExtension.CheckMediaPermission(arg)
                                                                                       .ToObservable()
                                                                                       .ObserveOn(RxApp.MainThreadScheduler)
                                                                                       .SelectMany(_ => MediaExtension.GetImage(arg).ToObservable())
                                                                                       .Do(x => ImageKtp = ImageSource.FromStream(x.GetStream));
                                                              });

            // Each picked file ends the loading started by the popup click and is handed to
            // _SaveImage, which starts loading again for the upload.
            _PickImage.Do(_ => Interactions.LoadingDataFinished.Handle(Unit.Default).Subscribe()).InvokeCommand(_SaveImage);

            _PickImage.ThrownExceptions.SelectMany(ex =>
                                                   {
                                                       this.Log().Write(ex, $"{VmName}/_PickImage", LogLevel.Error);

                                                       // An OperationCanceledException, from the permission
                                                       // check or the pick, just closes the loading
                                                       // indicator without a failure message; other errors
                                                       // go to LoadingDataFailed.
                                                       if(ex is OperationCanceledException)
                                                           return Interactions.LoadingDataFinished.Handle(Unit.Default);

                                                       return Interactions.LoadingDataFailed.Handle(ex);
                                                   }).Subscribe();


            // Camera is the yes button and gallery the other; both use the WhiteRoundedButton
            // style from the application resources.
            _PickPictureFrom = new ConfirmationViewModel(AppResources.TAKE_PICTURE_TITLE_CAPS,
                                                         AppResources.TAKE_PICTURE_DESC,
                                                         AppResources.CAMERA,
                                                         (Style) Application.Current.Resources["WhiteRoundedButton"],
                                                         AppResources.GALLERY,
                                                         (Style) Application.Current.Resources["WhiteRoundedButton"]);

            // Loading starts on every click, but Throttle passes a click on only after 500 ms with
            // no further click, so a double tap leads to one pick. IsYes maps to
            // Permission.Camera, anything else to Permission.Storage.
            _PickPictureFrom.ConfirmationClicked
                            .Do(_ => Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe())
                            .Throttle(TimeSpan.FromMilliseconds(500))
                            .Select(x => x.IsYes ? Permission.Camera : Permission.Storage)
                            .InvokeCommand(_PickImage);

            #endregion


            // The delete confirmation is subscribed only while the view is active and disposed on
            // deactivation, so yes clicks are handled only while the view is shown.
            this.WhenActivated(disposable =>
                               {
                                   _ConfirmationPopupViewModel.ConfirmationClicked
                                                              .Where(x => x.IsYes)
                                                              .Select(_ => Unit.Default)
                                                              .InvokeCommand(DeletePatient)
                                                              .DisposeWith(disposable);
                               });
        }

        #endregion


        #region Event Command

        public ReactiveCommand<Unit, Unit> Save { get; }
        public ReactiveCommand<Unit, Unit> Delete { get; }
        /// <summary>
        /// Emits the message string returned by DeletePatient, which the pipeline above turns into
        /// an alert.
        /// </summary>
        public ReactiveCommand<Unit, string> DeletePatient { get; }
        public ReactiveCommand<Unit, Unit> ChangeImage { get; }
        /// <summary>
        /// Private link in the picture chain, invoked only by _PickImage's results.
        /// </summary>
        private ReactiveCommand<MediaFile, Unit> _SaveImage { get; }
        private ReactiveCommand<Permission, MediaFile> _PickImage { get; }

        #endregion


        #region BindableProperties


        public bool IsCurrentUser { get; }

        /// <summary>
        /// Holds a string image name at first, through ImageSource's implicit conversion from
        /// string, and a stream-based source after a pick.
        /// </summary>
        [Reactive]
        public ImageSource ImageKtp { get; set; }

        [Reactive]
        public string Email { get; set; }

        /// <summary>
        /// hasError drives the validation state and errorMessage the shown text; both change on
        /// every Email edit.
        /// </summary>
        public (bool hasError, string errorMessage) EmailError => _EmailError.Value;

        [Reactive]
        public string FirstName { get; set; }

        public bool IsFirstNameError => _IsFirstNameError.Value;

        [Reactive]
        public string LastName { get; set; }

        public bool IsLastNameError => _IsLastNameError.Value;

        [Reactive]
        public string Mobile { get; set; }

        public (bool hasError, string errorMessage) MobileNumberError => _MobileNumberError.Value;


        [Reactive]
        public Gender? Gender { get; set; }

        public bool IsGenderError => _IsGenderError.Value;

        [Reactive]
        public DateTimeOffset? DateOfBirth { get; set; }

        public bool IsDateOfBirthError => _IsDateOfBirthError.Value;

        [Reactive]
        public string Address { get; set; }

        public bool IsAddressError => _IsAddressError.Value;

        #endregion
    }
}

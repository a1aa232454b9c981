/*
 * Backs a patient form that either shows an existing patient or collects a new one. The
 * constructor copies any given patient into the reactive properties, turns each property into an
 * error stream exposed through an ObservableAsPropertyHelper, and combines all seven streams into
 * the condition that enables Save. Save starts a loading indicator and calls the patient service.
 * On success it ends loading and runs GoBack on the main thread, while failures go to the
 * loading-failed interaction. Activation reports the page to analytics under a name picked by
 * read-only mode.
 */
using QuabeDex.Services.Profiles;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Validations;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Extensions;
using Humanizer;
using QuabeDex.Resx;
using System.Reactive.Disposables;
using QuabeDex.Data.Models.Accounts;
using static QuabeDex.Controls.GenderControl;

namespace QuabeDex.Modules.Account
{
    public class AddPatientViewModel : BaseViewModel
    {
        #region Private Readonly Fields

        private readonly IPatientService _PatientService;
        /// <summary>
        /// Holds the latest (Error, Message) pair for Email; Message is empty whenever Error is
        /// false.
        /// </summary>
        private readonly ObservableAsPropertyHelper<(bool Error, string Message)> _EmailError;
        private readonly ObservableAsPropertyHelper<bool> _IsFirstNameError;
        private readonly ObservableAsPropertyHelper<bool> _IsLastNameError;
        private readonly ObservableAsPropertyHelper<bool> _IsGenderError;
        private readonly ObservableAsPropertyHelper<(bool Error, string Message)> _MobileNumberError;
        private readonly ObservableAsPropertyHelper<bool> _IsDateOfBirthError;
        private readonly ObservableAsPropertyHelper<bool> _IsAddressError;

        #endregion

        /// <summary>
        /// Services left null are resolved from the Splat locator. Passing a patient makes the form
        /// read-only and fills the fields before the error streams below are created.
        /// </summary>
        public AddPatientViewModel(
            Patient patient = null,
            IPatientService patientService = default,
            IViewStackService viewStackService = default,
            IFirebaseAnalyticService firebaseAnalyticService = default) : base(viewStackService, firebaseAnalyticService)
        {
            _PatientService = patientService ?? Locator.Current.GetService<IPatientService>();
            IsReadOnly = patient != null;
            
            if(patient != null)
            {
                FirstName = patient.FirstName;
                LastName = patient.LastName;
                Email = patient.Email;
                Mobile = patient.Mobile;
                Gender = patient.Gender.ToGender();
                DateOfBirth = patient.Dob;
                Address = patient.Address;
            }

            // A required text field counts as an error when it is null, empty or only whitespace;
            // for example FirstName "  " gives true.
            var firstNameError = this.WhenAnyValue(x => x.FirstName)
                .Select(x => string.IsNullOrWhiteSpace(x));

            _IsFirstNameError = firstNameError.ToProperty(this, nameof(IsFirstNameError));

            var lastNameError = this.WhenAnyValue(x => x.LastName)
                .Select(x => string.IsNullOrWhiteSpace(x));

            _IsLastNameError = lastNameError.ToProperty(this, nameof(IsLastNameError));

            // Empty input and malformed input give different messages: blank yields INSERT_EMAIL,
            // text that fails IsEmailValid yields INSERT_VALID_EMAIL, valid text yields (false,
            // "").
            var emailError = this.WhenAnyValue(x => x.Email)
                .Select(x => !string.IsNullOrWhiteSpace(x) ? ValidationHelper.IsEmailValid(x) ? (false, string.Empty) : (true, AppResources.INSERT_VALID_EMAIL) : (true, AppResources.INSERT_EMAIL));

            _EmailError = emailError.ToProperty(this, nameof(EmailError));

            // Same three-way rule as email: blank, invalid format, or valid with an empty message.
            var mobileNumberError = this.WhenAnyValue(x => x.Mobile)
                .Select(x => !string.IsNullOrWhiteSpace(x) ? ValidationHelper.IsPhoneNumberValid(x) ? (false, string.Empty) : (true, AppResources.INSERT_VALID_MOBILE_NUMBER) : (true, AppResources.INSERT_MOBILE_NUMBER));

            _MobileNumberError = mobileNumberError.ToProperty(this, nameof(MobileNumberError));

            // Gender and DateOfBirth count as errors only while they hold no value.
            var genderError = this.WhenAnyValue(x => x.Gender)
                .Select(x => !x.HasValue);

            _IsGenderError = genderError.ToProperty(this, nameof(IsGenderError));

            var dateOfBirthError = this.WhenAnyValue(x => x.DateOfBirth)
                .Select(x => !x.HasValue);

            _IsDateOfBirthError = dateOfBirthError.ToProperty(this, nameof(IsDateOfBirthError));

            var addressError = this.WhenAnyValue(x => x.Address)
                .Select(x => string.IsNullOrWhiteSpace(x));

            _IsAddressError = addressError.ToProperty(this, nameof(IsAddressError));

            // CombineLatest emits only after all seven streams have produced a value, then
            // re-evaluates on every change. Save is enabled when no stream reports an error. A
            // read-only form always enables it, whatever the fields hold.
            var canSave = Observable.CombineLatest(
                firstNameError,
                lastNameError,
                emailError,
                mobileNumberError,
                dateOfBirthError,
                addressError,
                genderError,
                (firstNameError, lastNameError, emailError, mobileError, dateOfBirthError, addressError, genderError) => IsReadOnly || !(firstNameError || lastNameError || emailError.Item1 || mobileError.Item1 || dateOfBirthError || addressError || genderError));

            Save = ReactiveCommand.CreateFromObservable(() =>
            {
                // Starts the loading indicator; the interaction fires on subscription and its
                // result is ignored.
                Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();

                // An existing patient with both a medical record and a date of birth is added by
                // that code and date alone. Every other case, including every new patient, sends
                // the typed fields. Gender is sent as its enum name in lowercase.
                if (!string.IsNullOrWhiteSpace(patient?.MedicalRecord) && patient?.Dob != null)
                    return _PatientService.AddPatientByMRCode(patient.MedicalRecord, patient.Dob.Value);

                return _PatientService.AddPatient(FirstName, LastName, Email, Mobile, DateOfBirth, Address, Gender.ToString().ToLowerInvariant());
            }, canSave);

            // After each successful save the loading-finished interaction runs and its result is
            // replaced by Unit. GoBack is then invoked on the main thread. The cast requires
            // GoBack to be a command that takes and returns Unit.
            Save.SelectMany(arg => Interactions.LoadingDataFinished.Handle(Unit.Default))
                .Select(_ => Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .InvokeCommand((ReactiveCommandBase<Unit, Unit>)GoBack);

            // Failures from the service surface here rather than in the success pipeline above, so
            // a failed save reports through LoadingDataFailed and GoBack is not invoked.
            Save.ThrownExceptions
                .SelectMany(ex => Interactions.LoadingDataFailed.Handle(ex))
                .Subscribe();

            // Each activation sends one analytics page event, named by whether the form is
            // read-only.
            this.WhenActivated(disposable =>
            {
                if (IsReadOnly)
                    FirebaseAnalyticService.SendPage<AddPatientViewModel>("Read Patient", this);
                else FirebaseAnalyticService.SendPage<AddPatientViewModel>("Add Patient", this);
            });
        }

        /// <summary>
        /// Emits the Patient returned by whichever service call the command chose.
        /// </summary>
        public ReactiveCommand<Unit, Patient> Save { get; }

        public bool IsReadOnly { get; }

        [Reactive] public string Email { get; set; }

        public (bool Error, string Message) EmailError => _EmailError.Value;

        [Reactive] public string FirstName { get; set; }

        public bool IsFirstNameError => _IsFirstNameError.Value;

        [Reactive] public string LastName { get; set; }

        public bool IsLastNameError => _IsLastNameError.Value;

        [Reactive] public Gender? Gender { get; set; }

        public bool IsGenderError => _IsGenderError.Value;

        [Reactive] public string Mobile { get; set; }

        public (bool Error, string Message) MobileNumberError => _MobileNumberError.Value;

        [Reactive] public DateTimeOffset? DateOfBirth { get; set; }

        public bool IsDateOfBirthError => _IsDateOfBirthError.Value;

        [Reactive] public string Address { get; set; }

        public bool IsAddressError => _IsAddressError.Value;
    }
}

/*
 * Popup view model that collects an MR code and a date of birth and enables a check only when both
 * are filled in. A successful check ends the loading indicator, closes the popup and opens the
 * add-patient page with the returned patient, while errors are logged and reported as a failed
 * load. Skip closes the popup and opens an empty add-patient page.
 */
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Services.Profiles;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;
using Unit = System.Reactive.Unit;

namespace QuabeDex.Modules.Account
{
    public class CheckMRCodeViewModel : BasePopupViewModel
    {
        private readonly IPatientService _PatientService;

        private readonly ObservableAsPropertyHelper<bool> _IsMRCodeError;
        [Reactive] public string MRCode { get; set; }
        public bool IsMRCodeError => _IsMRCodeError.Value;

        private readonly ObservableAsPropertyHelper<bool> _IsDateOfBirthError;
        [Reactive] public DateTimeOffset? DateOfBirth { get; set; }
        public bool IsDateOfBirthError => _IsDateOfBirthError.Value;

        public ReactiveCommand<Unit, Patient> Check { get; }
        public ReactiveCommand<Unit, Unit> Skip { get; }

        public CheckMRCodeViewModel(
            IPatientService patientService = null,
            IPopupViewStackService popupViewStackService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null


            ) : base(popupViewStackService, viewStackService, firebaseAnalyticService, "Check MR Code")
        {
            // Falls back to the Splat locator when no service is injected.
            _PatientService = patientService ?? Locator.Current.GetService<IPatientService>();

            // Null, empty or whitespace-only input such as "  " counts as an error.
            var isMRCodeError = this.WhenAnyValue(x => x.MRCode).Select(x => string.IsNullOrWhiteSpace(x));
            _IsMRCodeError = isMRCodeError.ToProperty(this, nameof(IsMRCodeError));

            var isDateOfBirthError = this.WhenAnyValue(x => x.DateOfBirth).Select(x => !x.HasValue);
            _IsDateOfBirthError = isDateOfBirthError.ToProperty(this, nameof(IsDateOfBirthError));

            // WhenAnyValue emits the current values at once, so the command starts disabled until
            // both inputs are valid.
            var canExecute = Observable.CombineLatest(
                isMRCodeError,
                isDateOfBirthError,
                (mrCodeError, dateOfBirthError) => !mrCodeError && !dateOfBirthError)
                ;

            Check = ReactiveCommand.CreateFromObservable(() =>
            {
                // The loading interaction is started without waiting for it; canExecute ensures
                // DateOfBirth has a value here.
                Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();

                return _PatientService.CheckMRCode(MRCode, DateOfBirth.Value);
            }, canExecute);

            // Concat runs the steps in order: finish loading, close the popup, then open the
            // add-patient page.
            Check.SelectMany(x =>
                    Interactions.LoadingDataFinished.Handle(Unit.Default)
                        .Select(_ => Unit.Default)
                        .Concat(PopupViewStackService.PopPopup(true))
                        .Concat(ViewStackService.PushPage(new AddPatientViewModel(x)))
                )
                .Subscribe();

            // Handling ThrownExceptions keeps failures out of ReactiveUI's default exception
            // handler.
            Check.ThrownExceptions.SelectMany(x =>
            {
                this.Log().Write(x, $"{VmName}/{nameof(Check)}", Splat.LogLevel.Error);
                return Interactions.LoadingDataFailed.Handle(x);
            }).Subscribe();

            // Skip has no execution condition, so it is always enabled.
            Skip = ReactiveCommand.CreateFromObservable(() =>
                PopupViewStackService.PopPopup(true)
                        .Concat(ViewStackService.PushPage(new AddPatientViewModel()))
            );
        }
    }
}

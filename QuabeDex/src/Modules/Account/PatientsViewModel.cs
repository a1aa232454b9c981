/*
 * Shows the patient list from the patient service and lets the user open a patient for editing or,
 * in check mode, tick patients and delete them after a confirmation popup. While the view is
 * active, the service's Patients cache is turned into PatientItemViewModel rows and bound to
 * Patients. Tapping a row either toggles its tick or pushes an edit page. DeleteSelectedPatient
 * only opens the popup; answering Yes runs _DeletePatient, which deletes the ticked ids, shows a
 * message and then reruns GetPatients. The list binding and the Yes handler exist only between
 * activation and deactivation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Lorvobex;
using Lorvobex.AuthenticationService;
using DynamicData;
using FFImageLoading;
using Lorvobex.AuthenticationService.Models;
using FFImageLoading.Forms;
using QuabeDex.Common;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using QuabeDex.Services.Profiles;
using QuabeDex.ViewCells;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ReactiveUI;
using ReactiveUI.XamForms;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using Xamarin.Forms;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ZXing;

namespace QuabeDex.Modules.Account
{
    /// <summary>
    /// Patients, IsEmpty and the delete flow all depend on the WhenActivated pipeline having run,
    /// because that pipeline is what sets _Patients.
    /// </summary>
    public class PatientsViewModel : BaseViewModel
    {
        private readonly IPatientService _PatientService;
        private readonly User _CurrentUser;
        private readonly IPopupViewStackService _PopupViewStackService;
        private readonly ConfirmationViewModel _ConfirmationPopupViewModel;
        /// <summary>
        /// Private so it can only be reached through the Yes answer in the confirmation popup. It
        /// emits the service's reply text, which is then shown to the user.
        /// </summary>
        private readonly ReactiveCommand<Unit, string> _DeletePatient;

        /// <summary>
        /// Assigned only by Bind inside WhenActivated and otherwise left null, so code that reads
        /// it assumes the view has been activated.
        /// </summary>
        private ReadOnlyObservableCollection<PatientItemViewModel> _Patients;
        public ReadOnlyObservableCollection<PatientItemViewModel> Patients => _Patients;

        public ReactiveCommand<Unit, Unit> GetPatients { get; }
        public ReactiveCommand<Unit, Unit> AddPatient { get; }
        public ReactiveCommand<Unit, Unit> ToggleCheckMode { get; }
        public ReactiveCommand<Unit, Unit> DeleteSelectedPatient { get; }

        /// <summary>
        /// Starts true so the empty state shows until the first list result arrives.
        /// </summary>
        private bool _IsEmpty = true;
        public bool IsEmpty
        {
            get { return _IsEmpty; }
            private set { this.RaiseAndSetIfChanged(ref _IsEmpty, value); }
        }

        private bool _IsInCheckMode;
        private PatientItemViewModel _SelectedPatient;

        public bool IsInCheckMode
        {
            get { return _IsInCheckMode; }
            private set { this.RaiseAndSetIfChanged(ref _IsInCheckMode, value); }
        }

        /// <summary>
        /// DistinctUntilChanged means only a real change of mode rebuilds the rows.
        /// </summary>
        public IObservable<bool> IsInCheckModeObs { get; }

        public PatientItemViewModel SelectedPatient
        {
            get { return _SelectedPatient; }
            set { this.RaiseAndSetIfChanged(ref _SelectedPatient, value); }
        }

        public PatientsViewModel(User currentUser,
            IPatientService patientService = null,
            IPopupViewStackService popupViewStackService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "List Patient")
        {
            // Dependencies that are not passed in are resolved from the Splat locator.
            _PatientService = patientService ?? Locator.Current.GetService<IPatientService>();
            _PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();

            // The result of this command is not used here. Rows reach the view through the
            // service's Patients cache.
            GetPatients = ReactiveCommand.CreateFromObservable(() => _PatientService.GetPatients());

            GetPatients.ThrownExceptions
                .Subscribe(exception =>
                {
                    this.Log().Write(exception, VmName + "/GetPatients", Splat.LogLevel.Error);
                    // Handle returns a cold observable, so the interaction is raised only by the
                    // Subscribe call.
                    Interactions.LoadingDataFailed.Handle(exception).Subscribe();
                    return;
                });

            _CurrentUser = currentUser;
            _ConfirmationPopupViewModel = new ConfirmationViewModel(AppResources.DELETE_PATIENT_TITLE_QUESTION_TITLE_CAPS, AppResources.DELETE_PATIENT_DESCRIPTION_QUESTION_TITLE_CAPS, AppResources.YES_ALL_CAPS, AppResources.NO_ALL_CAPS);

            // Fed by the selection handler and the list pipeline with whether any row is ticked.
            // This is what enables DeleteSelectedPatient.
            var canDelete = new Subject<bool>();
            DeleteSelectedPatient = ReactiveCommand.CreateFromObservable(() => _PopupViewStackService.PushPopup(_ConfirmationPopupViewModel), canDelete);

            _DeletePatient = ReactiveCommand.CreateFromObservable(() =>
            {
                // Only ticked rows are collected. The current user's row can never be ticked, so
                // its id is never included.
                var patientIds = _Patients.Where(x => x.IsChecked).Select(x => x.Patient.PatientId);
                Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                return _PatientService.DeleteMultiplePatient(patientIds);
            });

            // Show the result of a deletion, then reload the patients
            _DeletePatient
                .SelectMany(x =>
                {
                    var message = x;
                    // A null, empty or whitespace reply from the service is replaced with the
                    // standard deleted message.
                    if (string.IsNullOrWhiteSpace(message))
                        message = AppResources.SELECTED_PATIENT_HAS_BEEN_DELETED;

                    return Interactions.ShowMessage.Handle(new AlertInfo(message));
                })
                .Select(_ => Unit.Default).InvokeCommand(GetPatients);

            _DeletePatient.ThrownExceptions
                .SelectMany(x =>
                    Interactions.LoadingDataFailed.Handle(x))
                .Subscribe();

            // Changing the mode rebuilds every row, so switching in either direction clears all
            // ticks.
            ToggleCheckMode = ReactiveCommand.Create(() => { IsInCheckMode = !_IsInCheckMode; });

            IsInCheckModeObs = this.WhenAnyValue(x => x.IsInCheckMode)
                .DistinctUntilChanged();

            AddPatient = ReactiveCommand.CreateFromObservable(() => _PopupViewStackService.PushPopup(new CheckMRCodeViewModel()));

            this.WhenAny(x => x.SelectedPatient, x => x.Value)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(patient =>
                {
                    // Clearing the selection lets the same row be tapped again. It is posted to
                    // the main thread because it happens inside this selection observer.
                    Device.BeginInvokeOnMainThread(() => SelectedPatient = null);
                    if (IsInCheckMode)
                    {
                        // We don't need to do anything if the patient is the current user
                        if (!patient.IsCurrentUser)
                        {
                            // The current user's row ignores taps in check mode, so it cannot be
                            // deleted.
                            patient.IsChecked = !patient.IsChecked;
                            // Recomputed on every tap. For example, unticking the only ticked row
                            // sends false and disables delete.
                            var any = _Patients.Any(x => x.IsChecked);
                            canDelete.OnNext(any);
                        }

                        return Observable.Return(Unit.Default);
                    }

                    // Outside check mode a tap opens the edit page and passes along whether the
                    // patient is the current user.
                    return ViewStackService.PushPage(new EditPatientViewModel(patient.Patient, patient.IsCurrentUser));
                })
                .Subscribe();

            this.WhenActivated(disposable =>
            {
                // Each change of check mode builds a new projection of the service's patient list,
                // and Switch drops the previous one, so every row is recreated with the current
                // mode; DisposeMany disposes rows that are removed or replaced. Delete follows the
                // rows that are still ticked, so recreated or deleted rows turn it off.
                IsInCheckModeObs.Select(isInCheckMode => _PatientService.Patients.Connect()
                        .ObserveOn(RxApp.TaskpoolScheduler)
                        .Transform(patient => new PatientItemViewModel(patient, isInCheckMode,
                            _CurrentUser?.PatientId.Equals(patient.PatientId, StringComparison.Ordinal) ?? false)))
                        .Switch()
                        .DisposeMany()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Bind(out _Patients)
                        .Throttle(TimeSpan.FromMilliseconds(100))
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Do(patients =>
                        {
                            IsEmpty = !_Patients.Any();
                            canDelete.OnNext(_Patients.Any(x => x.IsChecked));
                        })
                        .Subscribe().DisposeWith(disposable);

                // Subscribed per activation so the delete is triggered only by a Yes answer given
                // while the list is active.
                _ConfirmationPopupViewModel.ConfirmationClicked
                    .Where(x => x.IsYes)
                    .Select(_ => Unit.Default)
                    .InvokeCommand(_DeletePatient).DisposeWith(disposable);
            });
        }
    }
}

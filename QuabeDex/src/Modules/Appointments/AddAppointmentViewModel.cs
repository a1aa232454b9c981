/*
 * Drives a form for booking an appointment. The user picks a patient, then either a recommended
 * doctor (by hospital and date) or a manually chosen doctor (by speciality), a visit type, a
 * schedule date and a time, and then submits. The constructor wires this as reactive pipelines:
 * each Selected* property feeds a "filled" observable, and these combine to start the doctor,
 * schedule and booking commands and to enable the submit command. Choosing a hospital or switching
 * modes resets the selections that depend on it, so later choices are rebuilt from earlier ones.
 * Patients, specialities and hospitals are mirrored from service caches into read-only collections
 * bound on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using QuabeDex.Common.Enums;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Extensions;
using QuabeDex.Modules.Account;
using QuabeDex.Modules.Doctor;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using QuabeDex.Services.Appointments;
using QuabeDex.Services.Doctors;
using QuabeDex.Services.Hospitals;
using QuabeDex.Services.Profiles;
using QuabeDex.Services.WebView;
using QuabeDex.ViewCells;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Language;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using Splat;

namespace QuabeDex.Modules.Appointments
{
    /// <summary>
    /// View model for the appointment form. Its behaviour is set up in the constructor and
    /// afterwards reacts to property changes.
    /// </summary>
    public class AddAppointmentViewModel : BaseViewModel
    {
        private readonly IPatientService _PatientService;
        private readonly ISpecialityService _SpecialityService;
        private readonly IHospitalsService _HospitalService;
        private readonly IDoctorService _DoctorService;
        private readonly ILanguageService _LanguageService;
        private readonly IOpenWebView _OpenWebView;
        private readonly IMakeAppointmentService _MakeAppointmentService;

        private readonly IPopupViewStackService _PopupViewStackService;

        /// <summary>
        /// Holds the long-lived subscriptions (cache bindings, selection pipelines and the popup
        /// handler) so that Dispose can end them together.
        /// </summary>
        private readonly CompositeDisposable _Disposables;
        
        /// <summary>
        /// Popup pushed by MakeTeleophAppointment when the first patient has no KtpPicture. A Yes
        /// answer on it runs the profile-edit navigation wired in the constructor.
        /// </summary>
        private readonly ConfirmationViewModel _ConfirmationPopupViewModel;

        #region Services Object

        private readonly ReactiveCommand<Unit, QuabeDex.Data.Models.Doctors.Doctor> _GetRandomDoctor;
        private readonly ReactiveCommand<Unit, Unit> _GetHospitals;
        private readonly ReactiveCommand<Unit, IEnumerable<DoctorSchedule>> _GetDoctorSchedules;
        private readonly ReactiveCommand<Unit, IEnumerable<string>> _GetAvailableTimeSlot;
        private readonly ReactiveCommand<Appointment, Unit> _GoDetailAppointment;

        /// <summary>
        /// True while a doctor passed to the constructor is being applied. It stops the speciality
        /// pipeline from clearing that doctor until a speciality has been chosen, then drops to
        /// false.
        /// </summary>
        private bool _IsInParsingDoctor = false;

        #endregion

        #region Filters

        private readonly ReadOnlyObservableCollection<PatientDropDownItemViewModel> _Patients;
        /// <summary>
        /// Backing fields for two pairs of mutually exclusive flags. The property setters keep at
        /// most one flag of each pair true.
        /// </summary>
        private bool _IsRecommendDoctorSelected;
        private bool _IsChooseDoctorSelected;
        private bool _IsAdultVisitTypeSelected;
        private bool _IsChildrenVisitTypeSelected;

        private readonly ReadOnlyObservableCollection<FilterItemViewModel> _Specialities;
        /// <summary>
        /// Starts true and is set false by GoToChooseDoctor. Nothing in this class reads it.
        /// </summary>
        [Reactive] public bool IsReloadData { get; set; } = true;
        private readonly ReadOnlyObservableCollection<FilterItemViewModel> _Hospitals;
        #endregion

        /// <summary>
        /// Reset to false on every speciality change.
        /// </summary>
        public bool IsFromFindDoctor { get; set; }
        public AddAppointmentViewModel(AppointmentDoctor appointmentDoctor = null,
            IPatientService patientService = null, IDoctorService doctorService = null, IHospitalsService hospitalService = null,
            ISpecialityService specialityService = null, ILanguageService languageService = null,
            IOpenWebView openWebView = null, IMakeAppointmentService makeAppointmentService = null, IPopupViewStackService popupViewStackService = null,
            IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) 
            : base(viewStackService, firebaseAnalyticService, title: "Create Appointment")
        {
            // Created before IsChooseDoctorSelected is set below, because that setter ends in
            // ParsePatientVisitType, which clears both collections.
            DoctorSchedules = new ObservableCollection<DoctorDateScheduleDropdownItemViewModel>();

            DoctorTimeSchedules = new ObservableCollection<string>();

            // Pushes the profile editor. It is only reached through the confirmation popup's Yes
            // answer.
            var goEditProfile = ReactiveCommand.CreateFromObservable(() =>
                ViewStackService.PushPage(new EditProfileViewModel(),
                    null, false));

            goEditProfile.ThrownExceptions
                .Do(ex => this.Log().Write(ex, $"{VmName}/goEditProfile", LogLevel.Error))
                .Subscribe();
            
            _Disposables = new CompositeDisposable();
            _ConfirmationPopupViewModel = new ConfirmationViewModel(AppResources.FILL_KTP_REQUEST,
                AppResources.FILL_KTP_DESCRIPTION, AppResources.YES_ALL_CAPS, AppResources.CANCEL_ALL_CAPS);
            
            // A Yes answer on the popup runs goEditProfile. Any other answer is dropped.
            _ConfirmationPopupViewModel.ConfirmationClicked
                .Where(x => x.IsYes)
                .Select(_ => Unit.Default)
                .InvokeCommand(goEditProfile)
                .DisposeWith(_Disposables);

            // Services passed in are used as given. Any left null are resolved from the Splat
            // locator.
            _PatientService = patientService ?? Locator.Current.GetService<IPatientService>();
            _HospitalService = hospitalService ?? Locator.Current.GetService<IHospitalsService>();
            _SpecialityService = specialityService ?? Locator.Current.GetService<ISpecialityService>();
            _DoctorService = doctorService ?? Locator.Current.GetService<IDoctorService>();
            _LanguageService = languageService ?? Locator.Current.GetService<ILanguageService>();
            _OpenWebView = openWebView ?? Locator.Current.GetService<IOpenWebView>();
            _MakeAppointmentService = makeAppointmentService ?? Locator.Current.GetService<IMakeAppointmentService>();
            _PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();

            // Records whether a doctor was handed in. The speciality and hospital bindings below
            // use this to preselect that doctor's speciality, hospital and the doctor itself.
            _IsInParsingDoctor = appointmentDoctor != null;

            // With a doctor given, the form starts in manual-choice mode, and the setter also
            // turns recommend mode off and runs ParseDoctorAppointmentType. Without a doctor, both
            // modes stay off until activation.
            IsChooseDoctorSelected = appointmentDoctor != null;
            GenerateVisitTypes();
            // Read once here. Schedule items built later always use this language, even if the
            // language changes while the page is open.
            var currentLanguage = _LanguageService.GetCurrentLanguage();

            GetMyPatients = ReactiveCommand.CreateFromObservable(() =>
                _PatientService.GetPatients());

            // Failures are logged and then shown through LoadingDataFailed. The interaction is
            // subscribed through SelectMany so that it is actually raised. The other commands
            // below follow the same pattern.
            GetMyPatients.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/GetMyPatients", LogLevel.Error);

                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            // The command's executing flag is passed to ShowLoading on every change. The other
            // commands repeat this.
            GetMyPatients.IsExecuting.Subscribe(x => x.ShowLoading());

            // The flag is set only when it is off, so a repeated tap does not rerun
            // ParseDoctorAppointmentType and wipe the current selections. The next three commands
            // guard the same way.
            SelectRecommendDoctor = ReactiveCommand.Create(() =>
            {
                if (!IsRecommendDoctorSelected)
                {
                    IsRecommendDoctorSelected = true;
                }

                return Unit.Default;
            });

            SelectChooseDoctorManually = ReactiveCommand.Create(() =>
            {
                if (!IsChooseDoctorSelected)
                {
                    IsChooseDoctorSelected = true;
                }

                return Unit.Default;
            });

            // The guard skips ParsePatientVisitType when this visit type is already chosen, which
            // keeps the current date and time selections.
            SelectAdultVisitType = ReactiveCommand.Create(() =>
            {
                if (!IsAdultVisitTypeSelected)
                {
                    IsAdultVisitTypeSelected = true;
                }

                return Unit.Default;
            });

            SelectChildrenVisitType = ReactiveCommand.Create(() =>
            {
                if (!IsChildrenVisitTypeSelected)
                {
                    IsChildrenVisitTypeSelected = true;
                }

                return Unit.Default;
            });

            GetAllDoctorSpecialities = ReactiveCommand.CreateFromObservable(() =>
                _SpecialityService.GetSpecialities());

            GetAllDoctorSpecialities.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/GetAllDoctorSpecialities", LogLevel.Error);

                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            GetAllDoctorSpecialities.IsExecuting.Subscribe(x => x.ShowLoading());

            // availableOnly is read from the recommend flag each time the command runs. The
            // command returns only Unit; the hospitals themselves are read from
            // _HospitalService.Hospitals by the binding further down.
            _GetHospitals = ReactiveCommand.CreateFromObservable(() =>
                _HospitalService.GetHospitals(availableOnly: _IsRecommendDoctorSelected));

            // After a failed load and its error display, schedule and time data are cleared so
            // that nothing from an earlier hospital remains.
            _GetHospitals.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/_GetHospitals", LogLevel.Error);

                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe(ex =>
                {
                    DoctorSchedules.Clear();
                    DoctorTimeSchedules.Clear();
                    SelectedDoctorSchedule = null;
                    SelectedDoctorTimeSchedule = null;
                });

            _GetHospitals.IsExecuting.Subscribe(x => x.ShowLoading());

            // Loads hospitals once at construction. At this point recommend mode is always off, so
            // this first call passes availableOnly as false.
            Observable.Return(Unit.Default)
                .InvokeCommand(_GetHospitals)
                .DisposeWith(_Disposables);
            
            var isPatientFilled = this.WhenAnyValue(x => x.SelectedPatient)
                .Select(x => x != null);
            
            // This observable is subscribed in three places below, so the Do runs once per
            // subscriber on each hospital change. In recommend mode it clears the doctor, so a
            // doctor from the previous hospital is not kept.
            var isHospitalFilled = this.WhenAnyValue(x => x.SelectedHospital)
                .Do(_ =>
                {
                    if (_IsRecommendDoctorSelected)
                    {
                        SelectedDoctor = null;
                    }
                })
                .Select(x => x != null);

            var isSpecialityFilled = this.WhenAnyValue(x => x.SelectedSpeciality)
                .Select(x => x != null);

            var isDoctorFilled = this.WhenAnyValue(x => x.SelectedDoctor)
                .Select(x => x != null);

            var isDateForRecommendedDoctorFilled = this.WhenAnyValue(x => x.SelectedDateForRecommendedDoctor)
                .Select(x => x.HasValue);

            var isVisitTypeFilled = this.WhenAnyValue(x => x.SelectedVisitType)
                .Select(x => x != null);

            // Schedules can be fetched only once hospital, visit type and doctor are all set.
            var isCanGetDoctorSchedule = Observable.CombineLatest(isHospitalFilled, isVisitTypeFilled, isDoctorFilled,
                (selectedHospital, selectedVisitType, selectedDoctor) =>
                    selectedHospital && selectedVisitType && selectedDoctor);

            var isDoctorScheduleSelected = this.WhenAnyValue(x => x.SelectedDoctorSchedule)
                .Select(x => x != null);

            // Submit is enabled only when every field is set, except that speciality is not
            // required in recommend mode. The mode flag is read from the field whenever any input
            // emits; the flag itself is not observed. A time counts as set only when it is
            // non-blank, so " " keeps submit disabled.
            var isCanMakeAppointment = Observable.CombineLatest(isPatientFilled,
                isSpecialityFilled, isDoctorFilled, isVisitTypeFilled, isHospitalFilled, isDoctorScheduleSelected,
                this.WhenAnyValue(x => x.SelectedDoctorTimeSchedule).Select(x => !string.IsNullOrWhiteSpace(x)),
                (isPatientFilled, isSpecialityFilled, isDoctorFilled, isVisitTypeFilled, isHospitalFilled, isDoctorScheduleFilled, isTimeScheduleFilled) =>
                    isPatientFilled &&
                    (_IsRecommendDoctorSelected ? true : isSpecialityFilled) &&
                    isDoctorFilled && isVisitTypeFilled && isHospitalFilled && isDoctorScheduleFilled && isTimeScheduleFilled);

            // Reads the selected hospital id and the recommended date when it runs. It is invoked
            // by the date pipeline further down once the date has a value.
            _GetRandomDoctor = ReactiveCommand.CreateFromObservable(
                () =>
                    _DoctorService.GetRandomDoctorBySpecialityAndHospital(SelectedHospital.Id, SelectedDateForRecommendedDoctor.Value));

            // The drawn doctor becomes the checked SelectedDoctor. That fills isDoctorFilled,
            // which can in turn start the schedule fetch.
            _GetRandomDoctor
                .Do(x => SelectedDoctor = new DoctorForAppointmentItemViewModel(x, isChecked: true))
                .Subscribe();

            // On failure, the schedule and time lists are cleared before the error is logged and
            // shown, so the form does not offer dates for a doctor that was never drawn.
            _GetRandomDoctor.ThrownExceptions
                .SelectMany(ex =>
                {
                    DoctorSchedules.Clear();
                    DoctorTimeSchedules.Clear();
                    SelectedDoctorSchedule = null;
                    SelectedDoctorTimeSchedule = null;
                    this.Log().Write(ex, $"{VmName}/_GetRandomDoctor", LogLevel.Error);

                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            _GetRandomDoctor.IsExecuting.Subscribe(x => x.ShowLoading());

            // Enabled only when a speciality is set. IsReloadData is cleared before the patient
            // check, so it becomes false even when no patient is selected and nothing is pushed.
            // The current doctor id, if any, is passed along with the speciality and hospital ids
            // cast to int.
            GoToChooseDoctor = ReactiveCommand.CreateFromObservable(() =>
            {
                IsReloadData = false;
                return SelectedPatient != null ? 
                ViewStackService.PushPage(
                    new FindDoctorForAppointmentViewModel(
                        SelectedDoctor?.Id,
                        (int)SelectedSpeciality.Id, (int)SelectedHospital.Id), null, false, true) : 
                    Observable.Return(Unit.Default);
            }, isSpecialityFilled);

            GoToChooseDoctor.ThrownExceptions.Do(ex => this.Log().Write(ex, $"{VmName}/GoToChooseDoctor", LogLevel.Error)).Subscribe();
            
            // Asks the service for schedules with withCache set to true. It is triggered by the
            // throttled isCanGetDoctorSchedule pipeline below.
            _GetDoctorSchedules = ReactiveCommand.CreateFromObservable(() =>
                _DoctorService.GetDoctorSchedule(SelectedDoctor.Id, SelectedHospital.Id, SelectedVisitType.Id,
                    withCache: true));

            // Each result replaces the whole date list and resets the chosen date and time, so a
            // previous doctor's slots never survive. In recommend mode, the date the user picked
            // is preselected by matching it against each item's Id.
            _GetDoctorSchedules
                .Do(x =>
                {
                    DoctorSchedules.Clear();
                    var scheduleFiltered = x.Select(v => new DoctorDateScheduleDropdownItemViewModel(v, currentLanguage));
                    DoctorSchedules.AddRange(scheduleFiltered);
                    SelectedDoctorSchedule = null;
                    DoctorTimeSchedules.Clear();
                    SelectedDoctorTimeSchedule = null;
                    
                    if (IsRecommendDoctorSelected && DoctorSchedules.Any())
                    {
                        SelectedDoctorSchedule = DoctorSchedules
                            .FirstOrDefault(d => d.Id.Equals(SelectedDateForRecommendedDoctor));

                        // When no item matches the picked date, the no-result message is shown,
                        // but the list stays filled and the command still completes normally.
                        if (SelectedDoctorSchedule == null)
                        {
                            Interactions.LoadingDataFailed.Handle(
                                    new Exception(AppResources.APPOINTMENT_FILTER_NO_RESULT))
                                .Subscribe();
                        }
                    }
                })
                .Subscribe();
            
            _GetDoctorSchedules.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/_GetDoctorSchedules", LogLevel.Error);

                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            _GetDoctorSchedules.IsExecuting.Subscribe(x => x.ShowLoading());

            _GetAvailableTimeSlot = ReactiveCommand.CreateFromObservable(() =>
                _DoctorService.GetDoctorTimeSlot(SelectedDoctor.Id, SelectedHospital.Id, SelectedVisitType.Id,
                    SelectedDoctorSchedule.DoctorSchedule.Date, withCache: true));

            _GetAvailableTimeSlot
                .Do(x =>
                {
                    DoctorTimeSchedules.Clear();
                    DoctorTimeSchedules.AddRange(x);
                    SelectedDoctorTimeSchedule = null;
                })
                .Subscribe();

            _GetAvailableTimeSlot.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/_GetAvailableTimeSlot", LogLevel.Error);

                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            _GetAvailableTimeSlot.IsExecuting.Subscribe(x => x.ShowLoading());

            _GoDetailAppointment = ReactiveCommand.CreateFromObservable((Appointment x) =>
                ViewStackService.PushAndDestroyLastPage(new DetailAppointmentViewModel(x), isCleanStack: true));

            _GoDetailAppointment.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/_GoDetailAppointment", LogLevel.Error);
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            _GoDetailAppointment.IsExecuting.Subscribe(x => x.ShowLoading());

            // Booking on the same calendar day is refused. A schedule whose date part equals
            // today's local date throws here, and that ends this execution and surfaces through
            // ThrownExceptions below. For example, a slot later today is rejected while any slot
            // tomorrow passes.
            MakeAppointment = ReactiveCommand.CreateFromObservable(() =>
            {
                if (SelectedDoctorSchedule.DoctorSchedule.Date.Date == DateTime.Now.Date)
                    throw new Exception(AppResources.MAKE_APPOINTMENT_CANT_SAME_DAY);

                // The loading indicator is raised before the analytics event and the service call.
                Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
                    
                // Doctor and hospital ids fall back to "-" when nothing is selected.
                FirebaseAnalyticService.SendEvent("create_appointment",
                    new Dictionary<string, string>
                    {
                        {"selected_doctor_id", SelectedDoctor?.Id.ToString() ?? "-"},
                        {"selected_hospital_id", SelectedHospital?.Id.ToString() ?? "-"},
                        {"selected_patient_id", SelectedPatient.PatientId}
                    });
                
                // Ids are cast to int for the service. The chosen time text is the fifth argument
                // and PatientConcern is passed last.
                return _MakeAppointmentService.CreateAppointment((int) SelectedDoctor.Id,
                    (int) SelectedHospital.Id,
                    SelectedVisitType.Id, SelectedDoctorSchedule.Id, SelectedDoctorTimeSchedule,
                    SelectedPatient.PatientId, null, PatientConcern);

            }, isCanMakeAppointment);

            // On success, a message is shown and only the Appointment part of the result tuple is
            // passed on, on the main thread, to _GoDetailAppointment.
            MakeAppointment.SelectMany(x =>
            {
                Interactions.ShowMessage.Handle(new AlertInfo(AppResources.MAKE_APPOINTMENT_SUCCESS,
                    AppResources.DEFAULT_SUCCESS_MAKE_APPOINTMENT_MESSAGE,
                    imageName: "ic_booking_success")).Subscribe();

                return Observable.Return(x.Item1);
            }).ObserveOn(RxApp.MainThreadScheduler).InvokeCommand(_GoDetailAppointment);

            MakeAppointment.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/MakeAppointment", LogLevel.Error);
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            // If the first patient in the list has no KtpPicture, the confirmation popup is pushed
            // instead of opening the video consultation. Enablement follows the Patients count.
            MakeTeleophAppointment = ReactiveCommand.CreateFromObservable(() =>
            {
                return string.IsNullOrEmpty(_Patients.First().KtpPicture) ? 
                    _PopupViewStackService.PushPopup(_ConfirmationPopupViewModel) :
                    _OpenWebView.OpenVideoConsultation();
            }, this.WhenAnyValue(x => x.Patients).Select(x => x?.Count != 0));

            // Failures here are only logged. Unlike the other commands, no error is shown to the
            // user.
            MakeTeleophAppointment.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/MakeTeleophAppointment", LogLevel.Error);

                    return Observable.Return(Unit.Default);
                })
                .Subscribe();

            // Patient items are built off the UI thread and bound on the main thread, and
            // DisposeMany disposes each item view model when it leaves the list. When exactly one
            // patient exists it is selected automatically; with two or more, the choice is left to
            // the user.
            _PatientService.Patients.Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Transform(patient => new PatientDropDownItemViewModel(patient))
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _Patients)
                .Subscribe(a =>
                {
                    if (_Patients.Count == 1)
                    {
                        SelectedPatient = _Patients.FirstOrDefault();
                    }
                })
                .DisposeWith(_Disposables);

            // Specialities are sorted by Title before binding. While a passed-in doctor is still
            // being applied, its speciality is chosen: SpecialityId if set, otherwise the first
            // entry of the doctor's own speciality list. The doctor itself then becomes
            // SelectedDoctor.
            _SpecialityService.Specialities.Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Sort(SortExpressionComparer<Speciality>.Ascending(x => x.Title))
                .Transform(speciality =>
                    new FilterItemViewModel(
                        speciality))
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _Specialities)
                .Subscribe(x =>
                {
                    if (appointmentDoctor != null && _Specialities.Count != 0 && _IsInParsingDoctor)
                    {
                        SelectedSpeciality = _Specialities.FirstOrDefault(v =>
                            v.Id == (appointmentDoctor.SpecialityId ??
                                     appointmentDoctor.Doctor.Speciality.FirstOrDefault().Id));
                        SelectedDoctor = new DoctorForAppointmentItemViewModel(appointmentDoctor.Doctor, isChecked: true);
                    }
                })
                .DisposeWith(_Disposables);

            // Same preselection for the hospital: HospitalId if set, otherwise the first hospital
            // listed on the doctor.
            _HospitalService.Hospitals.Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Transform(hospital =>
                    new FilterItemViewModel(
                        hospital))
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _Hospitals)
                .Subscribe(a =>
                {
                    if (appointmentDoctor != null && Hospitals.Count != 0 && _IsInParsingDoctor)
                    {
                        SelectedHospital = Hospitals.FirstOrDefault(x => x.Id == (appointmentDoctor.HospitalId ?? appointmentDoctor.Doctor.Hospital.FirstOrDefault().Id));
                    }
                })
                .DisposeWith(_Disposables);
            
            // Any speciality change clears the doctor, unless a passed-in doctor is being applied,
            // and marks the selection as not coming from the doctor finder. The initial null value
            // does not end that phase. The first non-null speciality does, so later speciality
            // changes clear the doctor as usual.
            isSpecialityFilled
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ =>
                {
                    if (!_IsInParsingDoctor)
                    {
                        SelectedDoctor = null;
                    }
                    IsFromFindDoctor = false;
                })
                .Subscribe(x =>
                {
                    if (x && _IsInParsingDoctor)
                    {
                        _IsInParsingDoctor = false;
                    }
                })
                .DisposeWith(_Disposables);
            
            // When a recommended date is set, the old doctor and time list are cleared and a
            // random doctor is drawn. Clearing the date emits false, which is filtered out, so
            // nothing runs in that case.
            isDateForRecommendedDoctorFilled
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Where(x => x)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(_ =>
                {
                    SelectedDoctor = null;
                    DoctorTimeSchedules.Clear();
                    SelectedDoctorTimeSchedule = null;
                    return Unit.Default;
                })
                .InvokeCommand(_GetRandomDoctor)
                .DisposeWith(_Disposables);

            // Each non-null hospital resets the dependent selections through
            // ParseDoctorAppointmentType. Hospitals with id 1 or 2 show the visit-type choice. For
            // any other id the choice is hidden and Adult is preselected. A null hospital is
            // filtered out, so IsVisitorTypeVisible keeps its last value.
            isHospitalFilled
                .Where(x => x)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(_ =>
                {
                    ParseDoctorAppointmentType();

                    if (this.SelectedHospital.Id == 1 || this.SelectedHospital.Id == 2)
                    {
                        return true;
                    }

                    this.SelectedVisitType = this.VisitTypes.FirstOrDefault(x => x.Type == QuabeDex.Common.Enums.VisitType.Adult);
                    return false;
                })
                .ToPropertyEx(this, x => x.IsVisitorTypeVisible)
                .DisposeWith(_Disposables);

            // The throttle waits for 300 ms without changes, so setting hospital, visit type and
            // doctor in quick succession issues one fetch. For example, a hospital at 0 ms and a
            // doctor at 100 ms give a single request at about 400 ms. The filter sits after the
            // throttle, so if the last value in a burst is false, nothing is fetched.
            isCanGetDoctorSchedule
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Throttle(TimeSpan.FromMilliseconds(300))
                .Where(x => x).Select(_ => Unit.Default).InvokeCommand(_GetDoctorSchedules)
                .DisposeWith(_Disposables);

            // Tracks the collection instance created at the start of the constructor. Assigning a
            // new collection to DoctorSchedules later would not be observed.
            DoctorSchedules.ToObservableChangeSet()
                .ToCollection()
                .Select(x => x.Count != 0)
                .ToPropertyEx(this, x => x.IsDoctorScheduleAvailable)
                .DisposeWith(_Disposables);

            // A chosen date fills the time list from that schedule's own Time entries, without a
            // service call, and clears any chosen time.
            isDoctorScheduleSelected
                .Where(x => x)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(x =>
                {
                    DoctorTimeSchedules.Clear();
                    DoctorTimeSchedules.AddRange(SelectedDoctorSchedule.DoctorSchedule.Time);
                    SelectedDoctorTimeSchedule = null;
                })
                .Subscribe()
                .DisposeWith(_Disposables);

            // On activation, if neither doctor mode is on and no doctor was passed in, manual
            // choice is selected by default.
            this.WhenActivated(disposable =>
            {
                if (!IsRecommendDoctorSelected && !IsChooseDoctorSelected && appointmentDoctor == null)
                {
                    Observable.Return(Unit.Default).InvokeCommand(SelectChooseDoctorManually);
                }
            });
        }

        /// <summary>
        /// Resets everything below the hospital: speciality, doctor, visit type and both visit-type
        /// flags. Setting those flags to false runs no extra logic. The schedule state is then
        /// reset through ParsePatientVisitType.
        /// </summary>
        private void ParseDoctorAppointmentType()
        {
            SelectedSpeciality = null;
            SelectedDoctor = null;
            SelectedVisitType = null;
            IsAdultVisitTypeSelected = IsChildrenVisitTypeSelected = false;
            ParsePatientVisitType();
        }

        /// <summary>
        /// Clears the date, recommended date and time selections, and recomputes
        /// SelectedDoctorAppointmentType from the recommend flag. With selectVisitType true,
        /// SelectedVisitType follows the adult flag: Adult when it is set, otherwise Children.
        /// </summary>
        private void ParsePatientVisitType(bool selectVisitType = false)
        {
            DoctorSchedules.Clear();
            SelectedDoctorSchedule = null;
            SelectedDateForRecommendedDoctor = null;
            DoctorTimeSchedules.Clear();
            SelectedDoctorTimeSchedule = null;
            SelectedDoctorAppointmentType =
                _IsRecommendDoctorSelected ? DoctorAppointmentOptionsType.RecommendDoctor : DoctorAppointmentOptionsType.ChooseDoctorManually;
            if (selectVisitType)
            {
                SelectedVisitType = _IsAdultVisitTypeSelected
                    ? VisitTypes.FirstOrDefault(x => x.Type == QuabeDex.Common.Enums.VisitType.Adult)
                    : VisitTypes.FirstOrDefault(x => x.Type == QuabeDex.Common.Enums.VisitType.Children);
            }
        }

        /// <summary>
        /// Fixed list of two visit types, Adult then Children. The selection code looks them up by
        /// Type, not by position.
        /// </summary>
        private void GenerateVisitTypes()
        {
            VisitTypes = new List<VisitTypeItemViewModel>
            {
                new VisitTypeItemViewModel(QuabeDex.Common.Enums.VisitType.Adult),
                new VisitTypeItemViewModel(QuabeDex.Common.Enums.VisitType.Children)
            };
        }

        /// <summary>
        /// Ends the subscriptions held in _Disposables.
        /// </summary>
        public void Dispose()
        {
            _Disposables?.Dispose();
        }

        public ReactiveCommand<Unit, Unit> SelectRecommendDoctor { get; }

        public ReactiveCommand<Unit, Unit> SelectChooseDoctorManually { get; }

        public ReactiveCommand<Unit, Unit> SelectAdultVisitType { get; }

        public ReactiveCommand<Unit, Unit> SelectChildrenVisitType { get; }

        /// <summary>
        /// Emits the created appointment paired with a string. Only the Appointment is used in this
        /// class.
        /// </summary>
        public ReactiveCommand<Unit, (Appointment, string)> MakeAppointment { get; }

        public ReactiveCommand<Unit, Unit> MakeTeleophAppointment { get; }
        #region Filters

        #region Patient
        public ReactiveCommand<Unit, Unit> GetMyPatients { get; }

        public ReadOnlyObservableCollection<PatientDropDownItemViewModel> Patients => _Patients;

        [Reactive] public PatientDropDownItemViewModel SelectedPatient { get; set; }

        #endregion
        #region Doctor Type
        /// <summary>
        /// Setting true turns the manual flag off and resets the dependent selections; setting
        /// false only stores the value. The value is stored first, so ParsePatientVisitType sees
        /// the new flag when computing SelectedDoctorAppointmentType. The reset runs even if the
        /// flag was already true, which is why the Select commands guard against it.
        /// </summary>
        public bool IsRecommendDoctorSelected
        {
            get => _IsRecommendDoctorSelected;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsRecommendDoctorSelected, value);
                if (value)
                {
                    IsChooseDoctorSelected = false;
                    ParseDoctorAppointmentType();
                }
            }
        }

        /// <summary>
        /// Mirror of IsRecommendDoctorSelected. The two setters call each other only with false, so
        /// the calls go no further.
        /// </summary>
        public bool IsChooseDoctorSelected
        {
            get => _IsChooseDoctorSelected;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsChooseDoctorSelected, value);
                if (value)
                {
                    IsRecommendDoctorSelected = false;
                    ParseDoctorAppointmentType();
                }
            }
        }

        [Reactive] public DoctorAppointmentOptionsType SelectedDoctorAppointmentType { get; private set; }

        public ReactiveCommand<Unit, Unit> GoToChooseDoctor { get; }
        #endregion
        #region Speciality

        public ReactiveCommand<Unit, Unit> GetAllDoctorSpecialities { get; }

        public ReadOnlyObservableCollection<FilterItemViewModel> Specialities => _Specialities;

        [Reactive] public FilterItemViewModel SelectedSpeciality { get; set; }

        #endregion
        #region Doctor

        [Reactive] public DoctorForAppointmentItemViewModel SelectedDoctor { get; set; }

        #endregion
        #region Visit Type
        /// <summary>
        /// Setting true turns the children flag off and reselects the visit type. The new value is
        /// stored first, so ParsePatientVisitType picks Adult.
        /// </summary>
        public bool IsAdultVisitTypeSelected
        {
            get => _IsAdultVisitTypeSelected;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsAdultVisitTypeSelected, value);
                if (value)
                {
                    IsChildrenVisitTypeSelected = false;
                    ParsePatientVisitType(selectVisitType: true);
                }
            }
        }

        /// <summary>
        /// Mirror of the adult flag. ParsePatientVisitType then picks Children, because the adult
        /// flag is false by then.
        /// </summary>
        public bool IsChildrenVisitTypeSelected
        {
            get => _IsChildrenVisitTypeSelected;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsChildrenVisitTypeSelected, value);
                if (value)
                {
                    IsAdultVisitTypeSelected = false;
                    ParsePatientVisitType(selectVisitType: true);
                }
            }
        }

        [Reactive] public List<VisitTypeItemViewModel> VisitTypes { get; set; }

        [Reactive] public VisitTypeItemViewModel SelectedVisitType { get; set; }

        [Reactive] public string PatientConcern { get; set; }

        #endregion
        #region Hospital

        public ReadOnlyObservableCollection<FilterItemViewModel> Hospitals => _Hospitals;

        [Reactive] public FilterItemViewModel SelectedHospital { get; set; }

        #endregion
        #region Date All Doctor
        /// <summary>
        /// Its contents are cleared and refilled by the schedule pipelines; the instance itself is
        /// not replaced.
        /// </summary>
        [Reactive] public ObservableCollection<DoctorDateScheduleDropdownItemViewModel> DoctorSchedules { get; set; }

        [Reactive] public DoctorDateScheduleDropdownItemViewModel SelectedDoctorSchedule { get; set; }

        /// <summary>
        /// True while DoctorSchedules holds at least one item.
        /// </summary>
        [ObservableAsProperty]
        public bool IsDoctorScheduleAvailable { get; }
        #endregion
        #region Date For Recommended Doctor

        /// <summary>
        /// Used in recommend mode. Setting it draws a random doctor, and after the fetch it is
        /// matched against the schedule Ids.
        /// </summary>
        [Reactive] public DateTimeOffset? SelectedDateForRecommendedDoctor { get; set; }

        [Reactive] public ObservableCollection<string> DoctorTimeSchedules { get; set; }
        [Reactive] public string SelectedDoctorTimeSchedule { get; set; }

        #endregion
        /// <summary>
        /// Set by the hospital pipeline: true for hospital ids 1 and 2, false for any other id.
        /// </summary>
        [ObservableAsProperty]
        public bool IsVisitorTypeVisible { get; }
        #endregion

      
    }
}

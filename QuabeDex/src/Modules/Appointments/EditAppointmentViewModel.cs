/*
 * Drives a screen that reschedules an existing appointment. The constructor copies the
 * appointment's visit type, note, patient, speciality, doctor and hospital into selectable
 * properties. It then wires reactive pipelines so that each choice cascades into loading
 * hospitals, a doctor, dates and times. While _IsInParsingDetailAppointment is true, those
 * cascades re-select the original date and time instead of clearing them. Two exclusive modes, a
 * random recommended doctor for a hospital and date or a doctor picked on a separate page, reset
 * the dependent selections when switched. MakeAppointment is enabled only when every required
 * selection is present; on success it shows a message and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using QuabeDex.Common.Enums;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Extensions;
using QuabeDex.Modules.Account;
using QuabeDex.Modules.Doctor;
using QuabeDex.Resx;
using QuabeDex.Services.Appointments;
using QuabeDex.Services.Doctors;
using QuabeDex.Services.Hospitals;
using QuabeDex.Services.Profiles;
using QuabeDex.ViewCells;
using Lorvobex.Language;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;

namespace QuabeDex.Modules.Appointments
{
	public class EditAppointmentViewModel : BaseViewModel
	{
		private readonly IPatientService _PatientService;
		private readonly ISpecialityService _SpecialityService;
		private readonly IHospitalsService _HospitalService;
		private readonly IDoctorService _DoctorService;
		private readonly ILanguageService _LanguageService;
		private readonly IMakeAppointmentService _MakeAppointmentService;
		/// <summary>
		/// Collects the change-set bindings and cascade subscriptions made in the constructor so
		/// that Dispose can end them together.
		/// </summary>
		private readonly CompositeDisposable _Disposables;

		public Appointment Appointment { get; }

		/// <summary>
		/// Starts true in the constructor and is set to false just before GoToChooseDoctor pushes
		/// the doctor picker.
		/// </summary>
		[Reactive] public bool IsReloadData { get; set; }
		/// <summary>
		/// Reset to false every time the speciality selection changes.
		/// </summary>
		public bool IsFromFindDoctor { get; set; }
		
		public ReactiveCommand<Unit, Unit> SelectRecommendDoctor { get; }
		public ReactiveCommand<Unit, Unit> SelectChooseDoctorManually { get; }
		public ReactiveCommand<Unit, Unit> SelectAdultVisitType { get; }
		public ReactiveCommand<Unit, Unit> SelectChildrenVisitType { get; }
		public ReactiveCommand<Unit, (Appointment appointmentResult, string message)> MakeAppointment { get; }
		public ReactiveCommand<Unit, Unit> GetMyPatients { get; }
		private readonly ReactiveCommand<Unit, Data.Models.Doctors.Doctor> _GetRandomDoctor;
		private readonly ReactiveCommand<Unit, Unit> _GetHospitals;
		private readonly ReactiveCommand<Unit, IEnumerable<DoctorSchedule>> _GetDoctorSchedules;
		private readonly ReactiveCommand<Unit, IEnumerable<string>> _GetAvailableTimeSlot;

		/// <summary>
		/// True only when an appointment was passed in. While set, the patient, speciality and
		/// hospital bindings restore the original values, and the schedule fetch passes false as
		/// its last argument. It is cleared once the original time is matched, or when the original
		/// date is not among the loaded schedules.
		/// </summary>
		private bool _IsInParsingDetailAppointment;

		#region Make Appointments View Properties

		private readonly ReadOnlyObservableCollection<PatientDropDownItemViewModel> _Patients;

		public ReadOnlyObservableCollection<PatientDropDownItemViewModel> Patients => _Patients;

		[Reactive] public PatientDropDownItemViewModel SelectedPatient { get; set; }

		private bool _IsRecommendDoctorSelected;

		/// <summary>
		/// Setting true clears the manual-choice flag and resets every dependent selection through
		/// ParseDoctorAppointmentType. Setting false only stores the value. The paired setters call
		/// each other only with false, which returns early, so they never recurse.
		/// </summary>
		public bool IsRecommendDoctorSelected
		{
			get => _IsRecommendDoctorSelected;
			set
			{
				this.RaiseAndSetIfChanged(ref _IsRecommendDoctorSelected, value);
				if (!value)
				{
					return;
				}

				IsChooseDoctorSelected = false;
				ParseDoctorAppointmentType();
			}
		}

		private bool _IsChooseDoctorSelected;
		public bool IsChooseDoctorSelected
		{
			get => _IsChooseDoctorSelected;
			set
			{
				this.RaiseAndSetIfChanged(ref _IsChooseDoctorSelected, value);
				if (!value)
				{
					return;
				}

				IsRecommendDoctorSelected = false;
				ParseDoctorAppointmentType();
			}
		}

		private bool _IsAdultVisitTypeSelected;
		/// <summary>
		/// Selecting adult sets the children flag to false, and that setter returns early.
		/// ParsePatientVisitType(true) then reads the already updated backing field to pick the
		/// Adult item.
		/// </summary>
		public bool IsAdultVisitTypeSelected
		{
			get => _IsAdultVisitTypeSelected;
			set
			{
				this.RaiseAndSetIfChanged(ref _IsAdultVisitTypeSelected, value);
				if (!value)
				{
					return;
				}

				IsChildrenVisitTypeSelected = false;
				ParsePatientVisitType(true);
			}
		}
		
		private bool _IsChildrenVisitTypeSelected;
		/// <summary>
		/// The adult flag is cleared before ParsePatientVisitType(true) runs. That call therefore
		/// finds _IsAdultVisitTypeSelected false and selects the Children item.
		/// </summary>
		public bool IsChildrenVisitTypeSelected
		{
			get => _IsChildrenVisitTypeSelected;
			set
			{
				this.RaiseAndSetIfChanged(ref _IsChildrenVisitTypeSelected, value);
				if (!value)
				{
					return;
				}

				IsAdultVisitTypeSelected = false;
				ParsePatientVisitType(true);
			}
		}

		/// <summary>
		/// Recomputed in ParsePatientVisitType from IsRecommendDoctorSelected each time the
		/// dependent selections are reset.
		/// </summary>
		[Reactive] public DoctorAppointmentOptionsType SelectedDoctorAppointmentType { get; private set; }

		public ReactiveCommand<Unit, Unit> GoToChooseDoctor { get; }
		public ReactiveCommand<Unit, Unit> GetAllDoctorSpecialities { get; }
		
		private readonly ReadOnlyObservableCollection<FilterItemViewModel> _Specialities;

		public ReadOnlyObservableCollection<FilterItemViewModel> Specialities => _Specialities;

		[Reactive] public FilterItemViewModel SelectedSpeciality { get; set; }
		[Reactive] public DoctorForAppointmentItemViewModel SelectedDoctor { get; set; }
		[Reactive] public List<VisitTypeItemViewModel> VisitTypes { get; set; }
		[Reactive] public VisitTypeItemViewModel SelectedVisitType { get; set; }
		[Reactive] public string PatientConcern { get; set; }

		#endregion

		private readonly ReadOnlyObservableCollection<FilterItemViewModel> _Hospitals;
		public ReadOnlyObservableCollection<FilterItemViewModel> Hospitals => _Hospitals;

		[Reactive] public FilterItemViewModel SelectedHospital { get; set; }

		#region Doctor Schedules DropDown

		[Reactive] public ObservableCollection<DoctorDateScheduleDropdownItemViewModel> DoctorSchedules { get; set; }

		[Reactive] public DoctorDateScheduleDropdownItemViewModel SelectedDoctorSchedule { get; set; }

		/// <summary>
		/// Each non-null value triggers a fetch of a random doctor for the selected hospital.
		/// ParsePatientVisitType sets it back to null, and null does not fetch.
		/// </summary>
		[Reactive] public DateTimeOffset? SelectedDateForRecommendedDoctor { get; set; }

		#endregion

		#region Doctor Time Schedules DropDown

		[Reactive] public ObservableCollection<string> DoctorTimeSchedules { get; set; }

		[Reactive] public string SelectedDoctorTimeSchedule { get; set; }

		#region SUM


		/// <summary>
		/// True while DoctorSchedules holds at least one item.
		/// </summary>
		[ObservableAsProperty] public bool IsDoctorScheduleAvailable { get; }
		
		#endregion

		#endregion

		#region Must show Visitor Type

		/// <summary>
		/// Driven by the hospital pipeline near the end of the constructor; it stays false until
		/// that pipeline first emits.
		/// </summary>
		[ObservableAsProperty] public bool IsVisitorTypeVisible { get; }
		
		#endregion

		/// <summary>
		/// Each service argument left null is resolved from Splat's Locator, so callers may pass
		/// only the appointment.
		/// </summary>
		public EditAppointmentViewModel(Appointment appointment, IPatientService patientService = null, IDoctorService doctorService = null,
						     IHospitalsService hospitalService = null, ISpecialityService specialityService = null,
						     ILanguageService languageService = null,
						     IMakeAppointmentService makeAppointmentService = null, 
						     IViewStackService viewStackService = null,
                                                     Lorvobex.FirebaseAnalytic.IFirebaseAnalyticService firebaseAnalyticService = null) : 
			base(viewStackService, firebaseAnalyticService, "Edit Appointment")
		{
			IsReloadData = true;
			// Assigns the backing field rather than the property so that no reset logic runs. The
			// property setter would clear DoctorSchedules, which is not created until the next
			// line.
			_IsRecommendDoctorSelected = true;
			DoctorSchedules = new ObservableCollection<DoctorDateScheduleDropdownItemViewModel>();
			DoctorTimeSchedules = new ObservableCollection<string>();
			_Disposables = new CompositeDisposable();
			_PatientService = patientService ?? Locator.Current.GetService<IPatientService>();
			_HospitalService = hospitalService ?? Locator.Current.GetService<IHospitalsService>();
			_SpecialityService = specialityService ?? Locator.Current.GetService<ISpecialityService>();
			_DoctorService = doctorService ?? Locator.Current.GetService<IDoctorService>();
			_LanguageService = languageService ?? Locator.Current.GetService<ILanguageService>();
			_MakeAppointmentService = makeAppointmentService ?? Locator.Current.GetService<IMakeAppointmentService>();

			// A null appointment starts the screen with nothing to restore, so every cascade
			// clears instead of re-selecting.
			_IsInParsingDetailAppointment = appointment != null;

			#region Visit Type

			// VisitTypes must exist before the lookups below and before any setter that calls
			// ParsePatientVisitType(true).
			GenerateVisitTypes();
			if (appointment != null)
			{
				// Switching to manual mode runs ParseDoctorAppointmentType, which clears the visit
				// type. The visit type is therefore restored only after this line. For an Adult
				// appointment the adult setter re-selects Adult and the children assignment
				// returns early; for Children the reverse holds.
				IsChooseDoctorSelected = true;
				SelectedVisitType = VisitTypes.FirstOrDefault(x => x.Type == appointment.VisitType);
				IsAdultVisitTypeSelected = appointment.VisitType == VisitType.Adult;
				IsChildrenVisitTypeSelected = appointment.VisitType == VisitType.Children;
				PatientConcern = appointment.Note;
			}

			// Read once and passed to every schedule item built later, so the schedule labels
			// follow the language active when the screen opened.
			var currentLanguage = _LanguageService.GetCurrentLanguage();
			#endregion

			// The pattern repeats for each command here: failures are logged and shown through
			// LoadingDataFailed, and IsExecuting drives the loading indicator.
			this.GetMyPatients = ReactiveCommand.CreateFromObservable(() => _PatientService.GetPatients());
			this.GetMyPatients.ThrownExceptions.SelectMany(async ex =>
			{
				this.Log().Write(ex, $"{this.VmName}/GetMyPatients", LogLevel.Error);
				return await Interactions.LoadingDataFailed.Handle(ex);
			}).Subscribe();
			this.GetMyPatients.IsExecuting.Subscribe(x => InteractionExtension.ShowLoading(x));

			#region SelectRecommendDoctor

			// Sets the flag only when it is not already set, so repeated taps do not reset the
			// form a second time.
			this.SelectRecommendDoctor = ReactiveCommand.Create(() =>
			{
				if (!IsRecommendDoctorSelected)
				{
					IsRecommendDoctorSelected = true;
				}

				return Unit.Default;
			});

			#endregion

			#region SelectChooseDoctorManually

			this.SelectChooseDoctorManually = ReactiveCommand.Create(() =>
			{
				if (!IsChooseDoctorSelected)
				{
					IsChooseDoctorSelected = true;
				}

				return Unit.Default;
			});

			#endregion

			#region SelectAdultVisitType

			this.SelectAdultVisitType = ReactiveCommand.Create(() =>
			{
				if (!IsAdultVisitTypeSelected)
				{
					IsAdultVisitTypeSelected = true;
				}

				return Unit.Default;
			});

			#endregion

			#region SelectChildrenVisitType

			this.SelectChildrenVisitType = ReactiveCommand.Create(() =>
			{
				if (!IsChildrenVisitTypeSelected)
				{
					IsChildrenVisitTypeSelected = true;
				}

				return Unit.Default;
			});

			#endregion

			#region GetAllDoctorSpecialities

			this.GetAllDoctorSpecialities = ReactiveCommand.CreateFromObservable(() => _SpecialityService.GetSpecialities());
			this.GetAllDoctorSpecialities.ThrownExceptions.SelectMany(async ex =>
			{
				this.Log().Write(ex, $"{this.VmName}/GetAllDoctorSpecialities", LogLevel.Error);
				return await Interactions.LoadingDataFailed.Handle(ex);
			}).Subscribe();
			this.GetAllDoctorSpecialities.IsExecuting.Subscribe(x => InteractionExtension.ShowLoading(x));

			#endregion

			#region _GetHospitals

			// availableOnly is read when the command executes, so recommend mode asks for
			// available hospitals only.
			this._GetHospitals = ReactiveCommand.CreateFromObservable(() => _HospitalService.GetHospitals(availableOnly: _IsRecommendDoctorSelected));
			this._GetHospitals.ThrownExceptions.SelectMany(async ex =>
			{
				this.Log().Write(ex, $"{this.VmName}/_GetHospitals", LogLevel.Error);
				return await Interactions.LoadingDataFailed.Handle(ex);
			}).Subscribe(ex =>
			{
				DoctorSchedules.Clear();
				DoctorTimeSchedules.Clear();
				SelectedDoctorSchedule = null;
				SelectedDoctorTimeSchedule = null;
			});
			this._GetHospitals.IsExecuting.Subscribe(x => InteractionExtension.ShowLoading(x));

			#endregion

			var isPatientFilled = this.WhenAnyValue(x => x.SelectedPatient)
									 .Select(x => x != null);
			// In recommend mode, any hospital change, including a change to null, drops the
			// selected doctor. This observable is subscribed by several pipelines below, so the Do
			// runs once for each of them on every change.
			var isHospitalFilled = this.WhenAnyValue(x => x.SelectedHospital)
									 .Do(a =>
									  {
										  if (_IsRecommendDoctorSelected)
											  SelectedDoctor = null;
									  })
									  .Select(x => x != null);
			var isSpecialityFilled = this.WhenAnyValue(x => x.SelectedSpeciality)
										 .Select(x => x != null);
			var isDoctorFilled = this.WhenAnyValue(x => x.SelectedDoctor).Select(x => x != null);
			var isDateForRecommendedDoctorFilled = this.WhenAnyValue(x => x.SelectedDateForRecommendedDoctor).Select(x => x != null);
			var isVisitTypeFilled = this.WhenAnyValue(x => x.SelectedVisitType).Select(x => x != null);
			// Emits true only when hospital, visit type and doctor are all set; this is the
			// trigger for loading the doctor's dates.
			var isDoctorScheduleRequestFilled = Observable.CombineLatest(isHospitalFilled, isVisitTypeFilled, isDoctorFilled,
															 (selectedHospital, selectedVisitType, selectedDoctor) =>
																 selectedHospital && selectedVisitType && selectedDoctor);

			#region _GetRandomDoctor

			// Reads SelectedHospital.Id and SelectedDateForRecommendedDoctor.Value, so it is
			// invoked only from the date pipeline, which filters out null dates.
			this._GetRandomDoctor = ReactiveCommand.CreateFromObservable<Unit, Data.Models.Doctors.Doctor>(
				_ => _DoctorService.GetRandomDoctorBySpecialityAndHospital(SelectedHospital.Id, SelectedDateForRecommendedDoctor.Value));
			// Each returned doctor becomes the selected doctor. That selection feeds
			// isDoctorScheduleRequestFilled, which then loads its dates.
			this._GetRandomDoctor.Do(x => SelectedDoctor = new DoctorForAppointmentItemViewModel(x, true)).Subscribe();
			this._GetRandomDoctor.ThrownExceptions.SelectMany(async ex =>
			{
				DoctorSchedules.Clear();
				DoctorTimeSchedules.Clear();
				SelectedDoctorSchedule = null;
				SelectedDoctorTimeSchedule = null;
				this.Log().Write(ex, $"{this.VmName}/_GetRandomDoctor", LogLevel.Error);
				return await Interactions.LoadingDataFailed.Handle(ex);
			}).Subscribe();
			this._GetRandomDoctor.IsExecuting.Subscribe(x => InteractionExtension.ShowLoading(x));

			#endregion

			#region GoToChooseDoctor

			this.GoToChooseDoctor = ReactiveCommand.CreateFromObservable(() =>
			{
				IsReloadData = false;
				// Setting IsReloadData false before navigating marks that returning from the
				// doctor picker should not reload this page. The speciality and hospital ids are
				// cast to int and must both be set; the command is only enabled once a speciality
				// and a hospital are chosen.
				return ViewStackService
						.PushPage(new FindDoctorForAppointmentViewModel(SelectedDoctor?.Id, (int)SelectedSpeciality.Id, (int)SelectedHospital.Id));
			}, this.WhenAnyValue(x => x.SelectedSpeciality, x => x.SelectedHospital, (s, h) => s != null && h != null));

			#endregion

			#region For Doctor Schedules

			//DoctorScheduleParse
			this._GetDoctorSchedules = ReactiveCommand.CreateFromObservable(
				() => _DoctorService.GetDoctorSchedule(SelectedDoctor.Id, SelectedHospital.Id, SelectedVisitType.Id, !_IsInParsingDetailAppointment));
			// Replaces the date list. While restoring, it selects the schedule whose date part
			// equals the appointment date; if none matches, restoring stops. Otherwise the date
			// and time selections are cleared. In recommend mode it then selects the schedule
			// whose Id equals the chosen date, and shows a no-result message through the failure
			// interaction when nothing matches.
			this._GetDoctorSchedules.Do(x =>
			{
				DoctorSchedules.Clear();
				var schedules = x.Select(v => new DoctorDateScheduleDropdownItemViewModel(v, currentLanguage));
				DoctorSchedules.AddRange(schedules);
				if (appointment?.AppointmentDate != null && _IsInParsingDetailAppointment)
				{
					SelectedDoctorSchedule = DoctorSchedules.FirstOrDefault(v => v.Id.Date == appointment.AppointmentDate.Date);
					if (SelectedDoctorSchedule == null)
					{
						_IsInParsingDetailAppointment = false;
					}
				}
				else
				{
					SelectedDoctorSchedule = null;
					DoctorTimeSchedules.Clear();
					SelectedDoctorTimeSchedule = null;
				}

				if (IsRecommendDoctorSelected && DoctorSchedules.Any())
				{
					SelectedDoctorSchedule = DoctorSchedules.FirstOrDefault(d => d.Id.Equals(SelectedDateForRecommendedDoctor));
					if (SelectedDoctorSchedule == null)
					{
						Interactions.LoadingDataFailed.Handle(new Exception(AppResources.APPOINTMENT_FILTER_NO_RESULT)).Subscribe();
					}
				}
			}).Subscribe();
			this._GetDoctorSchedules.ThrownExceptions
				.SelectMany(async ex =>
				{
					this.Log().Write(ex, $"{this.VmName}/_GetDoctorSchedules", LogLevel.Error);
					return await Interactions.LoadingDataFailed.Handle(ex);
				}).Subscribe();
			this._GetDoctorSchedules.IsExecuting.Subscribe(x => InteractionExtension.ShowLoading(x));
			
			#endregion

			#region Time Schedule Section

			this._GetAvailableTimeSlot = ReactiveCommand.CreateFromObservable(() =>
				_DoctorService.GetDoctorTimeSlot(SelectedDoctor.Id, SelectedHospital.Id, SelectedVisitType.Id, SelectedDoctorSchedule.DoctorSchedule.Date, !_IsInParsingDetailAppointment));
			this._GetAvailableTimeSlot.Do(x =>
			{
				DoctorTimeSchedules.Clear();
				DoctorTimeSchedules.AddRange(x);
				
				if (_IsInParsingDetailAppointment)
				{
					if (!string.IsNullOrWhiteSpace(appointment?.AppointmentTime))
					{
						SelectedDoctorTimeSchedule = DoctorTimeSchedules.FirstOrDefault(v => v.Equals(appointment.AppointmentTime, StringComparison.Ordinal));
						_IsInParsingDetailAppointment = false;
						return;
					}
				}

				SelectedDoctorTimeSchedule = null;
			}).Subscribe();
			this._GetAvailableTimeSlot.ThrownExceptions
				.SelectMany(async ex =>
				{
					this.Log().Write(ex, $"{this.VmName}/_GetAvailableTimeSlot", LogLevel.Error);
					return await Interactions.LoadingDataFailed.Handle(ex);
				}).Subscribe();
			this._GetAvailableTimeSlot.IsExecuting.Subscribe(x => InteractionExtension.ShowLoading(x));
			#endregion
			#region Section to determine is Next or not

			// This emits true whenever a date is selected, and the time list is filled from that
			// date.
			var isDoctorSchedulesAvailable = this.WhenAnyValue(x => x.SelectedDoctorSchedule)
												 .Select(x => x != null);

			var isScheduleTimeAvailable = this.WhenAnyValue(x => x.SelectedDoctorTimeSchedule)
											  .Select(x => !string.IsNullOrWhiteSpace(x));

			// The mode flag is read inside the combiner, so it counts only when one of the seven
			// inputs changes. Example: in recommend mode with patient, doctor, visit type,
			// hospital, date and time set but no speciality, the result is true; in manual mode
			// the same state gives false.
			var isScheduleAvailable = Observable.CombineLatest(isPatientFilled, isSpecialityFilled, isDoctorFilled,
															   isVisitTypeFilled, isHospitalFilled, isDoctorSchedulesAvailable,
															   isScheduleTimeAvailable,
															   (patientFilled, specialityFilled,
																doctorFilled, visitTypeFilled,
																hospitalFilled, doctorScheduleFilled,
																timeScheduleFilled) =>
							   (patientFilled && (_IsRecommendDoctorSelected ? true : specialityFilled)) &&
							   doctorFilled && visitTypeFilled &&
							   hospitalFilled && doctorScheduleFilled && timeScheduleFilled);

			#endregion

			#region MakeAppointment

			this.MakeAppointment = ReactiveCommand.CreateFromObservable<Unit, (Appointment appointmentResult, string message)>(_ =>
			{
				// Compares the date part of the chosen schedule with today's local date. The
				// exception ends the execution and reaches ThrownExceptions, so the user sees the
				// same-day message through LoadingDataFailed.
				if (SelectedDoctorSchedule.DoctorSchedule.Date.Date == DateTime.Now.Date)
					throw new Exception(AppResources.MAKE_APPOINTMENT_CANT_SAME_DAY);

				Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();
				// A missing doctor or hospital id is sent as "-". The patient and old appointment
				// ids are sent as they are.
				FirebaseAnalyticService.SendEvent("reschedule_appointment", new Dictionary<string, string>
				{
					{ "selected_doctor_id", SelectedDoctor?.Id.ToString() ?? "-" },
					{ "selected_hospital_id", SelectedHospital?.Id.ToString() ?? "-" },
					{ "selected_patient_id", SelectedPatient.PatientId },
					{ "old_appointment_id", appointment.AppointmentId }
				});
				// The doctor and hospital ids are cast to int. The date is passed as the schedule
				// Id and the time as the selected string.
				return this._MakeAppointmentService.RescheduleAppointment(appointment.AppointmentId, (int)SelectedDoctor.Id, (int)SelectedHospital.Id, SelectedVisitType.Id, 
				                                                          SelectedDoctorSchedule.Id, SelectedDoctorTimeSchedule, SelectedPatient.PatientId,
				                                                          concern: PatientConcern);

			}, isScheduleAvailable);


			// A blank server message is replaced by the default success text. The alert is shown,
			// then GoBack runs on the main thread.
			this.MakeAppointment
			    .SelectMany(x =>
			    {
				    var message = x.message;
				    if (string.IsNullOrWhiteSpace(message))
					    message = AppResources.DEFAULT_SUCCESS_MAKE_APPOINTMENT_MESSAGE;

				    Interactions.ShowMessage.Handle(new AlertInfo(message)).Subscribe();
				    return Observable.Return(x.appointmentResult);
			    })
			    .Select(_ => Unit.Default)
			    .ObserveOn(RxApp.MainThreadScheduler)
			    .InvokeCommand(this.GoBack);

			#endregion

			#region Submission Error

			this.MakeAppointment
				.ThrownExceptions.SelectMany(async ex =>
				{
					this.Log().Write(ex, $"{this.VmName}/MakeAppointment", LogLevel.Error);
					return await Interactions.LoadingDataFailed.Handle(ex);
				}).Subscribe();

			#endregion

			#region Set Value Details Appointment

			#region Parse Patient

			// Transforms on the task pool and binds on the main thread. While restoring, each
			// change to the list re-selects the patient whose PatientId matches the appointment.
			_PatientService.Patients
				.Connect()
				.ObserveOn(RxApp.TaskpoolScheduler)
				.Transform(patient => new PatientDropDownItemViewModel(patient))
				.DisposeMany()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Bind(out _Patients).Subscribe(x =>
				{
					if (!string.IsNullOrWhiteSpace(appointment?.PatientId) && _Patients.Any() && _IsInParsingDetailAppointment)
						SelectedPatient = _Patients.FirstOrDefault(v => v.PatientId == appointment.PatientId);
				}).DisposeWith(_Disposables);
			#endregion

			#region Parse Speciality

			// Specialities are sorted by title before binding, so the drop-down lists them in
			// ascending title order.
			_SpecialityService.Specialities
				.Connect()
				.ObserveOn(RxApp.TaskpoolScheduler)
				.Sort(SortExpressionComparer<Speciality>.Ascending(x => x.Title))
				.Transform(speciality => new FilterItemViewModel(speciality))
				.DisposeMany()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Bind(out _Specialities)
				.Subscribe(x =>
				{
					if (appointment != null && _Specialities.Any() && _IsInParsingDetailAppointment)
					{
						// Uses the doctor's first speciality; a doctor with no speciality leaves
						// the speciality unselected.
						SelectedSpeciality = _Specialities.FirstOrDefault(v =>
							v.Id == appointment.Doctor.Speciality?.FirstOrDefault()?.Id);
						// During restoring, the appointment's own doctor is selected. The
						// speciality pipeline below clears the doctor only when restoring is over,
						// so this selection survives.
						SelectedDoctor = new DoctorForAppointmentItemViewModel(appointment.Doctor, true);
					}
				}).DisposeWith(_Disposables);

			#endregion

			#region Parse Hospital

			// While restoring, each change to the list re-selects the hospital whose Id matches
			// the appointment's hospital, provided the appointment has one.
			_HospitalService.Hospitals
				.Connect()
				.ObserveOn(RxApp.TaskpoolScheduler)
				.Transform(hospital => new FilterItemViewModel(hospital))
				.DisposeMany()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Bind(out _Hospitals)
				.Subscribe(x =>
				{
					if (appointment?.Hospital != null && _Hospitals.Any() && _IsInParsingDetailAppointment)
						SelectedHospital = _Hospitals.FirstOrDefault(v => v.Id == appointment.Hospital.Id);
				}).DisposeWith(_Disposables);

			#endregion

			#region Parse Doctor Schedule

			// Fires for every SelectedPatient change, including the initial value. Hospitals are
			// therefore loaded once when the screen opens and again on each patient change.
			isPatientFilled
				.ObserveOn(RxApp.TaskpoolScheduler)
				.Select(_ => Unit.Default)
				.InvokeCommand(_GetHospitals)
				.DisposeWith(_Disposables);

			// Any speciality change, including clearing it, drops the selected doctor unless the
			// original appointment is still being restored.
			isSpecialityFilled
				.ObserveOn(RxApp.MainThreadScheduler)
				.Do(x =>
				{
					if(_IsInParsingDetailAppointment == false)
					{
						SelectedDoctor = null;
					}
					IsFromFindDoctor = false;
				})
				.Subscribe()
				.DisposeWith(_Disposables);

			#region Recommended Doctor		

			// Clears the doctor and time before fetching. The old doctor's times therefore cannot
			// pair with the new random doctor. Null dates are filtered out.
			isDateForRecommendedDoctorFilled
				.ObserveOn(RxApp.TaskpoolScheduler)
				.Where(x => x)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Select(x =>
				{
					SelectedDoctor = null;
					DoctorTimeSchedules.Clear();
					SelectedDoctorTimeSchedule = null;
					return Unit.Default;
				})
				.InvokeCommand(_GetRandomDoctor)
				.DisposeWith(_Disposables);

			// While restoring, or when the hospital is cleared, nothing is emitted and
			// IsVisitorTypeVisible keeps its value. Otherwise the mode's dependent selections are
			// reset, though the hospital itself is kept.
			isHospitalFilled
				.ObserveOn(RxApp.MainThreadScheduler)
				.Where(x =>
					   {
						   return x && !_IsInParsingDetailAppointment;
					   })
				.Select(a =>
				{
					ParseDoctorAppointmentType();
					// Hospital ids 1 and 2 show the visit type selector. Any other id hides it and
					// forces the Adult visit type.
					if(SelectedHospital.Id == 1 || SelectedHospital.Id == 2)
					{
						return true;
					}
					SelectedVisitType = VisitTypes.FirstOrDefault(x => x.Type == VisitType.Adult);
					return false;
				})
				.ToPropertyEx(this, x => x.IsVisitorTypeVisible)
				.DisposeWith(_Disposables);



			#endregion

			#region Should Make Service Fee Appointment

			// The 300 ms throttle merges bursts into one fetch. Such a burst occurs when
			// ParseDoctorAppointmentType clears doctor and visit type together, or when restoring
			// sets hospital, doctor and visit type. Only a final true result fetches.
			isDoctorScheduleRequestFilled
				.ObserveOn(RxApp.TaskpoolScheduler)
				.Throttle(TimeSpan.FromMilliseconds(300))
				.Where(x => x)
				.Select(_ => Unit.Default)
				.InvokeCommand(_GetDoctorSchedules)
				.DisposeWith(_Disposables);

			#endregion

			#region Providing Time Schedule

			// The time list comes from the selected schedule's own Time values. While restoring,
			// it selects the entry equal to the appointment's ScheduleNo and ends restoring;
			// otherwise the time is cleared.
			isDoctorSchedulesAvailable.Where(x => x)
						 .ObserveOn(RxApp.MainThreadScheduler)
						 .Do(_ =>
						 {
							 DoctorTimeSchedules.Clear();
							 DoctorTimeSchedules.AddRange(SelectedDoctorSchedule.DoctorSchedule.Time);
							 if (_IsInParsingDetailAppointment)
							 {
								 if (!string.IsNullOrWhiteSpace(appointment?.ScheduleNo))
								 {
									 SelectedDoctorTimeSchedule = SelectedDoctorSchedule.DoctorSchedule
																						.Time.FirstOrDefault(v => v.Equals(appointment.ScheduleNo, StringComparison.Ordinal));
									 _IsInParsingDetailAppointment = false;
									 return;
								 }
							 }

							 SelectedDoctorTimeSchedule = null;
						 })
						 .Subscribe()
						 .DisposeWith(_Disposables);

			DoctorSchedules.ToObservableChangeSet()
						   .ToCollection()
						   .Select(x => x.Count != 0)
						   .ToPropertyEx(this, x => x.IsDoctorScheduleAvailable);

			#endregion

			#endregion

			#endregion
		}

		/// <summary>
		/// Clears speciality, doctor and visit type. Both visit-type flags are set to false, and
		/// those setters return early without re-selecting, before the dates and times are reset.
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
		/// Clears all date and time state and recomputes the mode enum. With selectVisitType set,
		/// it picks the visit type from the adult backing field, so the caller must update that
		/// field first.
		/// </summary>
		private void ParsePatientVisitType(bool selectVisitType = false)
		{
			DoctorSchedules.Clear();
			SelectedDoctorSchedule = null;
			SelectedDateForRecommendedDoctor = null;
			DoctorTimeSchedules.Clear();
			SelectedDoctorTimeSchedule = null;
			SelectedDoctorAppointmentType = IsRecommendDoctorSelected
				? DoctorAppointmentOptionsType.RecommendDoctor
				: DoctorAppointmentOptionsType.ChooseDoctorManually;

			if (selectVisitType)
			{
				SelectedVisitType = _IsAdultVisitTypeSelected
					? VisitTypes.FirstOrDefault(x => x.Type == VisitType.Adult)
					: VisitTypes.FirstOrDefault(x => x.Type == VisitType.Children);
			}
		}

		/// <summary>
		/// Builds one Adult and one Children item. Every lookup by Type uses FirstOrDefault over
		/// this list.
		/// </summary>
		private void GenerateVisitTypes()
		{
			this.VisitTypes = new List<VisitTypeItemViewModel>
							  {
								  new VisitTypeItemViewModel(VisitType.Adult),
								  new VisitTypeItemViewModel(VisitType.Children)
							  };
		}

		/// <summary>
		/// Releases only what was added to _Disposables, which is the service bindings and cascade
		/// pipelines.
		/// </summary>
		public void Dispose()
		{
			_Disposables?.Dispose();
		}
	}
}

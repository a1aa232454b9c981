/*
 * Drives an appointment-booking form by linking its pickers, checkboxes and tap gestures to the
 * view model and keeping each control's enabled state and colour in step with the user's choices.
 * The constructor sets how picker items are shown. Each activation then registers handlers for the
 * loading and popup interactions, binds selections both ways, and subscribes to property changes.
 * Two modes, choosing a doctor manually or taking a recommended one, decide which date and time
 * controls are visible. A throttled subscription then enables controls in order: patient, then
 * hospital and speciality, then visit type, then date, then time.
 */
using RxNavigation;

using Acr.UserDialogs;

using ReactiveUI;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Lorvobex.AuthenticationService;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Lorvobex.ViewBaseModule;
using Lorvobex.ReactivePopup;
using QuabeDex.Common.Enums;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Modules.Account;
using QuabeDex.Modules.Doctor;
using QuabeDex.Modules.Popup;
using QuabeDex.ViewCells;
using Lorvobex.FirebaseAnalytic;
using QuabeDex.Extensions;

namespace QuabeDex.Modules.Appointments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddAppointmentView : BaseContentView<AddAppointmentViewModel>
	{
		public AddAppointmentView()
		{
			InitializeComponent ();

            // Each picker shows the named Title property of its item view models as the row text,
            // so the item sources bound later must hold those types.
            PatientPicker.ItemDisplayBinding = new Binding(nameof(PatientDropDownItemViewModel.Title));
            SpecializationPicker.ItemDisplayBinding = new Binding(nameof(FilterItemViewModel.Title));
            HospitalPicker.ItemDisplayBinding = new Binding(nameof(FilterItemViewModel.Title));
            DatePicker.ItemDisplayBinding = new Binding(nameof(DoctorDateScheduleDropdownItemViewModel.Title));

            // Set once at construction, so dates before the moment the view was built cannot be
            // chosen; later activations do not move this bound forward.
            DateRecommendedPicker.MinimumDate = DateTime.Now;

            // Everything attached to the disposable is torn down on deactivation and registered
            // again on the next activation, so no handler stays bound to an inactive view.
            this.WhenActivated
            (
                (disposable) =>
                {
                    // The output is set before the spinner is shown, so the view-model code that
                    // raises this interaction can carry on loading without waiting for the UI.
                    Interactions.LoadingDataStarted.RegisterHandler(arg =>
                    {
                        arg.SetOutput(Unit.Default);

                        UserDialogs.Instance.ShowLoading();
                    })
                    .DisposeWith(disposable);

                    // The spinner is hidden first so the error popup is not covered, and the
                    // popup's result becomes the interaction output the view model awaits.
                    Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                    {
                        UserDialogs.Instance.HideLoading();
                        var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                        arg.SetOutput(result);
                    })
                    .DisposeWith(disposable);

                    Interactions.ShowMessage.RegisterHandler(async arg =>
                    {
                        UserDialogs.Instance.HideLoading();
                        var result = await AlertPopup.Instance.ShowAlertAsync(arg.Input.Message, arg.Input.Message, "OK", false, arg.Input.Image);
                        arg.SetOutput(result);                        
                    })
                    .DisposeWith(disposable);

                    // Emits true only when the appointment type is ChooseDoctorManually. Because
                    // SelectedDoctor is also watched, picking another doctor calls
                    // UpdateChooseDoctorView again even when the mode has not changed.
                    this.WhenAnyValue(x => x.ViewModel.SelectedDoctorAppointmentType, x => x.ViewModel.SelectedDoctor, (doctorAppointmentType, selectedDoctor) => doctorAppointmentType == DoctorAppointmentOptionsType.ChooseDoctorManually)
                    .Do(UpdateChooseDoctorView)
                    .Subscribe()
                    .DisposeWith(disposable);

                    // These commands are copied from the current ViewModel on each activation
                    // rather than bound, so the gestures follow the view model present at
                    // activation time.
                    TeleophInfoGestureRecognizer.Command = ViewModel.MakeTeleophAppointment;
                    RecommendDoctorGestureRecognizer.Command = ViewModel.SelectRecommendDoctor;
                    ChooseDoctorGestureRecognizer.Command = ViewModel.SelectChooseDoctorManually;
                    ChooseAdultGestureRecognizer.Command = ViewModel.SelectAdultVisitType;
                    ChooseChildrenGestureRecognizer.Command = ViewModel.SelectChildrenVisitType;

                    this.OneWayBind(ViewModel, vm => vm.Patients, v => v.PatientPicker.ItemsSource);
                    this.Bind(ViewModel, vm => vm.SelectedPatient, v => v.PatientPicker.SelectedItem);

                    this.Bind(ViewModel, vm => vm.IsRecommendDoctorSelected, v => v.RecommendDoctorCheckbox.IsChecked);
                    this.Bind(ViewModel, vm => vm.IsChooseDoctorSelected, v => v.ChooseDoctorCheckbox.IsChecked);
                    this.OneWayBind(ViewModel, vm => vm.IsChooseDoctorSelected, v => v.SpecializationPicker.IsVisible);

                    this.OneWayBind(ViewModel, vm => vm.Specialities, v => v.SpecializationPicker.ItemsSource);
                    this.Bind(ViewModel, vm => vm.SelectedSpeciality, v => v.SpecializationPicker.SelectedItem);

                    this.BindCommand
                    (
                        ViewModel,
                        vm => vm.GoToChooseDoctor,
                        v => v.ChooseDoctorButton
                    );

                    this.OneWayBind(ViewModel, vm => vm.IsVisitorTypeVisible, v => v.VisitTypeCheckBox.IsVisible);
                    this.Bind(ViewModel, vm => vm.IsAdultVisitTypeSelected, v => v.AdultCheckbox.IsChecked);
                    this.Bind(ViewModel, vm => vm.IsChildrenVisitTypeSelected, v => v.ChildrenCheckbox.IsChecked);

                    this.OneWayBind(ViewModel, vm => vm.Hospitals, v => v.HospitalPicker.ItemsSource);
                    this.Bind(ViewModel, vm => vm.SelectedHospital, v => v.HospitalPicker.SelectedItem);

                    this.OneWayBind(ViewModel, vm => vm.DoctorSchedules, v => v.DatePicker.ItemsSource);
                    this.Bind(ViewModel, vm => vm.SelectedDoctorSchedule, v => v.DatePicker.SelectedItem);

                    this.OneWayBind(ViewModel, vm => vm.DoctorTimeSchedules, v => v.TimePicker.ItemsSource);
                    this.Bind(ViewModel, vm => vm.SelectedDoctorTimeSchedule, v => v.TimePicker.SelectedItem);

                    // TimeRecommendedPicker shares the source and selection of TimePicker, so a
                    // time picked in either mode lands in the same SelectedDoctorTimeSchedule.
                    this.OneWayBind(ViewModel, vm => vm.DoctorTimeSchedules, v => v.TimeRecommendedPicker.ItemsSource);
                    this.Bind(ViewModel, vm => vm.SelectedDoctorTimeSchedule, v => v.TimeRecommendedPicker.SelectedItem);
                    
                    this.Bind(ViewModel, vm => vm.PatientConcern, v => v.ConcernEntry.Text);

                    this.BindCommand
                    (
                        ViewModel,
                        vm => vm.MakeAppointment,
                        v => v.MakeAppointmentButton
                    );

                    this.OneWayBind(ViewModel, vm => vm.IsChooseDoctorSelected, v => v.DateTimeGrid.IsVisible);
                    this.OneWayBind(ViewModel, vm => vm.IsRecommendDoctorSelected, v => v.DateRecommendedPicker.IsVisible);
                    this.OneWayBind(ViewModel, vm => vm.IsRecommendDoctorSelected, v => v.TimeRecommendedPicker.IsVisible);
                    
                    Observable.FromEventPattern<DateChangedEventArgs>(
                        h => DateRecommendedPicker.DateSelected += h,
                        h => DateRecommendedPicker.DateSelected -= h)
                    .Do(x => 
                    {
                        // The cast converts the picker's DateTime to a DateTimeOffset with the
                        // local offset. This value gates the time picker's enablement in the
                        // throttled block below.
                        ViewModel.SelectedDateForRecommendedDoctor = (DateTimeOffset)x.EventArgs.NewDate;
                    })
                    .Subscribe()
                    .DisposeWith(disposable);

                    // This runs alongside the SelectRecommendDoctor command on the same
                    // recognizer. Each tap on the recommend option clears the chosen date, so a
                    // new date must be picked.
                    Observable.FromEventPattern(
                        h => RecommendDoctorGestureRecognizer.Tapped += h,
                        h => RecommendDoctorGestureRecognizer.Tapped -= h)
                    .Do(x => 
                    {
                        DateRecommendedPicker.InvokeClearDate();
                    })
                    .Subscribe()
                    .DisposeWith(disposable);

                    // A change of visit type clears the date picker only while no recommended date
                    // has been stored; once a date is set, it survives a visit-type change.
                    this.WhenAnyValue(x => x.ViewModel.SelectedVisitType)
                        .Where(_ => !ViewModel.SelectedDateForRecommendedDoctor.HasValue)
                        .Subscribe(_ =>
                        {
                            DateRecommendedPicker.InvokeClearDate();
                        });

                    // The background colour tracks the enabled flag, so a disabled date picker
                    // looks different from an active one.
                    this.WhenAnyValue(x => x.ViewModel.IsDoctorScheduleAvailable)
                        .Subscribe(x => {
                            DatePicker.IsEnabled = x;
                            DatePicker.BackgroundColor = x.ToEnablePickerColor();
                        });

                    // The throttle collapses bursts, such as several properties set in one step,
                    // into one recompute after 10 ms of quiet. Throttle emits off the UI thread,
                    // so ObserveOn is needed before controls are touched.
                    this.WhenAnyValue
                    (
                        x => x.ViewModel.IsChooseDoctorSelected,
                        x => x.ViewModel.SelectedPatient,
                        x => x.ViewModel.SelectedSpeciality,
                        x => x.ViewModel.SelectedDoctor,
                        x => x.ViewModel.SelectedVisitType,
                        x => x.ViewModel.SelectedHospital,
                        x => x.ViewModel.SelectedDoctorSchedule,
                        x => x.ViewModel.SelectedDateForRecommendedDoctor,
                        (a,b,c,d,e,f,g,h) => new { a, b, c, d, e, f, g, h }
                    )
                    .Throttle(TimeSpan.FromMilliseconds(10))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe((x) => 
                    {
                        HospitalPicker.IsEnabled = ViewModel.SelectedPatient != null;
                        SpecializationPicker.IsEnabled = ViewModel.IsRecommendDoctorSelected || ViewModel.SelectedPatient != null;
                        // Example: in recommend mode with a patient chosen, the visit type is
                        // enabled even with no doctor. In manual mode it stays disabled until a
                        // doctor is selected.
                        VisitTypeCheckBox.IsEnabled =  (ViewModel.IsRecommendDoctorSelected && ViewModel.SelectedPatient != null) || ViewModel.SelectedDoctor != null;

                        // The recommended controls are updated only in recommend mode; in manual
                        // mode they keep their last state but are hidden by the visibility
                        // bindings.
                        if(ViewModel.IsRecommendDoctorSelected)
                        {
                            DateRecommendedPicker.IsEnabled = ViewModel.SelectedVisitType != null;
                            DateRecommendedPicker.IsReadOnly = !DateRecommendedPicker.IsEnabled;
                            TimeRecommendedPicker.IsEnabled = ViewModel.SelectedDateForRecommendedDoctor.HasValue;

                            DateRecommendedPicker.BackgroundColor = DateRecommendedPicker.IsEnabled.ToEnablePickerColor();
                            TimeRecommendedPicker.BackgroundColor = TimeRecommendedPicker.IsEnabled.ToEnablePickerColor();
                        }

                        // In manual mode time becomes pickable once a schedule date is chosen. In
                        // recommend mode it becomes pickable once a recommended date is chosen.
                        TimePicker.IsEnabled = ViewModel.IsChooseDoctorSelected ? ViewModel.SelectedDoctorSchedule != null : ViewModel.SelectedDateForRecommendedDoctor.HasValue;

                        SpecializationPicker.BackgroundColor = SpecializationPicker.IsEnabled.ToEnablePickerColor();
                        AdultLabel.TextColor = ChildrenLabel.TextColor = VisitTypeCheckBox.IsEnabled.ToEnableTextColor();
                        HospitalPicker.BackgroundColor = HospitalPicker.IsEnabled.ToEnablePickerColor();
                        TimePicker.BackgroundColor = TimePicker.IsEnabled.ToEnablePickerColor();
                    });

                    ChangeDoctorTapGesture.Command = ViewModel.GoToChooseDoctor;

                    // Patients and specialities are fetched only when IsReloadData is set. Each
                    // command runs once per activation, and InvokeCommand skips it if the command
                    // cannot execute at that moment.
                    if(ViewModel.IsReloadData)
                    {
                        Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetMyPatients);

                        Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetAllDoctorSpecialities);
                    }
                }
            );
		}
	}
}

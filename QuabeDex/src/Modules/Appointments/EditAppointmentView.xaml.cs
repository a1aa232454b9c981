/*
 * Drives the appointment edit screen: it binds every picker, checkbox, entry and button to
 * EditAppointmentViewModel and answers the view model's loading, error and message interactions
 * with dialogs. All wiring runs inside WhenActivated, so each handler and subscription is dropped
 * when the view deactivates. Two modes, recommended doctor and manual doctor choice, are switched
 * by tap gestures, and the mode flags decide which pickers are shown. One combined subscription
 * recomputes the enabled state and colours of the inputs whenever a relevant selection changes. On
 * activation, patients and specialities are fetched only when the view model asks for a reload.
 */
using Acr.UserDialogs;
using QuabeDex.Common.Enums;
using QuabeDex.Extensions;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Appointments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAppointmentView : BaseContentView<EditAppointmentViewModel>
    {
        public EditAppointmentView()
        {
            InitializeComponent();

            // Each picker shows its items through the Title property path, and nameof keeps that
            // path in step with renames of the item view models.
            PatientPicker.ItemDisplayBinding = new Binding(nameof(Account.PatientDropDownItemViewModel.Title));
            SpecializationPicker.ItemDisplayBinding = new Binding(nameof(Doctor.FilterItemViewModel.Title));
            HospitalPicker.ItemDisplayBinding = new Binding(nameof(Doctor.FilterItemViewModel.Title));
            DatePicker.ItemDisplayBinding = new Binding(nameof(DoctorDateScheduleDropdownItemViewModel.Title));

            // The minimum is computed once, from the device clock, when the view is built. A view
            // created at 23:50 on the 10th accepts the 11th onward, and it still does so if it is
            // shown after midnight.
            DateRecommendedPicker.MinimumDate = DateTime.Now.AddDays(1);

            // DisposeWith ties each registration to this activation, so activating again registers
            // fresh handlers instead of stacking duplicates.
            this.WhenActivated(disposable =>
            {
                // The output is set before the spinner opens, so the view model's call to Handle
                // finishes at once and does not wait on the dialog.
                Interactions.LoadingDataStarted.RegisterHandler(arg =>
                {
                    arg.SetOutput(Unit.Default);
                    UserDialogs.Instance.ShowLoading();
                })
                .DisposeWith(disposable);

                // The spinner is hidden before the error popup opens. The awaited popup result
                // becomes the interaction output, so the view model resumes only after the user
                // dismisses it.
                Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                {
                    UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    arg.SetOutput(result);
                })
                .DisposeWith(disposable);

                // The title is always the fixed reschedule-success resource, and only the body
                // comes from the input message.
                Interactions.ShowMessage.RegisterHandler(async arg =>
                {
                    UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowAlertAsync(
                        AppResources.RESCHEDULE_SUCCESS_TITLE_CAPS,
                        arg.Input.Message,
                        "OK"
                    );
                    arg.SetOutput(result);
                })
                .DisposeWith(disposable);

                // SelectedDoctor is a source only so that the check runs again when the doctor
                // changes. Its value is ignored, and UpdateChooseDoctorView receives just whether
                // manual choice is the active option.
                this.WhenAnyValue(x => x.ViewModel.SelectedDoctorAppointmentType, x => x.ViewModel.SelectedDoctor,
                    (doctorAppointmentType, selectedDoctor) => doctorAppointmentType == DoctorAppointmentOptionsType.ChooseDoctorManually)
                    .Do(isChooseDoctorManually => UpdateChooseDoctorView(isChooseDoctorManually))
                    .Subscribe()
                    .DisposeWith(disposable);

                // These gestures are assigned here rather than in the constructor because
                // ViewModel is only guaranteed on activation.
                RecommendDoctorGestureRecognizer.Command = ViewModel.SelectRecommendDoctor;
                ChooseDoctorGestureRecognizer.Command = ViewModel.SelectChooseDoctorManually;
                ChooseAdultGestureRecognizer.Command = ViewModel.SelectAdultVisitType;
                ChooseChildrenGestureRecognizer.Command = ViewModel.SelectChildrenVisitType;

                // Item lists bind one way, while selections bind two way so that picker changes
                // flow back into the view model.
                this.OneWayBind(
                    ViewModel, 
                    vm => vm.Patients, 
                    v => v.PatientPicker.ItemsSource);
                this.Bind(
                    ViewModel, 
                    vm => vm.SelectedPatient, 
                    v => v.PatientPicker.SelectedItem);
                this.Bind(
                    ViewModel, 
                    vm => vm.IsRecommendDoctorSelected, 
                    v => v.RecommendDoctorCheckbox.IsChecked);
                this.Bind(
                    ViewModel, 
                    vm => vm.IsChooseDoctorSelected, 
                    v => v.ChooseDoctorCheckbox.IsChecked);
                // The specialization picker is shown only in manual-choice mode.
                this.OneWayBind(
                    ViewModel, 
                    vm => vm.IsChooseDoctorSelected, 
                    v => v.SpecializationPicker.IsVisible);
                this.OneWayBind(
                    ViewModel, 
                    vm => vm.Specialities, 
                    v => v.SpecializationPicker.ItemsSource);
                this.Bind(
                    ViewModel,
                    vm => vm.SelectedSpeciality,
                    v => v.SpecializationPicker.SelectedItem);

                this.BindCommand(ViewModel, vm => vm.GoToChooseDoctor, v => v.ChooseDoctorButton);
                this.OneWayBind(
                    ViewModel, 
                    vm => vm.IsVisitorTypeVisible,
                    v => v.VisitTypeCheckBox.IsVisible);
                this.Bind(
                    ViewModel,
                    vm => vm.IsAdultVisitTypeSelected,
                    v => v.AdultCheckbox.IsChecked);
                this.Bind(
                    ViewModel, 
                    vm => vm.IsChildrenVisitTypeSelected,
                    v => v.ChildrenCheckbox.IsChecked);
                this.OneWayBind(
                    ViewModel, 
                    vm => vm.Hospitals, 
                    v => v.HospitalPicker.ItemsSource);
                this.Bind(
                    ViewModel, 
                    vm => vm.SelectedHospital, 
                    v => v.HospitalPicker.SelectedItem);
                this.OneWayBind(
                    ViewModel, 
                    vm => vm.DoctorSchedules, 
                    v => v.DatePicker.ItemsSource);
                this.Bind(
                    ViewModel,
                    vm => vm.SelectedDoctorSchedule,
                    v => v.DatePicker.SelectedItem);

                // The time picker and the recommended time picker share one source and one
                // selection. Whichever of them is visible in the current mode writes
                // SelectedDoctorTimeSchedule.
                this.OneWayBind(
                    ViewModel,
                    vm => vm.DoctorTimeSchedules,
                    v => v.TimePicker.ItemsSource);
                this.Bind(
                    ViewModel,
                    vm => vm.SelectedDoctorTimeSchedule,
                    v => v.TimePicker.SelectedItem);

                this.OneWayBind(
                    ViewModel,
                    vm => vm.DoctorTimeSchedules,
                    v => v.TimeRecommendedPicker.ItemsSource);
                this.Bind(
                    ViewModel,
                    vm => vm.SelectedDoctorTimeSchedule,
                    v => v.TimeRecommendedPicker.SelectedItem);

                this.Bind(
                    ViewModel, 
                    vm => vm.PatientConcern, 
                    v => v.ConcernEntry.Text);
                this.BindCommand(ViewModel, vm => vm.MakeAppointment, v => v.MakeAppointmentButton);


                // Manual mode shows the date/time grid, and recommend mode shows the separate
                // recommended date and time pickers.
                this.OneWayBind(
                    ViewModel, 
                    vm => vm.IsChooseDoctorSelected, 
                    v => v.DateTimeGrid.IsVisible);

                this.OneWayBind(
                    ViewModel, 
                    vm => vm.IsRecommendDoctorSelected, 
                    v => v.DateRecommendedPicker.IsVisible);

                this.OneWayBind(
                    ViewModel, 
                    vm => vm.IsRecommendDoctorSelected, 
                    v => v.TimeRecommendedPicker.IsVisible);

                // The adapter drops the sender and forwards only the event args, so each picked
                // date is stored as SelectedDateForRecommendedDoctor.
                Observable.FromEvent<EventHandler<DateChangedEventArgs>, DateChangedEventArgs>(
                    evt => (s, e) => evt(e),
                    h => DateRecommendedPicker.DateSelected += h, h => DateRecommendedPicker.DateSelected -= h)
                    .Do(x => ViewModel.SelectedDateForRecommendedDoctor = x.NewDate)
                    .Subscribe()
                    .DisposeWith(disposable);
                
                // Every tap on the recommend option clears the recommended date picker, including
                // a tap when that option is already selected.
                Observable.FromEvent<EventHandler, EventArgs>(
                    evt => (s, e) => evt(e),
                    h => RecommendDoctorGestureRecognizer.Tapped += h,
                    h => RecommendDoctorGestureRecognizer.Tapped -= h)
                    .Do(_ => DateRecommendedPicker.InvokeClearDate())
                    .Subscribe()
                    .DisposeWith(disposable);

                // WhenAnyValue also emits the current value on subscription. The clear therefore
                // runs once on activation too, but only while the view model holds no recommended
                // date.
                this.WhenAnyValue(x => x.ViewModel.SelectedVisitType)
                    .Where(_ => ViewModel.SelectedDateForRecommendedDoctor == null)
                    .Do(_ => DateRecommendedPicker.InvokeClearDate())
                    .Subscribe()
                    .DisposeWith(disposable);

                // The date picker's enabled state and background follow schedule availability
                // together, so both always agree.
                this.WhenAnyValue(x => x.ViewModel.IsDoctorScheduleAvailable)
                    .Do(x =>
                    {
                        DatePicker.IsEnabled = x;
                        DatePicker.BackgroundColor = x.ToEnablePickerColor();
                    })
                    .Subscribe()
                    .DisposeWith(disposable);

                // The anonymous object only signals a change, and the handler reads ViewModel
                // directly. The 10 ms throttle folds a burst, such as one selection resetting
                // several dependent values, into a single pass. The throttle emits on a timer
                // scheduler, so ObserveOn is needed before any control is touched.
                this.WhenAnyValue(
                        x => x.ViewModel.IsChooseDoctorSelected,
                        x => x.ViewModel.SelectedPatient,
                        x => x.ViewModel.SelectedSpeciality,
                        x => x.ViewModel.SelectedDoctor,
                        x => x.ViewModel.SelectedVisitType,
                        x => x.ViewModel.SelectedHospital,
                        x => x.ViewModel.SelectedDoctorSchedule,
                        x => x.ViewModel.SelectedDateForRecommendedDoctor,
                        (a, b, c, d, e, f, g, h) => new
                        {
                            a,
                            b,
                            c,
                            d,
                            e,
                            f,
                            g,
                            h
                        })
                        .Throttle(TimeSpan.FromMilliseconds(10))
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Do(_ =>
                        {
                            HospitalPicker.IsEnabled = ViewModel.SelectedPatient != null;
                            SpecializationPicker.IsEnabled = ViewModel.IsRecommendDoctorSelected || ViewModel.SelectedPatient != null;
                            // The && binds tighter than ||, so this reads as (recommend mode and a
                            // patient chosen) or a doctor chosen. In manual mode with a patient
                            // but no doctor, the visit type stays disabled.
                            VisitTypeCheckBox.IsEnabled = ViewModel.IsRecommendDoctorSelected && ViewModel.SelectedPatient != null || ViewModel.SelectedDoctor != null;

                            // The recommended pickers are recomputed only in recommend mode. In
                            // manual mode they keep their last state.
                            if (ViewModel.IsRecommendDoctorSelected)
                            {
                                DateRecommendedPicker.IsEnabled = ViewModel.SelectedVisitType != null;
                                // Read-only mirrors the enabled flag, so the date cannot be edited
                                // until a visit type is selected.
                                DateRecommendedPicker.IsReadOnly = !DateRecommendedPicker.IsEnabled;

                                TimeRecommendedPicker.IsEnabled = ViewModel.SelectedDateForRecommendedDoctor != null;

                                DateRecommendedPicker.BackgroundColor = DateRecommendedPicker.IsEnabled.ToEnablePickerColor();
                                TimeRecommendedPicker.BackgroundColor = TimeRecommendedPicker.IsEnabled.ToEnablePickerColor();
                            }

                            // In manual mode, the time picker opens once a schedule date is
                            // chosen. Otherwise it depends on whether a recommended date has a
                            // value.
                            TimePicker.IsEnabled = ViewModel.IsChooseDoctorSelected ?
                                                        ViewModel.SelectedDoctorSchedule != null :
                                                        ViewModel.SelectedDateForRecommendedDoctor.HasValue;

                            SpecializationPicker.BackgroundColor = SpecializationPicker.IsEnabled.ToEnablePickerColor();
                            // The chained assignment gives both visit-type labels the same colour
                            // as the checkbox state.
                            AdultLabel.TextColor =
                                ChildrenLabel.TextColor =
                                    VisitTypeCheckBox.IsEnabled.ToEnableTextColor();
                            HospitalPicker.BackgroundColor = HospitalPicker.IsEnabled.ToEnablePickerColor();
                            TimePicker.BackgroundColor = TimePicker.IsEnabled.ToEnablePickerColor();

                        })
                        .Subscribe()
                        .DisposeWith(disposable);

                // This tap target and ChooseDoctorButton both run the GoToChooseDoctor command.
                ChangeDoctorTapGesture.Command = ViewModel.GoToChooseDoctor;

                // Each Observable.Return emits once, so each command is invoked at most once per
                // activation, and InvokeCommand skips it when the command cannot execute.
                if (ViewModel.IsReloadData)
                {
                    Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetMyPatients);
                    Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetAllDoctorSpecialities);
                }
            });
        }
    }
}

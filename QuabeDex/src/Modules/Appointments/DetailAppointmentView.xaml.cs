/*
 * Shows the details of one appointment and connects its buttons to the view model. On activation
 * the view registers an error popup for failed loads and sets up the expand toggle for the
 * doctor's occupation text. It subscribes to the view model's Appointment so that each non-null
 * value is written into the labels by UpdateData on the main thread, and it binds visibility,
 * colors and ratings. The load command GetDetailAppointment runs last, after every binding and
 * subscription exists, so the appointment it produces reaches the screen. UpdateData and the
 * toggle command share the occupation strings and the expand flag.
 */
using QuabeDex.Common.Enums;
using QuabeDex.Controls;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Extensions;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using ReactiveUI;
using Lorvobex.ViewBaseModule;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Appointments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailAppointmentView : BaseContentView<DetailAppointmentViewModel>
    {
        /// <summary>
        /// Complete occupation text, rebuilt by UpdateData for each appointment that has a doctor.
        /// </summary>
        private string _DoctorOccupationFull;
        /// <summary>
        /// Written only when the full text is longer than 100 characters, which is also the only
        /// time the show-more layout is made visible.
        /// </summary>
        private string _DoctorOccupationTrim;
        /// <summary>
        /// True while the label shows the full occupation text, false while it shows the trimmed
        /// text.
        /// </summary>
        private bool _IsExpand;

        public DetailAppointmentView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // Shows the error popup with the interaction's input and hands the popup result
                // back to the code that raised the interaction. DisposeWith removes the handler
                // when the view deactivates.
                Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                {
                    var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    arg.SetOutput(result);
                }).DisposeWith(disposable);
                // Swaps the label between the trimmed and full text, turns the arrow image and
                // changes the caption to match.
                ShowMoreOccupationButton.Command = new Command(() =>
                {
                    if (_IsExpand)
                    {
                        DoctorOccupationLabel.Text = _DoctorOccupationTrim;
                        // Collapsed state: the arrow returns to 0 degrees. The expanded state
                        // turns it to 180.
                        DoctorOccupationCollapseImage.RotateTo(0);
                        DoctorOccupationCollapseLabel.Text = AppResources.DOCTOR_ABOUT_SHOW_MORE;
                    }
                    else
                    {
                        DoctorOccupationLabel.Text = _DoctorOccupationFull;
                        DoctorOccupationCollapseImage.RotateTo(180);
                        DoctorOccupationCollapseLabel.Text = AppResources.DOCTOR_ABOUT_COLLAPSE;
                    }

                    // The flag is flipped after the swap, so the next tap takes the other branch.
                    _IsExpand = !_IsExpand;
                });
                // Null appointments are filtered out, so UpdateData always receives an instance.
                // ObserveOn moves the work to the main thread because UpdateData writes to
                // controls.
                this.WhenAnyValue(x => x.ViewModel.Appointment)
                    .Where(x => x != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(UpdateData)
                    .Subscribe()
                    .DisposeWith(disposable);

                // These commands are assigned once per activation rather than bound, so a command
                // instance replaced later on the view model is not picked up.
                CancelButton.Command = ViewModel.CancelAppointment;
                GiveRatingButton.Command = ViewModel.OpenRating;
                RescheduleButton.Command = ViewModel.RescheduleAppointment;

                this.OneWayBind(ViewModel,
                    vm => vm.CancelAppointmentButtonBackgroundColor,
                    v => v.CancelButton.BackgroundColor
                );
                this.OneWayBind(ViewModel,
                    vm => vm.CancelAppointmentButtonTextColor,
                    v => v.CancelButton.TextColor
                );

                // IsRatingVisible shows or hides the whole service and rating container.
                this.OneWayBind(ViewModel,
                   vm => vm.IsRatingVisible,
                   v => v.ServiceParentView.IsVisible
                );

                // The single flag IsRatingStarVisible drives five controls: both rating labels,
                // both star bars and the feedback label.
                this.OneWayBind(ViewModel,
                    vm => vm.IsRatingStarVisible,
                    v => v.DoctorRatingLabel.IsVisible
                );

                this.OneWayBind(ViewModel,
                    vm => vm.IsRatingStarVisible,
                    v => v.DoctorRatingBar.IsVisible
                );

                this.OneWayBind(ViewModel,
                    vm => vm.IsRatingStarVisible,
                    v => v.HospitalRatingLabel.IsVisible
                );

                this.OneWayBind(ViewModel,
                    vm => vm.IsRatingStarVisible,
                    v => v.HospitalRatingBar.IsVisible
                );

                this.OneWayBind(ViewModel,
                    vm => vm.IsRatingStarVisible,
                    v => v.FeedbackLabel.IsVisible
                );

                this.OneWayBind(ViewModel,
                    vm => vm.IsGiveRatingVisible,
                    v => v.GiveRatingButton.IsVisible
                );

                this.OneWayBind(ViewModel,
                    vm => vm.IsCancelAppointmentVisible,
                    v => v.CancelButton.IsVisible
                );

                this.OneWayBind(ViewModel,
                    vm => vm.IsRescheduleAppointmentVisible,
                    v => v.RescheduleButton.IsVisible
                );

                this.OneWayBind(ViewModel,
                   vm => vm.DoctorRating,
                   v => v.DoctorRatingBar.SelectedStarValue
                );

                this.OneWayBind(ViewModel,
                   vm => vm.HospitalRating,
                   v => v.HospitalRatingBar.SelectedStarValue
                );

                // A null rating message is shown as "-" instead of an empty label.
                this.OneWayBind(ViewModel,
                   vm => vm.RatingMessage,
                   v => v.MessageLabel.Text,
                   c => c ?? "-"
                );

                // The arrival hint appears only for open appointments that are not online visits.
                this.OneWayBind(ViewModel,
                    vm => vm.Appointment,
                    v => v.ArrivalSuggestLabel.IsVisible,
                    c => c.AppointmentStatusId == AppointmentStatus.Open && c.VisitType != VisitType.Online
                );

                // The booking and rating point labels appear only for closed appointments with
                // non-empty text. The ?. operator makes a null MessageCollectionPoint count as
                // empty, which hides the label.
                this.OneWayBind(ViewModel,
                    vm => vm.Appointment,
                    v => v.BookingPointLabel.IsVisible,
                    c => c.AppointmentStatusId == AppointmentStatus.Closed && !string.IsNullOrEmpty(c.MessageCollectionPoint?.Booking)
                );

                this.OneWayBind(ViewModel,
                    vm => vm.Appointment,
                    v => v.RatingPointLabel.IsVisible,
                    c => c.AppointmentStatusId == AppointmentStatus.Closed && !string.IsNullOrEmpty(c.MessageCollectionPoint?.Rating)
                );

                // The text follows the nested property path and is set independently of the
                // visibility bindings above.
                this.OneWayBind(ViewModel,
                    vm => vm.Appointment.MessageCollectionPoint.Booking,
                    v => v.BookingPointLabel.Text
                );

                this.OneWayBind(ViewModel,
                    vm => vm.Appointment.MessageCollectionPoint.Rating,
                    v => v.RatingPointLabel.Text
                );

                // Shows the reason label when the rating section is visible but the stars are not.
                // For example, IsRatingVisible true and IsRatingStarVisible false gives true.
                this.WhenAnyValue(
                        x => x.ViewModel.IsRatingVisible,
                        x => x.ViewModel.IsRatingStarVisible,
                        (a, b) => a && !b
                    )
                    .BindTo(this, x => x.ServiceLabelReason.IsVisible);

                // Raises the loading-finished interaction once per activation. Subscribe is what
                // makes Handle run.
                Interactions.LoadingDataFinished
                    .Handle(Unit.Default)
                    .Subscribe();
                // Runs GetDetailAppointment once with a Unit value. It comes after all bindings so
                // that its result is observed.
                Observable
                    .Return(Unit.Default)
                    .InvokeCommand(ViewModel.GetDetailAppointment);
            });
        }

        /// <summary>
        /// Copies one appointment into the controls. It is called from the Appointment subscription
        /// on the main thread with a non-null value.
        /// </summary>
        private void UpdateData(Appointment appointment)
        {
            if (appointment.Doctor != null)
            {
                var doctor = appointment.Doctor;
                // The image is replaced only for a well-formed URI. A null Image evaluates to
                // false and leaves the current source in place.
                if (doctor.Image?.IsWellFormedOriginalString() ?? false)
                {
                    DoctorImage.Source = ImageSource.FromUri(doctor.Image);
                }
                DoctorNameLabel.Text = doctor.Name;
                _DoctorOccupationFull = doctor.ToOccupation(", ");
                // Example: a 130-character text becomes its first 100 characters plus "...", which
                // is 103 characters, and the show-more layout is shown.
                var showShowMore = _DoctorOccupationFull.Length > 100;
                if (showShowMore)
                {
                    _DoctorOccupationTrim = _DoctorOccupationFull.Substring(0, 100) + "...";
                }
                ShowMoreOccupationStackLayout.IsVisible = showShowMore;
                DoctorOccupationLabel.Text = showShowMore ? _DoctorOccupationTrim : _DoctorOccupationFull;
            }

            PatientNameLabel.Text = Extensions.ParseExtension.ToFullName(appointment.FirstName, appointment.LastName);
            var IsHavePatient = appointment.Patient != null;
            if (IsHavePatient)
            {
                // The tap command is set only when a patient exists. The info icon is hidden
                // otherwise.
                InfoPatientTapGesture.Command = ViewModel.OpenPatient;
            }
            InfoPatientImage.IsVisible = IsHavePatient;

            // Each known status sets its own icon, caption and color pair from application
            // resources. A status not listed here leaves the previous values unchanged.
            switch (appointment.AppointmentStatusId)
            {
                case Common.Enums.AppointmentStatus.Cancel:
                    StatusImage.Source = ImageSource.FromFile("cancel_status_appointment");
                    StatusLabel.Text = AppResources.CANCEL_ENG;
                    StatusLabel.TextColor = (Color)Application.Current.Resources["RedChoco"];
                    StatusFrame.BackgroundColor = (Color)Application.Current.Resources["RedBg"];
                    break;
                case Common.Enums.AppointmentStatus.Closed:
                    StatusImage.Source = ImageSource.FromFile("closed");
                    StatusLabel.Text = AppResources.CLOSED_ENG;
                    StatusLabel.TextColor = (Color)Application.Current.Resources["Green"];
                    StatusFrame.BackgroundColor = (Color)Application.Current.Resources["GreenBg"];
                    break;
                case Common.Enums.AppointmentStatus.Open:
                    StatusImage.Source = ImageSource.FromFile("open");
                    StatusLabel.Text = AppResources.OPEN_ENG;
                    StatusLabel.TextColor = (Color)Application.Current.Resources["Yellow"];
                    StatusFrame.BackgroundColor = (Color)Application.Current.Resources["YellowBg"];
                    break;
                case Common.Enums.AppointmentStatus.Confirm:
                    StatusImage.Source = ImageSource.FromFile("confirm");
                    StatusLabel.Text = AppResources.CONFIRM_STATUS_DETAIL_ENG;
                    StatusLabel.TextColor = (Color)Application.Current.Resources["Blue"];
                    StatusFrame.BackgroundColor = (Color)Application.Current.Resources["BlueBg"];
                    break;
            }

            // Children maps to CHILDREN and Adult maps to ADULT. Any other visit type maps to the
            // online meeting text.
            AppointmentTypeLabel.Text = appointment.VisitType == Common.Enums.VisitType.Children
                ? AppResources.CHILDREN :
                appointment.VisitType == Common.Enums.VisitType.Adult
                    ? AppResources.ADULT
                    : AppResources.ONLINE_MEETING;

            LocationLabel.Text = appointment.Hospital?.Title;
            // The chained assignment gives the location value and its title the same visibility.
            LocationLabel.IsVisible =
                LocationTitleLabel.IsVisible =
                appointment.Hospital != null;
            AppointmentIdLabel.Text = appointment.AppointmentId;

            // The date is formatted for the view model's current language.
            DateLabel.Text = appointment.AppointmentDate.ToDateNameWithDay(ViewModel.CurrentLanguage);

            ScheduleLabel.Text = appointment.ScheduleNo;
            ScheduleLabel.IsVisible =
                ScheduleTitleLabel.IsVisible =
                appointment.ScheduleNo != null;

            // Children visits get a formatted message with the child's name, the doctor and the
            // hospital. Other visits replace the :TIME placeholder with the appointment time.
            ArrivalSuggestLabel.Text = appointment.VisitType == Common.Enums.VisitType.Children
                ? string.Format(AppResources.ARRIVAL_SUGGESTION_CHILD, appointment.FirstName, appointment.Doctor?.Name, appointment.Hospital?.Title)
                : AppResources.ARRIVAL_SUGGESTION.Replace(":TIME", appointment.AppointmentTime);

            // The queue number and its title are shown only for non-children visits with a queue
            // above zero. For example, a queue of 0 hides both.
            BookingNumberLabel.Text = appointment.AppointmentQueue.ToString();
            BookingTitleLabel.IsVisible =
                BookingNumberLabel.IsVisible =
                appointment.VisitType != Common.Enums.VisitType.Children
                && appointment.AppointmentQueue > 0;
        }
    }
}

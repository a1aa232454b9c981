/*
 * Drives a screen showing one appointment's details. Running GetDetailAppointment fetches the full
 * record, sets visibility flags, button colors and rating fields from its status and visit type,
 * and then replaces Appointment with the fetched record. The other commands push a page, a modal
 * or a popup built from whatever Appointment holds when they run. A yes in the cancel confirmation
 * opens a cancel-reason popup, but only while the view is active. Load failures are logged and
 * passed to a shared interaction, and a small item class pairs a doctor schedule with a localized
 * date title.
 */
using QuabeDex.Modules.Popup;
using RxNavigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using Xamarin.Forms;
using System.Reactive.Linq;
using QuabeDex.Services.Appointments;
using System.Reactive.Disposables;
using ReactiveUI.XamForms;
using Lorvobex.ViewBaseModule;
using System.Reactive;
using RxNavigation.XamForms.PopupNavigation;
using QuabeDex.Common.Enums;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Modules.Doctor;
using Lorvobex.Language;
using QuabeDex.Resx;
using System.Collections.Immutable;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Extensions;
using System.Linq;

namespace QuabeDex.Modules.Appointments
{
    public class DetailAppointmentViewModel : BaseViewModel
    {
        public ReactiveCommand<Unit, Data.Models.Appointments.Appointment> GetDetailAppointment { get; }
        public ReactiveCommand<Unit, Unit> OpenPatient { get; }
        public ReactiveCommand<Unit, Unit> CancelAppointment { get; }
        public ReactiveCommand<Unit, Unit> RescheduleAppointment { get; }
        public ReactiveCommand<Unit, Unit> OpenRating { get; }

        [Reactive]
        public Data.Models.Appointments.Appointment Appointment { get; set; }
        [Reactive]
        public bool IsRatingVisible { get; private set; }
        [Reactive]
        public bool IsRatingStarVisible { get; private set; }
        [Reactive]
        public int DoctorRating { get; private set; }
        [Reactive]
        public int HospitalRating { get; private set; }
        [Reactive]
        public string RatingMessage { get; private set; }
        [Reactive]
        public bool IsGiveRatingVisible { get; private set; }
        [Reactive]
        public bool IsCancelAppointmentVisible { get; private set; }
        [Reactive]
        public Color CancelAppointmentButtonBackgroundColor { get; private set; }
        [Reactive]
        public Color CancelAppointmentButtonTextColor { get; private set; }
        [Reactive]
        public bool IsRescheduleAppointmentVisible { get; private set; }



        public Language CurrentLanguage { get; }

        readonly IAppointmentService _AppointmentService;
        readonly ILanguageService _LanguageService;
        readonly IPopupViewStackService _PopupViewStackService;
        /// <summary>
        /// Created once, so the same instance is both pushed by CancelAppointment and subscribed to
        /// on activation; clicks on a separately created instance would reach no subscriber.
        /// </summary>
        readonly ConfirmationViewModel _ConfirmationCancelAppointmentViewModel;

        /// <summary>
        /// Built on the first OpenPatient run and reused afterwards, so every later run shows the
        /// patient taken from Appointment at that first run.
        /// </summary>
        DetailAppoinmentSeePatientViewModel _DetailAppoinmentSeePatientViewModel;

        public DetailAppointmentViewModel(Data.Models.Appointments.Appointment appointment,
            ILanguageService languageService = null,
            IPopupViewStackService popupViewStackService = null,
            IAppointmentService appointmentService = null,
            IViewStackService viewStackService = null,
            Lorvobex.FirebaseAnalytic.IFirebaseAnalyticService firebaseAnalyticService = null
            ) : base(viewStackService, firebaseAnalyticService, "Detail Appointment")
        {
            // Each null service argument falls back to the instance registered in Splat's Locator.
            _LanguageService = languageService ?? Locator.Current.GetService<ILanguageService>();
            _PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();
            _AppointmentService = appointmentService ?? Locator.Current.GetService<IAppointmentService>();
            Appointment = appointment;

            CurrentLanguage = _LanguageService.GetCurrentLanguage();

            _ConfirmationCancelAppointmentViewModel = new ConfirmationViewModel(
                AppResources.CANCEL_APPOINTMENT_QUESTION_TITLE_CAPS,
                AppResources.CANCEL_APPOINTMENT_DESCRIPTION_QUESTION_TITLE_CAPS,
                AppResources.YES_ALL_CAPS,
                AppResources.NO_ALL_CAPS
                );

            // Uses the constructor parameter rather than the Appointment property, so every run
            // fetches the id originally passed in.
            GetDetailAppointment = ReactiveCommand.CreateFromObservable(() =>
                _AppointmentService.GetDetailAppointment(appointment.AppointmentId, true)
                );

            // The state update runs inside Do, and the Subscribe at the end is what makes it run
            // for each result. A status matching none of the cases leaves every flag as it was,
            // but Appointment is still replaced.
            GetDetailAppointment
                .Do(x =>
                {
                    switch (x.AppointmentStatusId)
                    {
                        case AppointmentStatus.Open:
                            IsCancelAppointmentVisible = true;
                            // Open visits can always be cancelled, but only non-online ones can be
                            // rescheduled.
                            IsRescheduleAppointmentVisible = x.VisitType != VisitType.Online;
                            CancelAppointmentButtonBackgroundColor = Color.White;
                            CancelAppointmentButtonTextColor = (Color)Application.Current.Resources["TextBlack"];
                            IsGiveRatingVisible = false;
                            IsRatingVisible = false;
                            break;
                        case AppointmentStatus.Confirm:
                            // Confirmed visits offer cancel only when they are not online, and the
                            // cancel button switches to the blue-filled style.
                            IsCancelAppointmentVisible = x.VisitType != VisitType.Online;
                            IsRescheduleAppointmentVisible = false;
                            CancelAppointmentButtonBackgroundColor = (Color)Application.Current.Resources["Blue"];
                            CancelAppointmentButtonTextColor = Color.White;
                            IsGiveRatingVisible = false;
                            IsRatingVisible = false;
                            break;
                        case AppointmentStatus.Closed:
                            IsCancelAppointmentVisible = false;
                            IsRescheduleAppointmentVisible = false;
                            // For a rated visit, stars and message are shown. For example, Rating
                            // 4, RatingHospital null and a message of spaces give DoctorRating 4,
                            // HospitalRating 0 and RatingMessage "-".
                            if (x.Rating != null)
                            {
                                IsGiveRatingVisible = false;
                                IsRatingVisible = IsRatingStarVisible = true;
                                DoctorRating = x.Rating.Value;
                                HospitalRating = x.RatingHospital ?? 0;
                                RatingMessage = !string.IsNullOrWhiteSpace(x.RatingMessage) ? x.RatingMessage : "-";
                            }
                            else
                            {
                                IsRatingVisible = false;
                                IsGiveRatingVisible = true;
                            }
                            break;
                        case AppointmentStatus.Cancel:
                            IsCancelAppointmentVisible = false;
                            IsRescheduleAppointmentVisible = false;
                            IsGiveRatingVisible = false;
                            // A cancelled visit reuses the rating area to show the cancel reason
                            // as plain text, with the stars hidden.
                            IsRatingVisible = true;
                            IsRatingStarVisible = false;
                            RatingMessage = x.CancelReason;
                            break;
                    }

                    // Assigned after the flags, so observers of Appointment already see the
                    // matching flags.
                    Appointment = x;
                }
                )
                .Subscribe();

            // Errors from the fetch arrive here rather than ending the command. Each one is logged
            // under the VmName path, and SelectMany then waits on the LoadingDataFailed handler.
            GetDetailAppointment
                .ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/GetDetailAppointment", Splat.LogLevel.Error);
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            // Reads the Appointment property when it runs, so after a load it passes the fetched
            // record instead of the constructor argument.
            OpenRating = ReactiveCommand.CreateFromObservable(() =>
                ViewStackService.PushModal(new GiveRatingViewModel(Appointment, true))
            );

            CancelAppointment = ReactiveCommand.CreateFromObservable(() =>
                _PopupViewStackService.PushPopup(_ConfirmationCancelAppointmentViewModel)
            );

            OpenPatient = ReactiveCommand.CreateFromObservable(() =>
            {
                _DetailAppoinmentSeePatientViewModel = _DetailAppoinmentSeePatientViewModel ?? new DetailAppoinmentSeePatientViewModel(Appointment.Patient, CurrentLanguage);
                return _PopupViewStackService.PushPopup(_DetailAppoinmentSeePatientViewModel);
            });

            // Like OpenRating, this takes the current Appointment at execution time.
            RescheduleAppointment = ReactiveCommand.CreateFromObservable(() =>
                ViewStackService.PushPage(new EditAppointmentViewModel(Appointment))
            );

            // Runs on every activation, so the analytics event is sent each time the view appears.
            // It uses the parameter's Id, whereas the cancel popup below uses AppointmentId.
            this.WhenActivated(disposable =>
            {
                FirebaseAnalyticService.SendEvent("detail_appointment",
                    "appointment_id", appointment.Id.ToString());

                // This subscription is disposed on deactivation and re-created on the next
                // activation, so confirmation clicks are handled only while the view is active.
                _ConfirmationCancelAppointmentViewModel
                .ConfirmationClicked
                .Where(x => x.IsYes)
                .SelectMany(x =>
                    _PopupViewStackService.PushPopup(new CancelAppointmentReasonViewModel(Appointment.AppointmentId))
                )
                .Subscribe()
                .DisposeWith(disposable);
            });

        }

    }

    /// <summary>
    /// A dropdown entry for one doctor schedule. The constructor dereferences doctorSchedule, so it
    /// must not be null. Id is the schedule date itself, and Title is that date converted by
    /// ToDateName for the given language.
    /// </summary>
    public class DoctorDateScheduleDropdownItemViewModel
    {

        public DoctorDateScheduleDropdownItemViewModel(DoctorSchedule doctorSchedule,
            Language language)
        {
            DoctorSchedule = doctorSchedule;
            Id = doctorSchedule.Date;
            Title = doctorSchedule.Date.ToDateName(language);
        }

        public DoctorSchedule DoctorSchedule { get; }
        public DateTimeOffset Id { get; }
        public string Title { get; }

    }
}

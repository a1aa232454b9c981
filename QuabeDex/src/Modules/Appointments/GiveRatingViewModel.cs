/*
 * Collects a doctor rating, a hospital rating and an optional comment for one appointment, and
 * submits them through the appointment service when SendRating runs. The constructor wires the
 * whole flow: an analytics event and a loading interaction fire before the service call. A
 * successful reply is shown as a message, then the modal is popped and, unless
 * isFromDetailAppointment is set, the detail page is pushed. Failures are logged and reported
 * through the loading-failed interaction.
 */
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Resx;
using QuabeDex.Services.Appointments;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;

namespace QuabeDex.Modules.Appointments
{
    public class GiveRatingViewModel : BaseViewModel
    {
        readonly IAppointmentService _AppointmentService;
        public GiveRatingViewModel(Appointment appointment,
                                   bool isFromDetailAppointment,
                                   IAppointmentService appointmentService = null,
                                   IViewStackService viewStackService = null,
                                   IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "Give Rating")
        {
            _AppointmentService = appointmentService ?? Locator.Current.GetService<IAppointmentService>();

            // SendRating can execute only while RatingDoctor is above zero; RatingHospital is not
            // checked, so a hospital rating of 0 is still sent.
            var isValidDoctorRating = this.WhenAnyValue(x => x.RatingDoctor,
                                                        x => x > 0);

            SendRating = ReactiveCommand.CreateFromObservable<Unit, string>(_ => {

                // A blank or whitespace comment is logged as "-" in analytics, while the service
                // still receives Comment unchanged, even if null.
                FirebaseAnalyticService.SendEvent("give_rating", new Dictionary<string, string>
                {
                    {"appointment_id", appointment.AppointmentId },
                    {"rating", RatingDoctor.ToString() },
                    {"rating_hospital", RatingHospital.ToString() },
                    {"comment", string.IsNullOrWhiteSpace(Comment) ? "-" : Comment }
                });

                // Subscribing only starts the loading interaction; nothing waits for its result
                // before the rating call.
                Interactions.LoadingDataStarted.Handle(Unit.Default).Subscribe();

                return _AppointmentService.GiveRating(appointment.AppointmentId,
                                                      RatingDoctor,
                                                      RatingHospital,
                                                      Comment);

            }, isValidDoctorRating);

            // Each reply goes through the message dialog first, and navigation starts only once
            // that dialog's handler yields, on the main thread. A PopModal error is replaced with
            // Unit so the detail page can still be pushed.
            SendRating
                .SelectMany(arg => 
                {
                    var msg = arg;

                    // An empty or whitespace reply falls back to the localized sent-description
                    // text.
                    if(string.IsNullOrWhiteSpace(msg))
                    {
                        msg = AppResources.RATING_SENT_DESCRIPTION;
                    }

                    return Interactions.ShowMessage.Handle(new AlertInfo(message: msg,
                                                                         imageName: "ic_rate_success"));

                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(x => ViewStackService.PopModal()
                                                 .LoggedCatch(this, (Exception ex) => Observable.Return(Unit.Default))
                                                 .SelectMany(y => !isFromDetailAppointment ? ViewStackService
                                                                                            .PushPage(new DetailAppointmentViewModel(appointment), null, false, true)
                                                                                           : Observable.Return(Unit.Default)))
                .Subscribe();

            // Errors from the service call surface here, not in the success chain; each is logged
            // under this view model's name and passed to LoadingDataFailed.
            SendRating
                .ThrownExceptions
                .SelectMany(ex =>
                           {
                               this.Log().Write(ex, $"{VmName}/SendRating", LogLevel.Error);
                               return Interactions.LoadingDataFailed.Handle(ex);
                           })
                .Subscribe();

            this.WhenActivated(disposable =>
            {
                
            });
        }


        [Reactive]
        public int RatingDoctor { get; set; }

        [Reactive]
        public int RatingHospital { get; set; }

        [Reactive]
        public string Comment { get; set; }

        public ReactiveCommand<Unit, string> SendRating { get; }

    }
}

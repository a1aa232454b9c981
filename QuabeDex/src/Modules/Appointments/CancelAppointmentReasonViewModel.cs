/*
 * Cancels one appointment with a reason the user types into a popup. Running CancelAppointment
 * sends an analytics event, starts the loading interaction and calls the appointment service. The
 * string it returns, or a default text when blank, is shown as a message. Then PopAllPopup runs
 * and the appointment history page is pushed. Errors are logged and handed to the loading-failed
 * interaction.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using QuabeDex.Common;
using QuabeDex.Resx;
using QuabeDex.Services.Appointments;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Lorvobex.ViewBaseModule;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;

namespace QuabeDex.Modules.Appointments
{
    public class CancelAppointmentReasonViewModel : BasePopupViewModel
    {
        #region Private Fields  

        readonly IMakeAppointmentService _MakeAppointmentService;

        #endregion

        public CancelAppointmentReasonViewModel(
            string appointmentId,
            IMakeAppointmentService makeAppointmentService = null,
            IPopupViewStackService popupViewStackService = null,
            IViewStackService viewStackService = null,
            Lorvobex.FirebaseAnalytic.IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(popupViewStackService, viewStackService, firebaseAnalyticService, "Cancel Appointment")
        {
            // Falls back to the Splat locator when no service is injected.
            _MakeAppointmentService = makeAppointmentService ?? Locator.Current.GetService<IMakeAppointmentService>();

           CancelAppointment = ReactiveCommand.CreateFromObservable(
               (Unit arg) => 
               {
                   // A null Reason is sent as an empty string in the event.
                   base.FirebaseAnalyticService.SendEvent("cancel_appointment", new Dictionary<string, string>{
                       {"appointment_id", appointmentId},
                       {"reason", Reason ?? string.Empty }
                   });

                   // Subscribed without waiting, so the service call below starts right away
                   // rather than after the handler completes.
                   Interactions.LoadingDataStarted.Handle(arg)
                .Subscribe();

                   // Reason is read each time the command runs, not captured at construction.
                   return _MakeAppointmentService.CancelAppointment(appointmentId, Reason);
               });

            // Runs once per successful result; the message interaction must complete before
            // navigation starts.
            CancelAppointment.SelectMany(x =>
            {
                var desc = x;

                if (string.IsNullOrWhiteSpace(desc))
                    desc = AppResources.CANCELLATION_APPOINTMENT_SUCCESSFUL_DESCRIPTION;

                return Interactions.ShowMessage.Handle(new AlertInfo(desc));
            })
            .SelectMany(x => PopupViewStackService.PopAllPopup(true)
                                                  .Concat(
                ViewStackService.PushPage(new AppointmentHistoryViewModel(), null, false)))
                .Subscribe();

            // Failures from the service observable arrive here instead of escaping to ReactiveUI's
            // default exception handler.
            CancelAppointment
                .ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, VmName + "/CancelAppointment", LogLevel.Error);
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

           this.WhenActivated(disposable =>
           {

           });
        }

        #region Implement IDisposable  

        public void Dispose()
        {
           
        }

        #endregion

        #region Public Properties  

        [Reactive]
        public string Reason { get; set; }

        public ReactiveCommand<Unit, string> CancelAppointment { get; }

        #endregion

    }
}

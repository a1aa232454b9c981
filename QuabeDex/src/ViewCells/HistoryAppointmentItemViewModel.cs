using QuabeDex.Common.Enums;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Extensions;
using Lorvobex.Language;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace QuabeDex.ViewCells
{
    public class HistoryAppointmentItemViewModel : BaseViewModel
    {
        public HistoryAppointmentItemViewModel(Appointment appointment, Language currentLanguage) : base(null, null, null)
        {
            Appointment = appointment;
            Name = appointment.FirstName.ToFullName(appointment.LastName);
            var cultureInfo = currentLanguage.ToCultureInfo();
            var date = appointment.AppointmentDate
                      .ToString("ddd, d MMMM yyyy", cultureInfo);
            Description = date + " | " + appointment.AppointmentTime;
            AppointmentId = appointment.AppointmentId;
            switch (appointment.AppointmentStatusId)
            {
                case Common.Enums.AppointmentStatus.Open:
                    AppointmentStatus = HistoryAppointmentStatus.Open;
                   break;
                case Common.Enums.AppointmentStatus.Confirm:
                    AppointmentStatus = HistoryAppointmentStatus.Confirm;
                    break;
                case Common.Enums.AppointmentStatus.Cancel:
                    AppointmentStatus = HistoryAppointmentStatus.Cancelled;
                    break;
                case Common.Enums.AppointmentStatus.Closed:
                    AppointmentStatus = appointment.Rating != null ? HistoryAppointmentStatus.DoneWithRating : HistoryAppointmentStatus.DoneWithoutRating;
                    break;
            }

            GiveRating = ReactiveCommand.CreateFromObservable((Appointment arg) =>
                ViewStackService.PushModal(new Modules.Appointments.GiveRatingViewModel(arg, false)));
            OpenDetailAppointment = ReactiveCommand.CreateFromObservable((Appointment arg) =>
                ViewStackService.PushPage(new Modules.Appointments.DetailAppointmentViewModel(arg)));
        }

        public Appointment Appointment { get; }
        public string Name { get; }

        public string Description { get; }

        public string AppointmentId { get; }

        public HistoryAppointmentStatus AppointmentStatus { get; }

        public ReactiveCommand<Appointment, Unit> GiveRating { get; }

        public ReactiveCommand<Appointment, Unit> OpenDetailAppointment { get; }

        public enum HistoryAppointmentStatus
        {
            Open,
            Confirm,
            Cancelled,
            DoneWithRating,
            DoneWithoutRating,
        }

    }
}

using QuabeDex.Data.Models.Appointments;
using System;

namespace QuabeDex.Services.Appointments
{
    /// <summary>
    /// One appointment's detail, and its rating once the visit is done.
    /// </summary>
    public interface IAppointmentService
    {
        IObservable<Appointment> GetDetailAppointment(string appointmentId, bool withCache = true);

        IObservable<string> GiveRating(string appointmentId, int rating, int? ratingHospital, string comment);
    }
}

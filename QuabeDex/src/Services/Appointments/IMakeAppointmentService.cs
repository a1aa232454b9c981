/*
 * Declares the booking calls as observables. Creating and rescheduling take the same doctor,
 * hospital, visit type, schedule, time and patient, and rescheduling also takes the id of the
 * appointment it replaces.
 */
using QuabeDex.Data.Models.Appointments;
using System;

namespace QuabeDex.Services.Appointments
{
    /// <summary>
    /// Books, reschedules and cancels appointments; each gives the server's message.
    /// </summary>
    public interface IMakeAppointmentService
    {
        IObservable<string> CancelAppointment(string appointmentId, string reason);

        /// <summary>
        /// The date comes in doctorSchedule and the time of day in time; slot and concern are
        /// optional and stay null when left out.
        /// </summary>
        IObservable<(Appointment Appointment, string Message)> CreateAppointment(int doctorId, int hospitalId,
            string visitType, DateTimeOffset doctorSchedule, string time, string patientId, string slot = null, string concern = null);

        IObservable<(Appointment Appointment, string Message)> RescheduleAppointment(string oldAppointmentId, int doctorId, int hospitalId,
            string visitType, DateTimeOffset doctorSchedule, string time, string patientId, string slot = null, string concern = null);
    }
}

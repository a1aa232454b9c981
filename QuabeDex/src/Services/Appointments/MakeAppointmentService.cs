/*
 * Cancels, books and reschedules appointments through the appointment API client. Each response
 * goes through the status check and is turned into the server's alert message, with the
 * appointment data added for bookings. Booking and rescheduling call the same create-or-edit
 * endpoint and differ only in the previous-appointment argument.
 */
using System;
using System.Reactive.Linq;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Extensions;
using Lorvobex.Common;
using Lorvobex.Common.Models;
using Lorvobex.ServiceBaseModule;
using Splat;

namespace QuabeDex.Services.Appointments
{
    public class MakeAppointmentService : IMakeAppointmentService
    {
        private readonly IApiService<IAppointmentAPI> _ApiService;

        /// <summary>
        /// Falls back to Splat's locator when no client is passed.
        /// </summary>
        public MakeAppointmentService(IApiService<IAppointmentAPI> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IAppointmentAPI>>();
        }

        public IObservable<string> CancelAppointment(string appointmentId, string reason)
        {
            return _ApiService.UserInitiated
                .CancelAppointment(appointmentId, reason)
                .Select(x =>
                {
                    x.EnsureSuccessAndValidStatusCode();
                    return x.Alert.Message;
                });
        }

        public IObservable<(Appointment Appointment, string Message)> CreateAppointment(int doctorId, int hospitalId, 
            string visitType, DateTimeOffset doctorSchedule, string time, string patientId, string slot, string concern)
        {
            return _ApiService.UserInitiated
                .CreateOrEditAppointment(doctorId, hospitalId, visitType, $"{doctorSchedule.ToServerDate()} {time}", patientId, null, slot, concern)
                .Select(x =>
                {
                    x.EnsureSuccessAndValidStatusCode();
                    // Data and message are read only after the status check has run on the
                    // response.
                    return (x.Data, x.Alert.Message);
                });
        }

        public IObservable<(Appointment Appointment, string Message)> RescheduleAppointment(string oldAppointmentId, int doctorId, int hospitalId, 
            string visitType, DateTimeOffset doctorSchedule, string time, string patientId, string slot, string concern)
        {
            return _ApiService.UserInitiated
                .CreateOrEditAppointment(doctorId, hospitalId, visitType, $"{doctorSchedule.ToServerDate()} {time}", patientId, oldAppointmentId, slot, concern)
                .Select(x =>
                {
                    x.EnsureSuccessAndValidStatusCode();
                    return (x.Data, x.Alert.Message);
                });
        }
    }
}

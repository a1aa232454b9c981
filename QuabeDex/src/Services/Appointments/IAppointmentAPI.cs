using QuabeDex.Data.Models.Appointments;
using Lorvobex.Common.Models;
using Refit;
using System;

namespace QuabeDex.Services.Appointments
{
    /// <summary>
    /// The signed-in user's appointments: list by status, detail, book or reschedule, cancel and
    /// rate. Every call sends the token header.
    /// </summary>
    public interface IAppointmentAPI
    {
        /// <summary>
        /// appointmentStatus holds the wanted status ids joined by '|', e.g. "1|2"; sort is "asc" or
        /// "desc" by appointment date.
        /// </summary>
        [Get("/appointment")]
        [Headers("token: 123")]
        IObservable<BaseResponse<BasePaginationResponse<Appointment>>> GetMyAppointments(int? page, [AliasAs("per_page")] int? perPage, [AliasAs("appointment_status")] string appointmentStatus, string sort);

        [Get("/appointment/detail/{appointment_id}")]
        [Headers("token: 123")]
        IObservable<BaseResponse<Appointment>> GetDetailAppointment([AliasAs("appointment_id")] string appointmentId);

        /// <summary>
        /// Books a new appointment, or moves the one named by old_appointment_id when it is given.
        /// schedule is the server date and time, e.g. "2020-01-05 09:30".
        /// </summary>
        [Post("/create-appointment")]
        [Headers("token: 123")]
        IObservable<BaseResponse<Appointment>> CreateOrEditAppointment([AliasAs("doctor_id")] int doctorId, [AliasAs("hospital_id")] int hospitalId, [AliasAs("service_unit_id")] string visitType, string schedule,
            [AliasAs("patient_id")] string patientId, [AliasAs("old_appointment_id")] string oldAppintmentId, [AliasAs("slot_time")] string slotTime, string concern);

        [Post("/cancel-appointment")]
        [Headers("token: 123")]
        IObservable<BaseResponse<object>> CancelAppointment([AliasAs("appointment_id")] string appointmentId, [AliasAs("cancel_reason")] string reason);

        [Post("/rating-appointment")]
        [Headers("token: 123")]
        IObservable<BaseResponse<object>> RatingAppointment([AliasAs("appointment_id")] string appointmentId, int rating, [AliasAs("rating_hospital")] int? ratingHospital, [AliasAs("rating_message")] string message);
    }
}

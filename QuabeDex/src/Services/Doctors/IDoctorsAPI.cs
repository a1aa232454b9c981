/*
 * Refit declarations for the doctor endpoints. Parameters not named in a route template go out as
 * query-string values, renamed by AliasAs where one is given, and every result is wrapped in
 * BaseResponse.
 */
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Data.Models.Hospitals;
using Lorvobex.Common.Models;
using System;
using System.Collections.Generic;
using Refit;

namespace QuabeDex.Services.Doctors
{
    public interface IDoctorsAPI
    {
        [Get("/doctor")]
        IObservable<BaseResponse<BasePaginationResponse<Doctor>>> GetDoctors(int page, [AliasAs("name")]string searchByName, [AliasAs("speciality")] int? specialityId, [AliasAs("hospital")]int? hospitalId, [AliasAs("schedule_day")]string scheduleDay, [AliasAs("per_page")]int? perPage);

        /// <summary>
        /// Uses the same /doctor route as GetDoctors but drops schedule_day and adds
        /// available_only, which is sent on every call because the bool cannot be null.
        /// </summary>
        [Get("/doctor")]
        IObservable<BaseResponse<BasePaginationResponse<Doctor>>> GetDoctorsForAppointment(int page, [AliasAs("name")]string searchByName, [AliasAs("speciality")] int? specialityId, [AliasAs("hospital")]int? hospitalId, [AliasAs("per_page")]int? perPage,
            [AliasAs("available_only")] bool availableOnly);

        [Get("/specialist")]
        IObservable<BaseResponse<BasePaginationResponse<Speciality>>> GetSpecialiast([AliasAs("per_page")]int? perPage, int? page);

        /// <summary>
        /// schedule has no alias, so it is sent as schedule; the DateTimeOffset that IDoctorService
        /// takes must be formatted into this string first.
        /// </summary>
        [Get("/grab-doctor-by-speciality")]
        IObservable<BaseResponse<Doctor>> GetRandomDoctorBySpecialityAndHospital([AliasAs("hospital_id")] long hospitalId, string schedule);

        [Get("/get-available-schedule")]
        IObservable<BaseResponse<IEnumerable<DoctorSchedule>>> GetDoctorSchedule([AliasAs("doctor_id")] long doctorId, [AliasAs("hospital_id")]long hospitalId, [AliasAs("service_unit")] string visitType);

        /// <summary>
        /// doctorId fills the path, and the exclude=hospital query is fixed in the template.
        /// </summary>
        [Get("/doctor/detail/{doctorId}?exclude=hospital")]
        IObservable<BaseResponse<Doctor>> GetDetailDoctor(long doctorId);

        /// <summary>
        /// visitType goes out as service_unit_id here, while GetDoctorSchedule sends the same value
        /// as service_unit.
        /// </summary>
        [Get("/grab-slot-by-schedule")]
        IObservable<BaseResponse<IEnumerable<string>>> GetDoctorTimeSlot([AliasAs("doctor_id")] long doctorId, [AliasAs("hospital_id")]long hospitalId,
            [AliasAs("service_unit_id")] string visitType, [AliasAs("schedule_date")] string scheduleDate);
    }
}

/*
 * Doctor lookups that return their data directly rather than through a cache: a random doctor for
 * a hospital and time, schedules, details and time slots. Only the schedule and slot calls take
 * withCache.
 */
using DynamicData;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Data.Models.Hospitals;
using System;
using System.Collections.Generic;

namespace QuabeDex.Services.Doctors
{
    public interface IDoctorService
    {
        IObservable<Doctor> GetRandomDoctorBySpecialityAndHospital(long hospitalId, DateTimeOffset schedule);

        IObservable<IEnumerable<DoctorSchedule>> GetDoctorSchedule(long doctorId, long hospitalId, string visitType, bool withCache);

        IObservable<Doctor> GetDetailDoctor(long doctorId);

        IObservable<IEnumerable<string>> GetDoctorTimeSlot(long doctorId, long hospitalId, string visitType, DateTimeOffset scheduleDate, bool withCache);
    }
}

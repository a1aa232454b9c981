/*
 * Contract for a paged doctor list filtered by name, speciality and hospital: GetDoctors yields
 * only Unit, so results are read from the Doctors cache keyed by long.
 */
using DynamicData;
using QuabeDex.Data.Models.Doctors;
using System;
using System.Reactive;

namespace QuabeDex.Services.Doctors
{
    public interface IDoctorsAppointmentService
    {
        IObservableCache<Doctor, long> Doctors { get; }

        bool CanLoadMore { get; }

        IObservable<Unit> GetDoctors(int page = 1, string searchByName = null, int? specialityId = null, int? hospitalId = null, int? perPage = null);
    }
}

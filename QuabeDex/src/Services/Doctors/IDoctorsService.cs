/*
 * Contract for a paged doctor list whose GetDoctors yields only Unit, so items are read from the
 * Doctors cache; unlike IDoctorsAppointmentService it also filters by scheduleDay and offers
 * Clear.
 */
using DynamicData;
using QuabeDex.Data.Models.Doctors;
using Refit;
using System;
using System.Reactive;

namespace QuabeDex.Services.Doctors
{
    public interface IDoctorsService
    {
        IObservableCache<Doctor, long> Doctors { get; }

        bool CanLoadMore { get; }

        IObservable<Unit> GetDoctors(int page = 1, string searchByName = null, int? specialityId = null, int? hospitalId = null, string scheduleDay = null, int? perPage = null);

        void Clear();
    }
}

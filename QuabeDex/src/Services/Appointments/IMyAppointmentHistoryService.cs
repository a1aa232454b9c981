/*
 * Contract for loading appointment history page by page into a cache keyed by long, which callers
 * can observe for changes.
 */
using DynamicData;
using QuabeDex.Data.Models.Appointments;
using System;
using System.Reactive;

namespace QuabeDex.Services.Appointments
{
    public interface IMyAppointmentHistoryService
    {
        IObservableCache<Appointment, long> MyAppointmentsHistory { get; }
        bool CanLoadMore { get; }
        IObservable<Unit> GetMyAppointmentsHistory(int page = 1, int? perPage = null);
    }
}

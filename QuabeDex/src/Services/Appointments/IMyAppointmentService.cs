/*
 * Fetches appointments page by page. Results land in the long-keyed cache, and the returned
 * observable only signals completion.
 */
using DynamicData;
using QuabeDex.Data.Models.Appointments;
using System;
using System.Reactive;

namespace QuabeDex.Services.Appointments
{
    public interface IMyAppointmentService
    {
        IObservableCache<Appointment, long> MyAppointments { get; }
        bool CanLoadMore { get; }
        IObservable<Unit> GetMyAppointments(int page = 1, int? perPage = null);
    }
}

/*
 * Contract for hospital lists: GetHospitals yields only Unit and leaves its items to the Hospitals
 * cache keyed by long, with Clear beside it, while GetNearbyHospitals returns its list directly.
 */
using DynamicData;
using QuabeDex.Data.Models.Hospitals;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace QuabeDex.Services.Hospitals
{
    public interface IHospitalsService
    {
        void Clear();

        IObservableCache<Hospital, long> Hospitals { get; }

        bool CanLoadMore { get; }

        IObservable<Unit> GetHospitals(int? perPage = null, int? page = null, long? doctorId = null, bool availableOnly = false, bool includeAllHospitals = false);

        IObservable<IEnumerable<Hospital>> GetNearbyHospitals(double latitude, double longitude);
    }
}

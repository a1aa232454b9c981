/*
 * Contract for paged specialities in a cache keyed by long. Unlike most of the paged contracts,
 * page is nullable with no default, and includeAllSpecialities adds a flag.
 */
using DynamicData;
using QuabeDex.Data.Models.Doctors;
using System;
using System.Reactive;

namespace QuabeDex.Services.Doctors
{
    public interface ISpecialityService
    {
        IObservableCache<Speciality, long> Specialities { get; }

        bool CanLoadMore { get; }

        IObservable<Unit> GetSpecialities(int? perPage = null, int? page = null, bool includeAllSpecialities = false);

        void Clear();
    }
}

/*
 * Pages hospital facility entries, typed as News, into a long-keyed cache that callers observe for
 * updates.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using System;
using System.Reactive;

namespace QuabeDex.Services.Articles
{
    public interface IHospitalFacilitiesService
    {
        IObservableCache<News, long> Facilities { get; }
        bool CanLoadMore { get; }
        IObservable<Unit> GetFacilities(int page = 1, int? perPage = null);
    }
}

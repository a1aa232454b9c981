/*
 * Pages banners into a long-keyed cache. Callers read the cache, since the returned observable
 * carries only Unit.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using System;
using System.Reactive;

namespace QuabeDex.Services.Articles
{
    public interface IBannerService
    {
        IObservableCache<Banner, long> Banners { get; }
        bool CanLoadMore { get; }
        IObservable<Unit> GetBanners(int page = 1, int? perPage = null);
    }
}

/*
 * Contract for paged promos: GetPromos yields only Unit, so items are reached through the Promos
 * cache, and CanLoadMore sits beside it.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using System;
using System.Reactive;

namespace QuabeDex.Services.Articles
{
    public interface IPromosService
    {
        IObservableCache<News, long> Promos { get; }

        bool CanLoadMore { get; }

        IObservable<Unit> GetPromos(int page = 1, int? perPage = null);
    }
}

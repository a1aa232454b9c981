/*
 * Pages magazine articles into a long-keyed cache, and CanLoadMore indicates whether GetArticles
 * may fetch another page.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using System;
using System.Reactive;

namespace QuabeDex.Services.Articles
{
    public interface IMagazineService
    {
        IObservableCache<Magazine, long> Articles { get; }
        bool CanLoadMore { get; }
        IObservable<Unit> GetArticles(int page = 1, int? perPage = null);
    }
}

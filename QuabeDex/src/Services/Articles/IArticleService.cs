/*
 * Pages news items into a long-keyed cache, and CanLoadMore tells callers whether another page can
 * be requested.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using System;
using System.Reactive;

namespace QuabeDex.Services.Articles
{
    public interface IArticleService
    {
        IObservableCache<News, long> News { get; }
        bool CanLoadMore { get; }
        IObservable<Unit> GetNews(int page = 1, int? perPage = null);
    }
}

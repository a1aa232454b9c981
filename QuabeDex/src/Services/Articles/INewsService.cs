/*
 * Contract for paged news: GetNews yields only Unit, so the loaded items are read from the News
 * cache, which is keyed by long.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace QuabeDex.Services.Articles
{
    public interface INewsService
    {
        IObservableCache<News, long> News { get; }

        bool CanLoadMore { get; }

        IObservable<Unit> GetNews(int page = 1, int? perPage = null);
    }
}

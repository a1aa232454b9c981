/*
 * Pages blog posts, typed as News, into a long-keyed cache, optionally filtered by a category id.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using System;
using System.Reactive;

namespace QuabeDex.Services.Articles
{
    public interface IBlogService
    {
        IObservableCache<News, long> Blog { get; }
        bool CanLoadMore { get; }
        IObservable<Unit> GetBlog(int page = 1, int? perPage = null, long? categoryId = null);
    }
}

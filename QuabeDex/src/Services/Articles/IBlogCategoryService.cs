/*
 * Loads blog categories page by page into a long-keyed cache, with CanLoadMore reporting whether
 * further pages remain.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using System;
using System.Reactive;

namespace QuabeDex.Services.Articles
{
    public interface IBlogCategoryService
    {
        IObservableCache<BlogCategory, long> BlogCategories { get; }
        bool CanLoadMore { get; }
        IObservable<Unit> GetBlogCategories(int page = 1, int? perPage = null);
    }
}

/*
 * Loads blog categories page by page into a keyed observable cache that is exposed as
 * BlogCategories. GetBlogCategories reads and refreshes a LocalMachine Akavache entry keyed by
 * page and perPage. It hands FetchBlogCategories to GetAndFetchLatest as the fetch delegate, so
 * the network call runs only when Akavache invokes it. Every emitted list, stored or fetched, is
 * merged into the cache. CanLoadMore and its change notification are updated only from fetched
 * responses.
 */
using Akavache;
using DynamicData;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Articles;
using Lorvobex.Common;
using Lorvobex.ServiceBaseModule;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Lorvobex.Common.Models;
using QuabeDex.Extensions;

namespace QuabeDex.Services.Articles
{
    public class BlogCategoryService : ReactiveObject, IBlogCategoryService, IDisposable
    {

        /// <summary>
        /// Keyed by BlogCategory.Id; a category repeated across pages or refreshes occupies a
        /// single cache slot.
        /// </summary>
        private readonly SourceCache<BlogCategory, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;
        private const string Key = "blog_categories";

        public BlogCategoryService(IApiService<IArticlesAPI> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();
            _InternalSourceCache = new SourceCache<BlogCategory, long>(category => category.Id);
        }

        private IObservable<IEnumerable<BlogCategory>> FetchBlogCategories(int page, int? perPage)
        {
            // When there is no network, this throws from inside the fetch delegate at the moment
            // Akavache calls it. Any stored copy for the key can still have been emitted before
            // that.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new NoInternetException();

            // The third argument is the name obtained for BlogCategory.CreatedAt. The new instance
            // only serves to name the property inside the expression.
            return _ApiService.UserInitiated.GetBlogCategories(page, perPage, ReactiveUIExtension.GetPropertyName(() => new BlogCategory().CreatedAt))
                 .Select(response =>
                 {
                     ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                     // The private setter does not notify, so the change is raised explicitly for
                     // bound views.
                     CanLoadMore = response.Data.HasMorePage;
                     this.RaisePropertyChanged(nameof(CanLoadMore));
                     return response.Data.Items;
                 });
        }

        public IObservableCache<BlogCategory, long> BlogCategories { get { return _InternalSourceCache; } }

        public bool CanLoadMore { get; private set; }

        public IObservable<Unit> GetBlogCategories(int page = 1, int? perPage = null)
        {
            // With the defaults, the key is "blog_categories?page=1&perPage=", because a null
            // perPage formats as empty.
            return BlobCache.LocalMachine.GetAndFetchLatest(
                $"{Key}?page={page}&perPage={perPage}",
                () => FetchBlogCategories(page, perPage)).Select(x =>
                {
                    _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x,page: page);
                    return Unit.Default;
                });
        }

        #region IDIsposable
        #region deconstructor
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected and virtual so a subclass can release its own resources and then call this to
        /// dispose the shared cache.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _InternalSourceCache?.Dispose();
            }
        }
        #endregion

        #endregion
    }
}

/*
 * Loads pages of blog News items from the articles API and keeps them in an observable cache keyed
 * by item Id. GetBlog looks the page up in Akavache's local-machine store. GetAndFetchLatest emits
 * any stored copy and then the result of FetchBlog, and each emission is merged into the cache
 * that Blog exposes. FetchBlog also copies the server's paging flag into CanLoadMore. Dispose
 * releases the cache.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Akavache;
using DynamicData;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Extensions;
using Lorvobex.Common;
using Lorvobex.ServiceBaseModule;
using ReactiveUI;
using Refit;
using Splat;
using Xamarin.Essentials;

namespace QuabeDex.Services.Articles
{
    public class BlogService : ReactiveObject, IBlogService
    {
        private readonly SourceCache<News, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;

        public BlogService(IApiService<IArticlesAPI> apiService = null)
        {
            // An injected service is used when given; otherwise the one registered with Splat's
            // locator is resolved, so tests can pass their own.
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();

            _InternalSourceCache = new SourceCache<News, long>(news => news.Id);
        }

        private IObservable<IEnumerable<News>> FetchBlog(int page, int? perPage, long? categoryId)
        {
            // This is thrown when the method is called, before any request is built, and not as an
            // error on the returned observable.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated.GetBlog(page, perPage,categoryId)
                .Select(response =>
                {

                    response.EnsureSuccessAndValidStatusCode();
                    // CanLoadMore is set only here, from a network response, so a stored page
                    // emitted by GetBlog leaves the flag unchanged. The change is raised by hand
                    // because the auto-property does not notify.
                    CanLoadMore = response.Data.HasMorePage;
                    this.RaisePropertyChanged(nameof(CanLoadMore));
                    return response.Data.Items;
                });
        }

        private const string Key = "Blogs";

        /// <summary>
        /// The cache is exposed as read-only, so consumers can observe it but only this class adds
        /// to it.
        /// </summary>
        public IObservableCache<News, long> Blog => _InternalSourceCache;
        public bool CanLoadMore { get; private set; }


        public IObservable<Unit> GetBlog(int page = 1, int? perPage = null, long? categoryId = null)
        {
            // Null arguments print as empty text. For example, page 2 with no perPage and category
            // 5 gives "Blogs?page=2&perPage=&category_id=5", so each combination is stored
            // separately.
            var key = $"{Key}?page={page}&perPage={perPage}&category_id={categoryId}";
            return BlobCache.LocalMachine.GetAndFetchLatest(key,
                    () => FetchBlog(page, perPage, categoryId))
                .Select(x =>
                {
                    // This runs once for a stored copy and again for the fresh result, so one call
                    // can merge the same page twice.
                    _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page);
                    return Unit.Default;
                });
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _InternalSourceCache?.Dispose();
            }
        }

        #endregion
    }
}

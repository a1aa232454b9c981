/*
 * Supplies a paged, observable collection of news items from the articles API. GetNews routes each
 * page request through the local blob cache, and FetchNews serves as the network fetch. FetchNews
 * throws when there is no connectivity, validates the response, and records whether more pages
 * exist. Whatever the blob cache emits, cached or fresh, is merged into a SourceCache keyed by
 * news Id and exposed through News.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Commons;
using Lorvobex.Common;
using ReactiveUI;
using Lorvobex.ServiceBaseModule;
using QuabeDex.Extensions;
using Splat;
using System.Reactive;
using Akavache;

namespace QuabeDex.Services.Articles
{
    public class NewsService : ReactiveObject, INewsService
    {
        private readonly SourceCache<News, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;

        /// <summary>
        /// A read-only view of the internal cache for subscribers.
        /// </summary>
        public DynamicData.IObservableCache<News, long> News => _InternalSourceCache;
        /// <summary>
        /// Read this after a GetNews emission to decide whether to request the next page.
        /// </summary>
        public bool CanLoadMore { get; private set; }

        public NewsService(IApiService<IArticlesAPI> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();
            // Keyed by Id, so duplicate items across pages or refetches replace one another.
            _InternalSourceCache = new SourceCache<News, long>(news => news.Id);
        }

        IObservable<IEnumerable<News>> FetchNews(int page, int? perPage)
        {
            // Checked each time the blob cache invokes the fetch, not once per service.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
                throw new NoInternetException();
            return _ApiService
                .UserInitiated
                .GetNews(page, perPage)
                .Select(response =>
                {
                    // Validation comes before response.Data is read and before CanLoadMore is
                    // changed.
                    ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                    CanLoadMore = response.Data.HasMorePage;
                    // ReactiveObject does not raise this for a plain auto-property, so it is
                    // raised explicitly.
                    this.RaisePropertyChanged(nameof(CanLoadMore));
                    return response.Data.Items;
                });
        }

        /// <summary>
        /// Cache entries are separate per page and perPage, e.g. page 3 and perPage 20 map to
        /// "news?page=3&amp;perPage=20". Each emission from GetAndFetchLatest is merged and mapped
        /// to Unit, so callers learn only that the cache changed.
        /// </summary>
        public IObservable<Unit> GetNews(int page = 1, int? perPage = null)
        => BlobCache
                .LocalMachine
                .GetAndFetchLatest($"news?page={page}&perPage={perPage}",
                                   () => FetchNews(page, perPage))
                .Select(x => { _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page); return Unit.Default; });

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposing the source cache completes its change streams for subscribers.
            if (disposing)
                _InternalSourceCache?.Dispose();
        }
    }
}

/*
 * Keeps a paged collection of promotions, using the News model, fetched from the articles API
 * through the local blob cache. GetPromos builds a cache key from the page and size and lets the
 * blob cache call FetchPromos to reach the network. FetchPromos also sets CanLoadMore from each
 * response. Every result list is merged into a SourceCache keyed by Id that callers observe
 * through Promos.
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
    public class PromosService : ReactiveObject, IPromosService
    {
        /// <summary>
        /// Uses the News model even though it holds promotions.
        /// </summary>
        private readonly SourceCache<News, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;

        public DynamicData.IObservableCache<News, long> Promos => _InternalSourceCache;
        /// <summary>
        /// Mirrors HasMorePage from the most recent fetched response.
        /// </summary>
        public bool CanLoadMore { get; private set; }

        public PromosService(IApiService<IArticlesAPI> apiService = null)
        {
            // Uses the given API service, or resolves one through Splat when the argument is null.
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();
            // The key selector on Id makes re-added promos overwrite their earlier copies.
            _InternalSourceCache = new SourceCache<News, long>(news => news.Id);
        }

        /// <summary>
        /// Prefix for the blob cache keys that GetPromos builds.
        /// </summary>
        const string Key = "promos";

        IObservable<IEnumerable<News>> FetchPromos(int page, int? perPage)
        {
            // No request is attempted while the device has no network access.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
                throw new NoInternetException();
            return _ApiService
                .UserInitiated
                .GetPromos(page, perPage)
                .Select(response =>
                {
                    ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                    CanLoadMore = response.Data.HasMorePage;
                    // Notifies views by hand, since the property setter raises nothing on its own.
                    this.RaisePropertyChanged(nameof(CanLoadMore));
                    return response.Data.Items;
                });
        }

        /// <summary>
        /// The key combines Key with the page and size, e.g. page 1 with perPage 5 gives
        /// "promos?page=1&amp;perPage=5". GetAndFetchLatest can produce cached data first and
        /// network data later, and both pass through the same merge.
        /// </summary>
        public IObservable<Unit> GetPromos(int page = 1, int? perPage = null)
        => BlobCache
                .LocalMachine
                .GetAndFetchLatest($"{Key}?page={page}&perPage={perPage}",
                                   () => FetchPromos(page, perPage))
                .Select(x => { _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page); return Unit.Default; });

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The standard dispose pattern; only managed disposal does any work.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                _InternalSourceCache?.Dispose();
        }
    }
}

/*
 * Keeps an in-memory, keyed collection of magazines that is filled page by page from the articles
 * API, with the local Akavache blob cache in between. GetArticles asks the blob cache for a page
 * key. The fetch factory, FetchMagazines, checks connectivity, calls the API, validates the
 * response and updates CanLoadMore. Each item list that comes back is merged into the SourceCache,
 * which subscribers read through Articles.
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
    public class MagazineService : ReactiveObject, IMagazineService
    {
        private readonly SourceCache<Magazine, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;

        /// <summary>
        /// Exposed as a read-only observable cache, so callers can watch it but only this service
        /// writes to it.
        /// </summary>
        public DynamicData.IObservableCache<Magazine, long> Articles => _InternalSourceCache;
        /// <summary>
        /// Holds the HasMorePage flag of the latest API response, and stays false until a response
        /// arrives.
        /// </summary>
        public bool CanLoadMore { get; private set; }

        public MagazineService(IApiService<IArticlesAPI> apiService = null)
        {
            // An injected API service takes priority; otherwise one is resolved from the Splat
            // locator.
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();
            // Items are keyed by Id, so an item whose Id is already present replaces it instead of
            // being added twice.
            _InternalSourceCache = new SourceCache<Magazine, long>(magazine => magazine.Id);
        }

        const string Key = "magazines";

        IObservable<IEnumerable<Magazine>> FetchMagazines(int page, int? perPage)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
                throw new NoInternetException();
            return _ApiService
                .UserInitiated
                .GetMagazines(page, perPage, "(null)")
                .Select(response =>
                {
                    ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                    CanLoadMore = response.Data.HasMorePage;
                    // The auto-property raises no change event by itself, so bound views are
                    // notified by hand.
                    this.RaisePropertyChanged(nameof(CanLoadMore));
                    return response.Data.Items;
                });
        }

        /// <summary>
        /// Each page and size pair gets its own cache entry: page 2 with perPage 10 gives
        /// "magazines?page=2&amp;perPage=10", and a null perPage leaves the last value empty.
        /// GetAndFetchLatest may emit twice, first the cached items and then the fetched ones, and
        /// each emission is merged along with its page number.
        /// </summary>
        public IObservable<Unit> GetArticles(int page = 1, int? perPage = null)
        => BlobCache
                .LocalMachine
                .GetAndFetchLatest($"{Key}?page={page}&perPage={perPage}",
                                   () => FetchMagazines(page, perPage))
                .Select(x => { _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page); return Unit.Default; });

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the source cache is released; the API service is not disposed here.
            if (disposing)
                _InternalSourceCache?.Dispose();
        }
    }
}

/*
 * Loads matapedia entries, stored as Magazine items, from the articles API one page at a time and
 * keeps them in a SourceCache keyed by Id. GetArticles reads a page through the local blob cache
 * and uses FetchMatapedias as the fetch factory. That factory refuses to run without network
 * access, validates each response, and copies its HasMorePage flag into CanLoadMore before handing
 * back the items, which are then merged into the cache.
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
    /// <summary>
    /// Implements the same interface as the magazine service, so the two can be used in place of
    /// each other.
    /// </summary>
    public class MatapediaService : ReactiveObject, IMagazineService
    {
        private readonly SourceCache<Magazine, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;

        public DynamicData.IObservableCache<Magazine, long> Articles => _InternalSourceCache;
        /// <summary>
        /// Starts false and changes only when a fetched response arrives.
        /// </summary>
        public bool CanLoadMore { get; private set; }

        public MatapediaService(IApiService<IArticlesAPI> apiService = null)
        {
            // Falls back to the Splat locator when no API service is passed in.
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();
            // Merging by Id makes refetching a page update existing entries in place.
            _InternalSourceCache = new SourceCache<Magazine, long>(magazine => magazine.Id);
        }

        IObservable<IEnumerable<Magazine>> FetchMatapedias(int page, int? perPage)
        {
            // Fails before any request is made when the device reports no network access at all.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
                throw new NoInternetException();
            return _ApiService
                .UserInitiated
                .GetMatapedia(page, perPage, "(null)")
                .Select(response =>
                {
                    ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                    CanLoadMore = response.Data.HasMorePage;
                    // Raised manually because setting an auto-property does not notify ReactiveUI
                    // bindings.
                    this.RaisePropertyChanged(nameof(CanLoadMore));
                    return response.Data.Items;
                });
        }

        /// <summary>
        /// The key uses a fixed "matapedia" prefix, so page 1 with no perPage is stored under
        /// "matapedia?page=1&amp;perPage=". Cached and freshly fetched results both pass through
        /// the merge with the same page number.
        /// </summary>
        public IObservable<Unit> GetArticles(int page = 1, int? perPage = null)
        => BlobCache
                .LocalMachine
                .GetAndFetchLatest($"matapedia?page={page}&perPage={perPage}",
                                   () => FetchMatapedias(page, perPage))
                .Select(x => { _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page); return Unit.Default; });

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The null-conditional guards a Dispose call made when the cache was never assigned.
            if (disposing)
                _InternalSourceCache?.Dispose();
        }
    }
}

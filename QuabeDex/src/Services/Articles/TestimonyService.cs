/*
 * Maintains an observable, Id-keyed set of testimonies that is filled a page at a time from the
 * articles API. GetTestimonies asks the local blob cache for the page and supplies
 * FetchTestimonies to load it from the network. FetchTestimonies checks connectivity, validates
 * the response and updates CanLoadMore. Each emitted list is then merged into the internal
 * SourceCache that the Testimonies property exposes.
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
    public class TestimonyService : ReactiveObject, ITestimonyService
    {
        private readonly SourceCache<Testimony, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;

        /// <summary>
        /// Subscribers see the cache through this read-only interface.
        /// </summary>
        public DynamicData.IObservableCache<Testimony, long> Testimonies => _InternalSourceCache;
        /// <summary>
        /// Stays false until the first response is received, then follows each response's
        /// HasMorePage.
        /// </summary>
        public bool CanLoadMore { get; private set; }

        public TestimonyService(IApiService<IArticlesAPI> apiService = null)
        {
            // The optional parameter allows a caller-supplied API service; otherwise Splat
            // resolves one.
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();
            // Testimonies with equal Id values occupy a single slot in the cache.
            _InternalSourceCache = new SourceCache<Testimony, long>(testimony => testimony.Id);
        }

        IObservable<IEnumerable<Testimony>> FetchTestimonies(int page, int? perPage)
        {
            // Throws before calling the API when connectivity is reported as none.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
                throw new NoInternetException();
            return _ApiService
                .UserInitiated
                .GetTestimonies(page, perPage)
                .Select(response =>
                {
                    ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                    CanLoadMore = response.Data.HasMorePage;
                    // A manual notification is needed because the auto-property setter raises no
                    // event.
                    this.RaisePropertyChanged(nameof(CanLoadMore));
                    return response.Data.Items;
                });
        }

        /// <summary>
        /// The cache key holds both paging values, e.g. page 2 with a null perPage becomes
        /// "testimonies?page=2&amp;perPage=". Every emission, whether cached or fetched, is merged
        /// with its page number and reported as Unit.
        /// </summary>
        public IObservable<Unit> GetTestimonies(int page = 1, int? perPage = null)
        => BlobCache
                .LocalMachine
                .GetAndFetchLatest($"testimonies?page={page}&perPage={perPage}",
                                   () => FetchTestimonies(page, perPage))
                .Select(x => { _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page); return Unit.Default; });

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposal is limited to the source cache this service created.
            if (disposing)
                _InternalSourceCache?.Dispose();
        }
    }
}

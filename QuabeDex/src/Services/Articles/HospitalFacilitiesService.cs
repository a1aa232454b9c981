/*
 * Loads pages of hospital facility entries, modelled as News, from the articles API into an
 * observable cache keyed by Id. GetFacilities reads the page through Akavache's GetAndFetchLatest,
 * which emits any stored copy and then the result of FetchFacilities. Each emission is merged into
 * the cache that Facilities exposes. FetchFacilities also refreshes CanLoadMore from the server's
 * paging flag.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using Akavache;
using DynamicData;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Extensions;
using Lorvobex.Common;
using Lorvobex.ServiceBaseModule;
using ReactiveUI;
using System.Reactive.Linq;
using Refit;
using Splat;
using Xamarin.Essentials;

namespace QuabeDex.Services.Articles
{
    public class HospitalFacilitiesService : ReactiveObject, IHospitalFacilitiesService
    {
        private readonly SourceCache<News, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;

        public HospitalFacilitiesService(IApiService<IArticlesAPI> apiService = null)
        {
            // A passed-in service takes precedence; the Splat locator supplies one otherwise.
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();

            _InternalSourceCache = new SourceCache<News, long>(news => news.Id);
        }

        private IObservable<IEnumerable<News>> FetchFacilities(int page, int? perPage)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                // The throw happens at call time rather than as an error on the observable.
                throw new NoInternetException();
            }

            // The two trailing arguments are fixed strings, identical for every page.
            return _ApiService.UserInitiated.GetHospitalFacilities(page, perPage, "order", "asc")
                .Select(response =>
                {
                    response.EnsureSuccessAndValidStatusCode();
                    // Only network responses reach this line, so a page served from the store does
                    // not change CanLoadMore.
                    CanLoadMore = response.Data.HasMorePage;
                    this.RaisePropertyChanged(nameof(CanLoadMore));
                    return response.Data.Items;
                });
        }

        private const string Key = "hospital_facilities";

        public IObservableCache<News, long> Facilities => _InternalSourceCache;
        public bool CanLoadMore { get; private set; }


        public IObservable<Unit> GetFacilities(int page = 1, int? perPage = null)
        {
            // For example, page 3 with perPage 10 gives "hospital_facilities?page=3&perPage=10".
            var key = $"{Key}?page={page}&perPage={perPage}";
            return BlobCache.LocalMachine.GetAndFetchLatest(key,
                    () => FetchFacilities(page, perPage))
                .Select(x =>
                {
                    // Both the stored and the fetched page arrive here, so merging must tolerate
                    // seeing the same items twice.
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

/*
 * Loads banners page by page and keeps them in a keyed observable cache that views can bind to.
 * GetBanners asks Akavache's LocalMachine store for an entry keyed by page and perPage.
 * GetAndFetchLatest can emit the stored copy first and then the result of FetchBanners. Each
 * emission is merged into the cache, which is exposed as Banners. FetchBanners also updates
 * CanLoadMore from the server's paging flag.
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
    public class BannerService : ReactiveObject, IBannerService, IDisposable
    {
        /// <summary>
        /// Keyed by Banner.Id, so the cache holds at most one banner per Id.
        /// </summary>
        private readonly SourceCache<Banner, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;
        private const string Key = "banners";

        public BannerService(IApiService<IArticlesAPI> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();
            _InternalSourceCache = new SourceCache<Banner, long>(banner => banner.Id);
        }

        private IObservable<IEnumerable<Banner>> FetchBanners(int page, int? perPage)
        {
            // This check runs when Akavache invokes the fetch delegate, not when GetBanners is
            // called. The exception is thrown directly instead of being returned as an observable
            // error.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new NoInternetException();

            return _ApiService.UserInitiated.GetBanners(page, perPage)
                 .Select(response =>
                 {
                     ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                     // CanLoadMore only changes on a network response, so a stored emission leaves
                     // it at its last fetched value. RaisePropertyChanged is needed because the
                     // auto-property does not notify on its own.
                     CanLoadMore = response.Data.HasMorePage;
                     this.RaisePropertyChanged(nameof(CanLoadMore));
                     return response.Data.Items;
                 });
        }

        public IObservableCache<Banner, long> Banners { get { return _InternalSourceCache; } }

        public bool CanLoadMore { get; private set; }

        public IObservable<Unit> GetBanners(int page = 1, int? perPage = null)
        {
            // A null perPage leaves its slot empty: page 2 gives the key
            // "banners?page=2&perPage=". Each page and size pair therefore gets its own stored
            // entry.
            return BlobCache.LocalMachine.GetAndFetchLatest(
                $"{Key}?page={page}&perPage={perPage}",
                () => FetchBanners(page, perPage)).Select(x =>
                {
                    _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page: page);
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
        /// disposing is false only on a finalizer path; the cache is released only when called from
        /// Dispose().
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

/*
 * Loads promo details from the articles API, optionally through Akavache's local-machine cache,
 * and submits a promo form. GetDetailPromo picks the cached or the direct path, and both paths end
 * in FetchDetailPromo, which checks connectivity before calling the API's user-initiated client.
 */
using QuabeDex.Commons;
using QuabeDex.Data.Models.Articles;
using System;
using Akavache;
using Lorvobex.Common;
using Lorvobex.Common.Models;
using System.Reactive.Linq;
using Splat;
using Lorvobex.ServiceBaseModule;
using Xamarin.Essentials;
using Lorvobex.AuthenticationService;

namespace QuabeDex.Services.Articles
{
    public class PromoService : IPromoService
    {
        private readonly IApiService<IArticlesAPI> _ApiService;
        /// <summary>
        /// Prefix for cache keys, so promo 42 is stored under "promos/42".
        /// </summary>
        private const string Key = "promos";

        /// <summary>
        /// When apiService is omitted, the Locator lookup runs here, so the service must be
        /// registered before construction.
        /// </summary>
        public PromoService(IApiService<IArticlesAPI> apiService = null)
        {
            // Use passed api or default resolved
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();
        }

        /// <summary>
        /// Function to fetch detail of promo
        /// </summary>
        IObservable<News> FetchDetailPromo(long promoId)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                // Thrown when the method is called rather than delivered through the returned
                // observable.
                throw new NoInternetException();
            }
            return _ApiService.UserInitiated.GetDetailPromo(promoId)
                .Select(x => ValidationHelper.EnsureSuccessAndValidStatusCode(x));
        }

        /// <summary>
        /// Function to fetch detail of promo
        /// </summary>
        public IObservable<News> GetDetailPromo(long promoId, bool withCache = true)
        {
            if (withCache)
            {
                // GetAndFetchLatest can emit twice: the cached value first, if one exists, then
                // the fetched value, which is also written back to the cache.
                return BlobCache.LocalMachine.GetAndFetchLatest($"{Key}/{promoId}", () => FetchDetailPromo(promoId));
            }

            return FetchDetailPromo(promoId);

        }

        public IObservable<BaseResponse<object>> PostFormPromo(long promoId,
            string fullName, string email, string mobile, string userId)
        {
            return _ApiService.UserInitiated.SendFormPromo(promoId, fullName, email, mobile, userId)
               .Select(response =>
               {
                   // The helper's return value is dropped, and the whole response is emitted.
                   ValidationHelper.EnsureSuccessAndValidStatusCode(response);
                   return response;
               });
        }
    }
}

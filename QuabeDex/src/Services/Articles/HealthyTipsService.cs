/*
 * Loads pages of healthy-tip News items from the articles API into an Id-keyed observable cache,
 * exposed as News through INewsService. GetNews asks Akavache's local-machine store for the page
 * through GetAndFetchLatest. That call emits any stored copy and then the result of
 * FetchHealthyTips, and each emission is merged into the cache. CanLoadMore is updated only from
 * network responses.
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
    public class HealthyTipsService : ReactiveObject, INewsService
    {
        private readonly SourceCache<News, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;

        public HealthyTipsService(IApiService<IArticlesAPI> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();

            _InternalSourceCache = new SourceCache<News, long>(news => news.Id);
        }

        private IObservable<IEnumerable<News>> FetchHealthyTips(int page, int? perPage)
        {
            // The throw happens synchronously when the fetch function is invoked, before any
            // request.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            // The third argument is the same fixed string for every page.
            return _ApiService.UserInitiated.GetHealthyTips(page, perPage, "(null)")
                .Select(response =>
                {
                    response.EnsureSuccessAndValidStatusCode();
                    // The change is raised explicitly because the private auto-property setter
                    // sends no notification.
                    CanLoadMore = response.Data.HasMorePage;
                    this.RaisePropertyChanged(nameof(CanLoadMore));
                    return response.Data.Items;
                });
        }

        public IObservableCache<News, long> News => _InternalSourceCache;
        public bool CanLoadMore { get; private set; }


        public IObservable<Unit> GetNews(int page = 1, int? perPage = null)
        {
            // The healthy_tips prefix keeps these pages apart in the shared store from
            // KnowledgeCenterService, which implements the same interface with the same item type.
            return BlobCache.LocalMachine.GetAndFetchLatest($"healthy_tips?page={page}&perPage={perPage}",
                    () => FetchHealthyTips(page, perPage))
                .Select(x =>
                {
                    // This may run twice per call, once for the stored page and once for the fresh
                    // one, each time passing the page number along.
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

/*
 * Loads pages of knowledge-center News items from the articles API into an Id-keyed observable
 * cache, exposed as News through INewsService. GetNews uses Akavache's GetAndFetchLatest, which
 * emits any stored copy of the page and then the result of FetchKnowledgeCenter. Each emission is
 * merged into the cache, and network responses also update CanLoadMore.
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
    public class KnowledgeCenterService : ReactiveObject, INewsService
    {
        private readonly SourceCache<News, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;

        public KnowledgeCenterService(IApiService<IArticlesAPI> apiService = null)
        {
            // The Splat locator is consulted only when no service is passed in.
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();

            _InternalSourceCache = new SourceCache<News, long>(news => news.Id);
        }

        private IObservable<IEnumerable<News>> FetchKnowledgeCenter(int page, int? perPage)
        {
            // The exception surfaces synchronously at invocation, before any request.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated.GetKnowledgeBase(page, perPage)
                .Select(response =>
                {
                    response.EnsureSuccessAndValidStatusCode();
                    // A cached page never reaches this line, so the flag reflects the last page
                    // actually fetched from the server.
                    CanLoadMore = response.Data.HasMorePage;
                    this.RaisePropertyChanged(nameof(CanLoadMore));
                    return response.Data.Items;
                });
        }

        public IObservableCache<News, long> News => _InternalSourceCache;
        public bool CanLoadMore { get; private set; }


        public IObservable<Unit> GetNews(int page = 1, int? perPage = null)
        {
            // The knowledge_center prefix separates these pages in the shared store from
            // HealthyTipsService, which also implements INewsService.
            return BlobCache.LocalMachine.GetAndFetchLatest($"knowledge_center?page={page}&perPage={perPage}",
                    () => FetchKnowledgeCenter(page, perPage))
                .Select(x =>
                {
                    // This runs for the stored copy and again for the fresh page, merging both
                    // into the same Id-keyed cache.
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
            // Only the SourceCache is disposed; the API service is left alone.
            if (disposing)
            {
                _InternalSourceCache?.Dispose();
            }
        }

        #endregion
    }
}

/*
 * Loads pages of Events and single event details from the articles API. GetEvents reads a page
 * through Akavache's GetAndFetchLatest, which emits any stored copy and then the result of
 * FetchEvents. Each emission is merged into the Id-keyed cache that Events exposes. GetDetailEvent
 * hands one event straight to the caller without entering that cache, optionally backed by its own
 * stored key. CanLoadMore follows the latest network page response.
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
using Splat;
using Xamarin.Essentials;

namespace QuabeDex.Services.Articles
{
    public class EventService : ReactiveObject, IEventService
    {
        private readonly SourceCache<Event, long> _InternalSourceCache;
        private readonly IApiService<IArticlesAPI> _ApiService;

        public EventService(IApiService<IArticlesAPI> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();

            // The cache is keyed by Id, so an event delivered on two pages, or by both the stored
            // and the fresh copy, is held as one entry.
            _InternalSourceCache = new SourceCache<Event, long>(item => item.Id);
        }

        private IObservable<IEnumerable<Event>> FetchEvents(int page, int? perPage)
        {
            // The throw happens at call time, before the API is reached.
            if (Connectivity.NetworkAccess == NetworkAccess.None) throw new NoInternetException();

            return _ApiService.UserInitiated.GetEvents(page, perPage)
                .Select(response =>
                {
                    response.EnsureSuccessAndValidStatusCode();
                    CanLoadMore = response.Data.HasMorePage;
                    this.RaisePropertyChanged(nameof(CanLoadMore));
                    return response.Data.Items;
                });
        }

        /// <summary>
        /// Unlike FetchEvents, this runs no connectivity check and does not touch CanLoadMore. The
        /// value returned by EnsureSuccessAndValidStatusCode is emitted as the event itself.
        /// </summary>
        private IObservable<Event> FetchDetailEvent(long eventId)
        {
            return _ApiService.UserInitiated.GetDetailEvent(eventId)
                .Select(x => x.EnsureSuccessAndValidStatusCode());
        }



        private const string Key = "events";
        public IObservableCache<Event, long> Events => _InternalSourceCache;
        public bool CanLoadMore { get; private set; }


        public IObservable<Unit> GetEvents(int page = 1, int? perPage = null)
        {
            // For example, page 1 with no perPage gives "events?page=1&perPage=", which is
            // distinct from every other page or size.
            var key = $"{Key}?page={page}&perPage={perPage}";
            return BlobCache.LocalMachine.GetAndFetchLatest(key,
                    () => FetchEvents(page, perPage))
                .Select(x =>
                {
                    _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page);
                    return Unit.Default;
                });
        }

        /// <summary>
        /// When withCache is true, a copy stored under "events/{id}" (for example "events/42") is
        /// emitted first and the fetched event after it. When it is false, only the request runs
        /// and the store is neither read nor written.
        /// </summary>
        public IObservable<Event> GetDetailEvent(long eventId, bool withCache = true)
        {
            if (withCache)
            {
                return BlobCache.LocalMachine.GetAndFetchLatest($"{Key}/{eventId}",
                    () => FetchDetailEvent(eventId));
            }

            return FetchDetailEvent(eventId);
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

using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Akavache;
using DynamicData;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Inboxes;
using QuabeDex.Extensions;
using Lorvobex.Common;
using Lorvobex.Common.Models;
using Lorvobex.ServiceBaseModule;
using ReactiveUI;
using Splat;
using Xamarin.Essentials;

namespace QuabeDex.Services.Inboxes
{
    /// <summary>
    /// Reads use GetAndFetchLatest, so cached data is emitted first and the fetched result follows.
    /// </summary>
    public class InboxService : ReactiveObject, IInboxService
    {
        private readonly SourceCache<Inbox, long> _InternalSourceCache;
        private readonly IApiService<IInboxApi> _ApiService;
        public IObservableCache<Inbox, long> Inboxes => _InternalSourceCache;

        public bool CanLoadMore { get; private set; }
        private const string Key = "inbox";

        public InboxService(IApiService<IInboxApi> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IInboxApi>>();

            _InternalSourceCache = new SourceCache<Inbox, long>(inbox => inbox.Id);
        }

        private IObservable<IEnumerable<Inbox>> FetchInboxes(int page, int? perPage)
        {
            // When offline, this throws before any request is made. Cached data may already have
            // been delivered.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated
                              .GetMyInboxes(page, perPage)
                              .Select(response => {
                                  response.EnsureSuccessAndValidStatusCode();
                                  // Only fetched pages update this; cached emissions do not. It is
                                  // raised by hand because the private setter does not notify.
                                  CanLoadMore = response.Data.HasMorePage;
                                  this.RaisePropertyChanged(nameof(CanLoadMore));

                                  return response.Data.Items;
                              });
        }
        
        private IObservable<long> FetchUnreadInbox()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated
                              .GetUnreadInboxes()
                              .Select(response => {
                                  response.EnsureSuccessAndValidStatusCode();

                                  return response.Data.Unread;
                              });
        }

        public IObservable<Unit> GetInboxes(int page = 1, int? perPage = null)
        {
            return BlobCache.LocalMachine
                            .GetAndFetchLatest($"{Key}?page={page}&perPage={perPage}",
                                            () => FetchInboxes(page, perPage))
                            .Select(x =>
                            {
                                // This runs for the cached page and again for the fetched one.
                                _InternalSourceCache.UpdateSourceCacheUsingUpdatedAtAndReadStatus(x, page);
                                return Unit.Default;
                            });
        }

        public IObservable<Unit> UpdateReadStatus(long notificationId, bool read = true)
        {
            // This call has no cache and no connectivity check, and it leaves the inbox source
            // cache unchanged.
            return _ApiService.UserInitiated
                              .UpdateInboxReadStatus(notificationId, read)
                              .Select(response => {
                                  response.EnsureSuccessAndValidStatusCode();

                                  return Unit.Default;
                              });
        }

        public IObservable<long> GetUnreadInboxes()
        {
            // The cached count is emitted first and can be stale until the fetch completes.
            return BlobCache.LocalMachine.GetAndFetchLatest("unread_inboxes", () => FetchUnreadInbox());
        }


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
    }
}

/*
 * Loads pages of tweets from a social media API and merges them into a cache keyed by tweet Id,
 * which callers read through Tweets. Each page is also stored locally under a key built from the
 * page number and page size. GetAggregatorSocialMedia returns an observable whose emissions each
 * update the cache. A network fetch also refreshes CanLoadMore and raises its change notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Akavache;
using DynamicData;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Aggregator;
using QuabeDex.Extensions;
using Lorvobex.Common;
using Lorvobex.ServiceBaseModule;
using ReactiveUI;
using Xamarin.Essentials;
using Splat;

namespace QuabeDex.Services.Aggregator
{
    public class SocialMediaService : ReactiveObject, ISocialMediaService
    {
        private readonly SourceCache<Twitter, long> _InternalSourceCache;
        private readonly IApiService<ISocialMediaApi> _ApiService;

        public SocialMediaService(IApiService<ISocialMediaApi> apiService = default)
        {
            // Without an injected service, it is resolved from the Splat locator.
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<ISocialMediaApi>>();
            // Items are keyed by Id, so a tweet with an existing Id takes that entry's place.
            _InternalSourceCache = new SourceCache<Twitter, long>(tweet => tweet.Id);
        }

        private const string Key = "twitter_feeds";

        private IObservable<IEnumerable<Twitter>> FetchTwitterTweets(int page, int? perPage)
        {
            // The fetch throws at once when there is no network, instead of returning a failing
            // observable.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new NoInternetException();

            return _ApiService.UserInitiated
                              .GetAggregatorSocialMedia(page, perPage)
                              .Select(response =>
                              {
                                  response.EnsureSuccessAndValidStatusCode();
                                  // Only live responses set this. Locally cached pages leave it as
                                  // it was.
                                  CanLoadMore = response.Data.HasMorePage;
                                  // The property has a plain setter, so the change is raised by
                                  // hand.
                                  this.RaisePropertyChanged(nameof(CanLoadMore));
                                  return response.Data.Items;
                              });
        }

        public IObservableCache<Twitter, long> Tweets => _InternalSourceCache;

        public bool CanLoadMore
        {
            get;
            private set;
        } = default;

        public IObservable<Unit> GetAggregatorSocialMedia(int page = 1, int? perPage = default(int?))
        {
            // With page 2 and no perPage, the key is "twitter_feeds?page=2&perPage=" because a
            // null value interpolates as empty.
            return BlobCache.LocalMachine.GetAndFetchLatest(
                $"{Key}?page={page}&perPage={perPage}",
                () => FetchTwitterTweets(page, perPage))
                 .Select(x =>
                 {
                     // The page number is passed along with the items.
                     _InternalSourceCache.UpdateSourceCacheUsingUpdatedAt(x, page);
                     return Unit.Default;
                 });
        }

        #region Disposable

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _InternalSourceCache?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

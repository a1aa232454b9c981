using DynamicData;
using QuabeDex.Data.Models.Aggregator;
using System;
using System.Reactive;

namespace QuabeDex.Services.Aggregator
{
    /// <summary>
    /// The social feed, paged into a cache keyed by post id.
    /// </summary>
    public interface ISocialMediaService
    {
        IObservableCache<Twitter, long> Tweets { get; }

        bool CanLoadMore { get; }

        IObservable<Unit> GetAggregatorSocialMedia(int page = 1, int? perPage = null);
    }
}

/*
 * Pages events into a long-keyed cache and also fetches single events by id.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using System;
using System.Reactive;

namespace QuabeDex.Services.Articles
{
    public interface IEventService
    {
        IObservableCache<Event, long> Events { get; }
        bool CanLoadMore { get; }
        IObservable<Unit> GetEvents(int page = 1, int? perPage = null);
        /// <summary>
        /// Unlike GetEvents, this call emits the Event itself rather than Unit.
        /// </summary>
        IObservable<Event> GetDetailEvent(long eventId, bool withCache = true);
    }
}

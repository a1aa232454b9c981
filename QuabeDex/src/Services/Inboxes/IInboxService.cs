/*
 * Contract for the inbox: GetInboxes yields Unit and leaves items to the Inboxes cache,
 * UpdateReadStatus defaults read to true, and GetUnreadInboxes returns the count as a long.
 */
using DynamicData;
using QuabeDex.Data.Models.Inboxes;
using System;
using System.Reactive;

namespace QuabeDex.Services.Inboxes
{
    public interface IInboxService
    {
        IObservableCache<Inbox, long> Inboxes { get; }

        bool CanLoadMore { get; }

        IObservable<Unit> GetInboxes(int page = 1, int? perPage = null);

        IObservable<Unit> UpdateReadStatus(long notificationId, bool read = true);

        IObservable<long> GetUnreadInboxes();
    }
}

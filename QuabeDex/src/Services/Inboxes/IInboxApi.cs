/*
 * Refit declarations for the inbox, where every call sends the same fixed token header.
 */
using QuabeDex.Data.Models.Inboxes;
using Lorvobex.Common.Models;
using Refit;
using System;

namespace QuabeDex.Services.Inboxes
{
    public interface IInboxApi
    {
        [Get("/inbox")]
        [Headers("token: 123")]
        IObservable<BaseResponse<BasePaginationResponse<Inbox>>> GetMyInboxes(int page, [AliasAs("per_page")]int? perPage);

        /// <summary>
        /// notification_id and read go out as query values. Because read is nullable, passing null
        /// leaves read out of the request.
        /// </summary>
        [Post("/inbox-read-toggle")]
        [Headers("token: 123")]
        IObservable<BaseResponse<StatusInbox>> UpdateInboxReadStatus([AliasAs("notification_id")] long notificationId, bool? read);

        [Get("/inbox-unread-count")]
        [Headers("token: 123")]
        IObservable<BaseResponse<InboxCount>> GetUnreadInboxes();
    }
}

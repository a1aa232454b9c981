/*
 * Snapshots an inbox item's title, description, type and read flag for display, and renders its
 * creation time as relative text in the given language.
 */
using System;
using QuabeDex.Common.Enums;
using QuabeDex.Data.Models.Inboxes;
using QuabeDex.Extensions;
using Humanizer;
namespace QuabeDex.ViewCells
{
    public class InboxItemViewModel
    {
        public InboxItemViewModel(Inbox inbox, Lorvobex.Language.Language currentLanguage)
        {
            Inbox = inbox;
            Title = inbox.Title;
            Description = inbox.Description;
            // This is computed once, against DateTime.Now, when the view model is built, so the
            // relative text stays fixed until a new instance is created.
            DateHumanizer = inbox.CreatedAt.Humanize(DateTime.Now, currentLanguage.ToCultureInfo());
            Type = inbox.Type;
            IsReaded = inbox.IsRead;
        }
        public Inbox Inbox { get; }
        public string Title { get; }
        public string Description { get; }
        public string DateHumanizer { get; }
        public bool IsReaded { get; }
        public InboxType Type { get; }
    }
}

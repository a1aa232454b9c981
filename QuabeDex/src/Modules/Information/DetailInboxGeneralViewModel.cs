/*
 * Holds one inbox item for a detail screen and, through the base class's analytics service, logs
 * an event whenever the view model is activated.
 */
using System.Reactive.Disposables;
using QuabeDex.Data.Models.Inboxes;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using RxNavigation;

namespace QuabeDex.Modules.Information
{
    public class DetailInboxGeneralViewModel : BaseViewModel
    {
        public DetailInboxGeneralViewModel(
            Inbox inbox,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, "Detail Inbox General")
        {
            Inbox = inbox;
            // Logging happens here rather than in the constructor, so each activation of the
            // screen sends the event, not only the first.
            this.WhenActivated((CompositeDisposable disposable) =>
            {
                FirebaseAnalyticService.SendEvent("detail_inbox_general");
            });
        }

        public Inbox Inbox { get; }
    }
}

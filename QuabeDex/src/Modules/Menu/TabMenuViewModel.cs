using System;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Commons;
using QuabeDex.Services.Inboxes;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;

namespace QuabeDex.Modules.Menu
{
    /// <summary>
    /// The main screen: one view model per tab, the inbox tab's unread badge, and the notification
    /// the app was opened from.
    /// </summary>
    public class TabMenuViewModel : BaseViewModel
    {
        private readonly ISettings _Settings;
        private readonly IInboxService _InboxService;

        public TabMenuViewModel(ISettings settings = null,
                                IInboxService inboxService = null,
                                IViewStackService viewStackService = null,
                                IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService)
        {
            _Settings = settings ?? Locator.Current.GetService<ISettings>();
            _InboxService = inboxService ?? Locator.Current.GetService<IInboxService>();

            HomeVM = new HomeViewModel();
            InboxVM = new InboxViewModel();
            AppointmentVM = new AppointmentViewModel();
            ContactUsVM = new ContactUsViewModel();
            ProfileVM = new ProfileViewModel();

            // Guests have no inbox, so they get no badge; neither does an unread count of zero. The
            // cached count comes first and the fetched one replaces it.
            ShowNotificationBadge = ReactiveCommand.CreateFromObservable(() =>
                (_Settings.IsLogin ? _InboxService.GetUnreadInboxes() : Observable.Return(0L))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(count => InboxNotificationBadge = count > 0 ? count.ToString() : null)
                    .Select(_ => Unit.Default));
            ShowNotificationBadge.ThrownExceptions
                .Subscribe(ex => this.Log().Error(ex, $"{VmName}/ShowNotificationBadge"));

            // The payload is cleared before it is opened, so it opens once however often the tab
            // menu appears.
            HandleOpenNotification = ReactiveCommand.Create(() =>
            {
                var data = Notification.Data;
                Notification.Data = null;
                App.HandleNotificationOpened(data);
            });
            HandleOpenNotification.ThrownExceptions
                .Subscribe(ex => this.Log().Error(ex, $"{VmName}/HandleOpenNotification"));
        }

        public HomeViewModel HomeVM { get; }
        public InboxViewModel InboxVM { get; }
        public AppointmentViewModel AppointmentVM { get; }
        public ContactUsViewModel ContactUsVM { get; }
        public ProfileViewModel ProfileVM { get; }

        /// <summary>
        /// The unread count shown on the inbox tab; null shows no badge.
        /// </summary>
        [Reactive] public string InboxNotificationBadge { get; private set; }

        public ReactiveCommand<Unit, Unit> ShowNotificationBadge { get; }
        public ReactiveCommand<Unit, Unit> HandleOpenNotification { get; }
    }
}

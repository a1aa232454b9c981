/*
 * Drives the inbox screen: it pages inbox items from the inbox service, shows them newest first,
 * and opens the right detail view when an item is selected. `GetLoginState` sets `IsLogin` and,
 * when the user is logged in, starts `GetInboxes`. `GetInboxes` and `LoadMoreInboxes` share
 * `_CurrentPage` and only fetch data. The visible list is built separately from the service's
 * `Inboxes` change stream, so both commands fill the same sorted collection. Selecting an item
 * marks it read, routes by its `InboxType` through `ParseDetailInbox`, and then clears the
 * selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using QuabeDex.Commons;
using QuabeDex.Common.Enums;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Extensions;
using QuabeDex.Modules.Account;
using QuabeDex.Modules.Appointments;
using QuabeDex.Modules.Information;
using QuabeDex.Services.Inboxes;
using QuabeDex.Services.Appointments;
using QuabeDex.Services.Articles;
using QuabeDex.ViewCells;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Language;
using Lorvobex.ViewBaseModule;
using DynamicData;
using Xamarin.Essentials;
using System.Reactive.Disposables;
using RxNavigation;
using DynamicData.Binding;
using QuabeDex.Common;

namespace QuabeDex.Modules.Menu
{
    public class InboxViewModel : BaseViewModel
    {
        private readonly ISettings _Settings;
        private readonly IInboxService _InboxService;
        private readonly ILanguageService _LanguageService;
        private readonly IPromoService _PromoService;
        private readonly ISurveyService _SurveyService;
        private readonly IAppointmentService _AppointmentService;
        private readonly IEventService _EventService;
        /// <summary>
        /// One-based page number shared by the paging commands: `GetInboxes` resets it to 1,
        /// `LoadMoreInboxes` advances it, and the activation handler reads it to tell a first load
        /// from later ones.
        /// </summary>
        private int _CurrentPage;

        private readonly ReactiveCommand<(InboxType type, string targetId), Unit> _NavigateDetailInbox;
        private readonly ReactiveCommand<long, Unit> _UpdateReadStatus;
        private readonly ReadOnlyObservableCollection<InboxItemViewModel> _Inboxes;
        private readonly ObservableAsPropertyHelper<bool> _CanLoadMore;

        public InboxViewModel(ISettings settings = null,
                              IInboxService inboxService = null,
                              ILanguageService languageService = null,
                              IPromoService promoService = null,
                              ISurveyService surveyService = null,
                              IAppointmentService appointmentService = null,
                              IEventService eventService = null,
                              IFirebaseAnalyticService firebaseAnalyticService = null,
                              IViewStackService viewStackService = null
                              ) : base(viewStackService, firebaseAnalyticService, "Inbox")
        {
            // Each dependency not passed in is resolved from the Splat locator, so tests can
            // inject substitutes and the app can rely on registrations.
            _Settings = settings ?? Locator.Current.GetService<ISettings>();
            _InboxService = inboxService ?? Locator.Current.GetService<IInboxService>();
            _LanguageService = languageService ?? Locator.Current.GetService<ILanguageService>();
            _PromoService = promoService ?? Locator.Current.GetService<IPromoService>();
            _SurveyService = surveyService ?? Locator.Current.GetService<ISurveyService>();
            _AppointmentService = appointmentService ?? Locator.Current.GetService<IAppointmentService>();
            _EventService = eventService ?? Locator.Current.GetService<IEventService>();
            _CurrentPage = 1;
            // `IsEmpty` starts true and changes only after the first throttled update of the bound
            // list.
            IsEmpty = true;

            // The lambda reads `_UpdateReadStatus` when the command executes, not when it is
            // created, so it is already assigned by then even though it is created below.
            _NavigateDetailInbox = ReactiveCommand.CreateFromObservable<(InboxType Type, string TargetId), Unit>(arg =>
            {
                Observable.Return(SelectedInbox.Inbox.Id).InvokeCommand(_UpdateReadStatus);
                // A null target id becomes an empty string, which fails the numeric parse in
                // `ParseDetailInbox` and so leads to no navigation for the promo, survey and event
                // types.
                return ParseDetailInbox(arg.Type, arg.TargetId ?? string.Empty);
            });
            // Clearing the selection after each navigation lets the same item be tapped again: the
            // selection watcher below ignores null, and a repeated non-null value would not
            // otherwise change.
            _NavigateDetailInbox.Subscribe(_ => SelectedInbox = null);
            _NavigateDetailInbox.ThrownExceptions
                                .SelectMany(ex =>
                                {
                                    this.Log().Error(ex, $"{VmName}/NavigateDetailInbox");
                                    return Interactions.LoadingDataFailed.Handle(ex);
                                })
                                .Subscribe();

            // Marks the given inbox id as read on the service; failures are only logged, so they
            // never block navigation.
            _UpdateReadStatus = ReactiveCommand.CreateFromObservable<long, Unit>(arg => _InboxService.UpdateReadStatus(arg, true));
            _UpdateReadStatus.ThrownExceptions
                             .Subscribe(ex => this.Log().Error(ex, $"{VmName}/UpdateReadStatus"));

            // Read once here, so every item view model gets the language that was current when
            // this view model was built.
            Lorvobex.Language.Language currentLanguage = _LanguageService.GetCurrentLanguage();

            GetInboxes = ReactiveCommand.CreateFromObservable(() =>
            {
                // A refresh always starts again from page 1; the items already in the service's
                // collection are not cleared here.
                _CurrentPage = 1;
                return _InboxService.GetInboxes(_CurrentPage, Constant.ITEMS_PER_PAGE);
            });
            GetInboxes.ThrownExceptions
                      .SelectMany(ex =>
                      {
                          this.Log().Error(ex, $"{VmName}/GetInboxes");
                          return Interactions.LoadingDataFailed.Handle(ex);
                      })
                      .Subscribe();

            LoadMoreInboxes = ReactiveCommand.CreateFromObservable(() =>
            {
                // The counter is increased before the request, so the first load-more after a
                // refresh asks for page 2. A failed request steps the counter back so it can be retried.
                _CurrentPage++;
                return _InboxService.GetInboxes(_CurrentPage, Constant.ITEMS_PER_PAGE)
                                    .Do(_ => { }, ex => _CurrentPage--);
            });
            LoadMoreInboxes.ThrownExceptions
                           .SelectMany(ex =>
                           {
                               this.Log().Error(ex, $"{VmName}/LoadMoreInboxes");
                               return Interactions.LoadingDataFailed.Handle(ex);
                           })
                           .Subscribe();

            // Returns the stored login flag synchronously; the pipeline below uses it to update
            // `IsLogin` and to fetch inboxes.
            GetLoginState = ReactiveCommand.Create(() => _Settings.IsLogin);
            GetLoginState.ThrownExceptions
                         .Do(ex => this.Log().Error(ex, $"{VmName}/GetLoginState"))
                         .Subscribe();

            this.GetLoginState
                .Do(x => IsLogin = x)
                .Where(x => x == true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this.GetInboxes);

            // Opens login as a modal over the current stack.
            OpenLogin = ReactiveCommand.CreateFromObservable(() => ViewStackService.PushModal(new LoginViewModel()));

            // Item view models are built on the task pool and bound on the main thread.
            // `DisposeMany` disposes each item view model when its inbox leaves the service
            // collection.
            _InboxService.Inboxes
                         .Connect()
                         .ObserveOn(RxApp.TaskpoolScheduler)
                         .Transform(inbox => new InboxItemViewModel(inbox, currentLanguage))
                         .DisposeMany()
                         .Sort(SortExpressionComparer<InboxItemViewModel>.Descending(x => x.Inbox.Id))
                         .ObserveOn(RxApp.MainThreadScheduler)
                         .Bind(out _Inboxes)
                         .Throttle(TimeSpan.FromMilliseconds(100))
                         .ObserveOn(RxApp.MainThreadScheduler)
                         .Do(inboxes => IsEmpty = !_Inboxes.Any())
                         .Subscribe();

            // Mirrors the service's `CanLoadMore` flag as a property; `DistinctUntilChanged` skips
            // repeated equal values.
            this.WhenAnyValue(x => x._InboxService.CanLoadMore)
                .DistinctUntilChanged()
                .ToProperty(this, nameof(CanLoadMore), out _CanLoadMore);

            // Each non-null selection becomes a (type, target id) pair taken from the current
            // `SelectedInbox`, and is passed back on the main thread to the navigate command.
            this.WhenAnyValue(x => x.SelectedInbox)
                .Where(v => v != null)
                .ObserveOn(RxApp.TaskpoolScheduler)
                .SelectMany(v =>
                {
                    var targetId = SelectedInbox.Inbox.TargetId;
                    return Observable.Return((SelectedInbox.Type, targetId));
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .InvokeCommand(_NavigateDetailInbox);

            // While the view is active, each change of `GetInboxes.IsExecuting` updates the
            // loading UI; the subscription is disposed on deactivation.
            this.WhenActivated(disposables =>
            {
                GetInboxes.IsExecuting
                          .Subscribe(x =>
                           {
                               // With an empty list on page 1 this is treated as the first load
                               // and goes through `ShowLoading`; in every other case the
                               // loading-finished interaction is raised.
                               if (Inboxes.Count == 0 && _CurrentPage == 1)
                                   x.ShowLoading(true);
                               else
                                   Interactions.LoadingDataFinished
                                               .Handle(Unit.Default)
                                               .Subscribe();
                           })
                          .DisposeWith(disposables);
            });
        }
        /// <summary>
        /// Chooses the detail view for an inbox type and returns an observable that completes after
        /// navigation. Fetch errors are reported through `LoadingDataFailed` and replaced by null,
        /// which results in no navigation, so the returned observable does not fail from a fetch
        /// error. Types not matched below, or ids that fail to parse, yield `Unit` with no
        /// navigation.
        /// </summary>
        private IObservable<Unit> ParseDetailInbox(InboxType inboxType, string targetId)
        {
            // General items need no fetch: the selected inbox itself is handed to the detail page.
            if (inboxType == InboxType.General)
                return ViewStackService.PushPage(new DetailInboxGeneralViewModel(SelectedInbox.Inbox), null, false, true);
            else if (inboxType == InboxType.Promo || inboxType == InboxType.Survey || inboxType == InboxType.Event)
            {
                // Promo, survey and event targets must be numeric; for example "42" is fetched as
                // id 42, while "abc" or an empty string skips the fetch and reaches the final
                // return.
                if (long.TryParse(targetId, out long id))
                {
                    // Loading starts before the fetch; each branch raises `LoadingDataFinished`
                    // after the fetch, or `LoadingDataFailed` if it fails.
                    Interactions.LoadingDataStarted.Handle(default).Subscribe();
                    switch (inboxType)
                    {
                        case InboxType.Promo:
                            return _PromoService.GetDetailPromo(id, false)
                                                .LoggedCatch(this, (Exception ex) =>
                                                {
                                                    Interactions.LoadingDataFailed.Handle(ex).Subscribe();
                                                    return Observable.Return<News>(null);
                                                })
                                                .SelectMany(x =>
                                                {
                                                    Interactions.LoadingDataFinished.Handle(default).Subscribe();
                                                    if (x == null)
                                                        return Observable.Return(Unit.Default);
                                                    return ViewStackService.PushPage(new DetailPromoViewModel(x), null, false, true);
                                                });
                        case InboxType.Survey:
                            return _SurveyService.GetDetailSurvey(id, false)
                                                 .LoggedCatch(this, (Exception ex) =>
                                                 {
                                                     Interactions.LoadingDataFailed.Handle(ex).Subscribe();
                                                     return Observable.Return<Survey>(null);
                                                 })
                                                 .SelectMany(x =>
                                                 {
                                                     Interactions.LoadingDataFinished.Handle(default).Subscribe();
                                                     if (x == null)
                                                         return Observable.Return(Unit.Default);
                                                     // Surveys open outside the app in the system
                                                     // browser, using `Url` and falling back to
                                                     // `SurveyUrl` when `Url` is null.
                                                     return Browser.OpenAsync(x.Url ?? x.SurveyUrl, BrowserLaunchMode.External).ToObservable();
                                                 });
                        case InboxType.Event:
                            return _EventService.GetDetailEvent(id, false)
                                                .LoggedCatch(this, (Exception ex) =>
                                                {
                                                    Interactions.LoadingDataFailed.Handle(ex).Subscribe();
                                                    return Observable.Return<Data.Models.Articles.Event>(null);
                                                })
                                                .SelectMany(x =>
                                                {
                                                    Interactions.LoadingDataFinished.Handle(default).Subscribe();
                                                    if (x == null)
                                                        return Observable.Return(Unit.Default);
                                                    return ViewStackService.PushPage(new DetailEventViewModel(x), null, false, true);
                                                });
                        // Unreachable for the three checked types; it falls through to the final
                        // `Unit` return.
                        default:
                            break;
                    }
                }
            }
            else if (inboxType == InboxType.Appointment || inboxType == InboxType.ExpiredAppointment || inboxType == InboxType.NextAppointment)
            {
                Interactions.LoadingDataStarted.Handle(default).Subscribe();
                // Appointment targets are passed as the raw string, with no numeric parse, for all
                // three appointment types.
                return _AppointmentService.GetDetailAppointment(targetId, false)
                                          .LoggedCatch(this, (Exception ex) =>
                                          {
                                              Interactions.LoadingDataFailed.Handle(ex).Subscribe();
                                              return Observable.Return<Data.Models.Appointments.Appointment>(null);
                                          })
                                          .SelectMany(x =>
                                          {
                                              Interactions.LoadingDataFinished.Handle(default).Subscribe();
                                              if (x == null)
                                                  return Observable.Return(Unit.Default);
                                              return ViewStackService.PushPage(new DetailAppointmentViewModel(x), null, false, true);
                                          });
            }

            // Reached for unhandled types and unparsable ids, so the navigate command still
            // completes and the selection is cleared.
            return Observable.Return(Unit.Default);
        }
        /// <summary>
        /// Refreshes `IsLogin` from settings without fetching inboxes, unlike `GetLoginState`.
        /// </summary>
        public void CheckLoginState()
        {
            IsLogin = _Settings.IsLogin;
        }

        #region Properties
        [Reactive] public bool IsLogin { get; private set; }
        public ReactiveCommand<Unit, bool> GetLoginState { get; }
        public ReactiveCommand<Unit, Unit> OpenLogin { get; }
        public ReactiveCommand<Unit, Unit> GetInboxes { get; }
        public ReadOnlyObservableCollection<InboxItemViewModel> Inboxes => _Inboxes;
        /// <summary>
        /// Set by the view on tap; a non-null value triggers navigation, and the navigate command
        /// sets it back to null afterwards.
        /// </summary>
        [Reactive] public InboxItemViewModel SelectedInbox { get; set; }
        [Reactive] public bool IsEmpty { get; private set; }

        /// <summary>
        /// Reflects the service flag through the helper set up in the constructor.
        /// </summary>
        public bool CanLoadMore => _CanLoadMore.Value;
        public ReactiveCommand<Unit, Unit> LoadMoreInboxes { get; }
        #endregion
    }
}

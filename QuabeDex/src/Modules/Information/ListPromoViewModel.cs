/*
 * Backs a screen that lists promos, news and events, each fetched by a command on its own service.
 * The commands return Unit, so list contents reach the screen only through the services' Promos,
 * News and Events collections, which are bound while the view is active. News and events are
 * paged: the Get commands restart at page 1 and the LoadMore commands ask for the next page.
 * Picking a news or event item pushes its detail page and clears the selection. First-load
 * failures are logged and raised through the LoadingDataFailed interaction, while load-more
 * failures are only logged.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Resx;
using QuabeDex.Services.Articles;
using QuabeDex.ViewCells;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace QuabeDex.Modules.Information
{
    public class ListPromoViewModel : BaseViewModel
    {
        private readonly IPromosService _PromoService;
        private readonly INewsService _NewsService;
        private readonly IEventService _EventService;

        public ReactiveCommand<Unit, Unit> GetPromos { get; }
        public ReactiveCommand<Unit, Unit> GetNews { get; }
        public ReactiveCommand<Unit, Unit> LoadMoreNews { get; }
        public ReactiveCommand<Unit, Unit> GetEvents { get; }
        public ReactiveCommand<Unit, Unit> LoadMoreEvents { get; }

        private ReadOnlyObservableCollection<PromoHorizontalItemViewModel> _Promos;
        public ReadOnlyObservableCollection<PromoHorizontalItemViewModel> Promos => _Promos;

        private ReadOnlyObservableCollection<NewsItemViewModel> _News;
        public ReadOnlyObservableCollection<NewsItemViewModel> News => _News;

        [Reactive] public NewsItemViewModel SelectedNews { get; set; }

        /// <summary>
        /// Last news page requested; GetNews sets it to 1 and LoadMoreNews moves it on by one.
        /// </summary>
        private int _CurrentPageNews = 1;
        /// <summary>
        /// Assigned only inside WhenActivated, so read CanLoadMoreNews only after the view model
        /// has been activated.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _CanLoadMoreNews;
        public bool CanLoadMoreNews => _CanLoadMoreNews.Value;

        private ReadOnlyObservableCollection<NewsItemViewModel> _Events;
        public ReadOnlyObservableCollection<NewsItemViewModel> Events => _Events;

        [Reactive] public NewsItemViewModel SelectedEvent { get; set; }

        private int _CurrentPageEvents = 1;
        private ObservableAsPropertyHelper<bool> _CanLoadMoreEvents;
        public bool CanLoadMoreEvents => _CanLoadMoreEvents.Value;

        /// <summary>
        /// Any service passed as null is resolved from Splat's Locator, so callers can inject their
        /// own services while the app uses its registrations.
        /// </summary>
        public ListPromoViewModel(INewsService newsService = null, IEventService eventService = null, IPromosService promoService = null, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "List Promo")
        {
            _NewsService = newsService ?? Locator.Current.GetService<INewsService>();
            _PromoService = promoService ?? Locator.Current.GetService<IPromosService>();
            _EventService = eventService ?? Locator.Current.GetService<IEventService>();

            // Promos use fixed arguments 1 and 6 and have no load-more command.
            GetPromos = ReactiveCommand.CreateFromObservable(() => _PromoService.GetPromos(1, 6));
            // Subscribing to ThrownExceptions keeps ReactiveUI from sending the error to its
            // default handler, and SelectMany waits for the interaction's answer.
            GetPromos.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/{nameof(GetPromos)}", LogLevel.Error);
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            GetNews = ReactiveCommand.CreateFromObservable(() =>
            {
                // Resetting here means a refresh after paging starts again from the first page.
                _CurrentPageNews = 1;
                return _NewsService.GetNews(_CurrentPageNews);
            });
            GetNews.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/{nameof(GetNews)}", LogLevel.Error);
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            LoadMoreNews = ReactiveCommand.CreateFromObservable(() =>
            {
                // The page count goes up before the request and goes back down if it fails,
                // so a failed page is asked for again on the next try.
                _CurrentPageNews += 1;
                var page = _CurrentPageNews;
                // The page check stops a late failure from undoing a newer change: if GetNews has
                // reset the counter to 1 while page 4 was loading, the failure sees 1 != 4 and
                // leaves it at 1; with no reset, a failed page 4 moves the counter from 4 back to
                // 3.
                return _NewsService.GetNews(page).Do(_ => { }, _ => { if (_CurrentPageNews == page) _CurrentPageNews -= 1; });
            });
            // Unlike the first load, a failed load-more is only logged and shows the user nothing.
            LoadMoreNews.ThrownExceptions.Subscribe(ex => this.Log().Write(ex, $"{VmName}/{nameof(LoadMoreNews)}", LogLevel.Error));

            GetEvents = ReactiveCommand.CreateFromObservable(() =>
            {
                _CurrentPageEvents = 1;
                return _EventService.GetEvents(_CurrentPageEvents);
            });
            GetEvents.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, $"{VmName}/{nameof(GetEvents)}", LogLevel.Error);
                    return Interactions.LoadingDataFailed.Handle(ex);
                })
                .Subscribe();

            LoadMoreEvents = ReactiveCommand.CreateFromObservable(() =>
            {
                // The page count goes up before the request and goes back down if it fails,
                // so a failed page is asked for again on the next try.
                _CurrentPageEvents += 1;
                var page = _CurrentPageEvents;
                // Uses the same rollback and page check as LoadMoreNews, applied to the events
                // counter.
                return _EventService.GetEvents(page).Do(_ => { }, _ => { if (_CurrentPageEvents == page) _CurrentPageEvents -= 1; });
            });
            LoadMoreEvents.ThrownExceptions.Subscribe(ex => this.Log().Write(ex, $"{VmName}/{nameof(LoadMoreEvents)}", LogLevel.Error));

            // The null filter also drops the null written back below, so clearing the selection
            // does not push a second page.
            this.WhenAnyValue(x => x.SelectedNews)
                .Where(x => x?.News != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(x =>
                {
                    // Clearing the selection lets the same item be tapped again; it is posted to
                    // the main thread rather than set inline.
                    Device.BeginInvokeOnMainThread(() => SelectedNews = null);
                    return ViewStackService.PushPage(new DetailArticleViewModel(AppResources.NEWS, x.News, null, null, null));
                })
                .Subscribe();

            // Events reuse NewsItemViewModel; only items whose Event is set open the event detail
            // page.
            this.WhenAnyValue(x => x.SelectedEvent)
                .Where(x => x?.Event != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(x =>
                {
                    Device.BeginInvokeOnMainThread(() => SelectedEvent = null);
                    return ViewStackService.PushPage(new DetailEventViewModel(x.Event, null, null, null));
                })
                .Subscribe();

            //On screen shown
            this.WhenActivated(disposable =>
            {
                // Item view models are built on the task pool, disposed by DisposeMany when
                // removed from the cache, and bound on the main thread. Bind reassigns _Promos on
                // each activation.
                _PromoService.Promos
                    .Connect()
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .Transform(promo => new PromoHorizontalItemViewModel(promo))
                    .DisposeMany()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _Promos)
                    .Subscribe()
                    .DisposeWith(disposable);

                _NewsService.News
                   .Connect()
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .Transform(news => new NewsItemViewModel(news))
                    .DisposeMany()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _News)
                    .Subscribe()
                    .DisposeWith(disposable);

                _EventService.Events
                    .Connect()
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .Transform(item => new NewsItemViewModel(item))
                    .DisposeMany()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _Events)
                    .Subscribe()
                    .DisposeWith(disposable);

                // DistinctUntilChanged keeps CanLoadMoreNews from raising change notices when the
                // service's flag repeats the same value.
                this
                    .WhenAnyValue(x => x._NewsService.CanLoadMore)
                    .DistinctUntilChanged()
                    .ToProperty(this, nameof(CanLoadMoreNews), out _CanLoadMoreNews)
                    .DisposeWith(disposable);

                // Same pattern as above for the events service, feeding CanLoadMoreEvents.
                this
                    .WhenAnyValue(x => x._EventService.CanLoadMore)
                    .DistinctUntilChanged()
                    .ToProperty(this, nameof(CanLoadMoreEvents), out _CanLoadMoreEvents)
                    .DisposeWith(disposable);

                //End on screen shown
            });
        }
    }
}

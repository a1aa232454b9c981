/*
 * Drives a paged news list. GetNews reloads from page one, LoadMoreNews requests the next page,
 * and the news service's News cache is projected into item view models while the view is active.
 * _CurrentPage is state shared by both commands and their error handlers. Picking an item opens
 * its detail page and clears the selection so the same item can be picked again.
 */
using DynamicData;
using DynamicData.Binding;
using QuabeDex.ViewCells;
using QuabeDex.Services.Articles;
using Lorvobex.FirebaseAnalytic;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using RxNavigation;
using ReactiveUI;
using Lorvobex.ViewBaseModule;
using ReactiveUI.Fody.Helpers;
using Splat;
using QuabeDex.Common;

namespace QuabeDex.Modules.Information
{
    public class ListArticleViewModel : BaseViewModel
    {
        public string Title { get; }

        public ReactiveCommand<Unit, Unit> GetNews { get; }
        public ReactiveCommand<Unit, Unit> LoadMoreNews { get; }

        private readonly INewsService _NewsService;
        private ReadOnlyObservableCollection<NewsItemViewModel> _News;
        /// <summary>
        /// Last page requested; starts at 1 and is set back to 1 by GetNews.
        /// </summary>
        private int _CurrentPage = 1;
        public ReadOnlyObservableCollection<NewsItemViewModel> News => _News;

        [Reactive]
        public NewsItemViewModel SelectedNews { get; set; }

        private ObservableAsPropertyHelper<bool> _CanLoadMore;
        public bool CanLoadMore => _CanLoadMore.Value;

        public ListArticleViewModel(
            string title,
            INewsService newsService,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, $"List {title}")
        {
            Title = title;

            _NewsService = newsService;

            this.GetNews = ReactiveCommand.CreateFromObservable(() =>
            {
                _CurrentPage = 1;
                return _NewsService.GetNews(_CurrentPage, Constant.ITEMS_PER_PAGE);
            });

            GetNews.ThrownExceptions
                   .SelectMany(ex =>
                   {
                       this.Log().Write(ex, $"{VmName}/GetNews", Splat.LogLevel.Error);
                       // A failure while on page one asks the user through the LoadingDataFailed
                       // interaction; otherwise it completes with a ready-made AlertEventArgs and
                       // no popup is shown.
                       return _CurrentPage == 1 ? Interactions.LoadingDataFailed.Handle(ex) : Observable.Return(new AlertEventArgs(true));
                   })
                   .Subscribe();

            LoadMoreNews = ReactiveCommand.CreateFromObservable(() =>
            {
                // Advanced before the request; a failed load-more steps the counter back so the
                // page is tried again.
                _CurrentPage++;
                return _NewsService.GetNews(_CurrentPage, Constant.ITEMS_PER_PAGE);
            });

            LoadMoreNews.ThrownExceptions
                   .Subscribe(ex =>
                   {
                       _CurrentPage--;
                       this.Log().Write(ex, $"{VmName}/LoadMoreNews", Splat.LogLevel.Error);
                   });

            this.WhenAnyValue(x => x.SelectedNews)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(x =>
                {
                    // Clearing is posted to the main thread so it happens after this handler; the
                    // null it produces is dropped by the Where filter, and tapping the same row
                    // selects it anew.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SelectedNews = null;
                    });
                    // The detail page receives the list title and the underlying news model, not
                    // the item view model.
                    return ViewStackService.PushPage(new DetailArticleViewModel(title, x.News));
                })
                .Subscribe();

            this.WhenActivated((disposable) =>
            {

                // Items are transformed off the UI thread and bound on the main thread;
                // DisposeMany disposes item view models when they leave the cache or the
                // subscription ends.
                _NewsService.News
                        .Connect()
                        .ObserveOn(RxApp.TaskpoolScheduler)
                        .Transform(news => new NewsItemViewModel(news))
                        .DisposeMany()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Bind(out _News)
                        .Subscribe()
                        .DisposeWith(disposable);

                // Mirrors the service's CanLoadMore flag into this view model's property, skipping
                // repeated values.
                this.WhenAnyValue(x => x._NewsService.CanLoadMore)
                            .DistinctUntilChanged()
                            .ToProperty(this, x => x.CanLoadMore, out _CanLoadMore)
                            .DisposeWith(disposable);
            });
        }
    }
}

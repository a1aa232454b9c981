/*
 * Shows blog categories as tabs above a paged list of blog articles for the selected tab. The
 * category and article collections exposed by the services are turned into item view models on the
 * task pool and bound on the main thread. When categories arrive, the first tab is selected and
 * its first page is requested. Picking another tab requests page one for that tab. LoadMoreBlogs
 * fetches further pages using the page counter it shares with _GetBlogs. Picking an article pushes
 * a detail page, and Dispose releases the pipelines held in _Disposable.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;
using Xamarin.Forms;
using QuabeDex.Services.Articles;
using QuabeDex.ViewCells;
using QuabeDex.Resx;
using QuabeDex.Common;

namespace QuabeDex.Modules.Information
{
    public class ListBlogViewModel : BaseViewModel, IDisposable
    {
        readonly CompositeDisposable _Disposable;
        readonly IBlogCategoryService _BlogCategoryService;
        readonly IBlogService _BlogService;
        public ReactiveCommand<Unit, Unit> GetBlogCategories;
        readonly ReactiveCommand<long, Unit> _GetBlogs;
        ReadOnlyObservableCollection<HorizontalTabViewModel> _BlogCategories;
        ReadOnlyObservableCollection<NewsItemViewModel> _Blogs;
        ObservableAsPropertyHelper<bool> _CanLoadMore;
        /// <summary>
        /// Shared paging state: _GetBlogs resets it to 1, LoadMoreBlogs increments it and rolls it
        /// back on failure. For example, after two successful load-mores it is 3, and a failed
        /// third one leaves it at 3.
        /// </summary>
        int _CurrentPage = 1;

        [Reactive] public HorizontalTabViewModel SelectedTab { get; private set; }
        public ReadOnlyObservableCollection<HorizontalTabViewModel> BlogCategories => _BlogCategories;
        public ReadOnlyObservableCollection<NewsItemViewModel> Blogs => _Blogs;
        [Reactive] public NewsItemViewModel SelectedBlog { get; set; }
        /// <summary>
        /// Mirrors the service's CanLoadMore flag through the helper wired up near the end of the
        /// constructor.
        /// </summary>
        public bool CanLoadMore => _CanLoadMore.Value;
        public ReactiveCommand<Unit, Unit> LoadMoreBlogs { get; }

        public ListBlogViewModel(IBlogCategoryService blogCategoryService = null,
                                 IBlogService blogService = null,
                                 IViewStackService viewStackService = null,
                                 IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, "Blog")
        {
            _Disposable = new CompositeDisposable();
            // Falls back to the Splat locator when no service is passed in, so the parameterless
            // form resolves its dependencies at runtime.
            _BlogCategoryService = blogCategoryService ?? Locator.Current.GetService<IBlogCategoryService>();
            _BlogService = blogService ?? Locator.Current.GetService<IBlogService>();

            GetBlogCategories = ReactiveCommand.CreateFromObservable(
                  () => _BlogCategoryService.GetBlogCategories(1, null)
            );
            // Each error is logged, then handed to the LoadingDataFailed interaction, and
            // SelectMany waits for the handler's answer.
            GetBlogCategories.ThrownExceptions
                             .SelectMany(
                                 ex =>
                                 {
                                     LogHost.Log(this).Write(ex, $"{VmName}/GetBlogCategories", LogLevel.Error);
                                     return Interactions.LoadingDataFailed.Handle(ex);
                                 }
                             )
                             .Subscribe();
            _GetBlogs = ReactiveCommand.CreateFromObservable<long, Unit>(
                  categoryId =>
                  {
                      // Selecting a category restarts paging, so a later LoadMoreBlogs asks for
                      // page 2 of the new category.
                      _CurrentPage = 1;
                      return _BlogService.GetBlog(_CurrentPage, Constant.ITEMS_PER_PAGE, categoryId: categoryId);
                  }
            );
            _GetBlogs.ThrownExceptions
                     .SelectMany(
                         ex =>
                         {
                             LogHost.Log(this).Write(ex, $"{VmName}/_GetBlogs", LogLevel.Error);

                             // Because this command set the page to 1, the user is prompted unless
                             // LoadMoreBlogs has advanced the page meanwhile; otherwise the error
                             // is only logged and an AlertEventArgs is emitted without the
                             // interaction.
                             if (_CurrentPage == 1)
                                 return Interactions.LoadingDataFailed.Handle(ex);

                             return Observable.Return(new AlertEventArgs(true));
                         }
                     )
                     .Subscribe();
            LoadMoreBlogs = ReactiveCommand.CreateFromObservable(
                  () =>
                  {
                      // Incremented before the request, so from page 1 the service is asked for
                      // page 2.
                      _CurrentPage++;
                      // Relies on SelectedTab, which is only set once categories have loaded.
                      return _BlogService.GetBlog(_CurrentPage, Constant.ITEMS_PER_PAGE, categoryId: SelectedTab.Id);
                  }
            );

            LoadMoreBlogs.ThrownExceptions
                         .Subscribe(
                             ex =>
                             {
                                 // Rolling back makes a retry request the same page instead of
                                 // skipping one.
                                 _CurrentPage--;
                                 LogHost.Log(this).Write(ex, $"{VmName}/LoadMoreBlogs", LogLevel.Error);
                             }
                         );

            this.WhenAnyValue(x => x.SelectedBlog)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(
                    x =>
                    {
                        // Clearing the selection lets the same article be tapped again; the
                        // resulting null is dropped by the Where filter above.
                        Device.BeginInvokeOnMainThread(() => SelectedBlog = null);

                        return ViewStackService.PushPage(
                            new DetailArticleViewModel(title: AppResources.INFO_BLOG, news: x.News)
                        );
                    }
                )
                .Subscribe();

            // DisposeMany disposes item view models removed from the source, and Bind fills _Blogs
            // on the main thread.
            _BlogService.Blog
                        .Connect()
                        .ObserveOn(RxApp.TaskpoolScheduler)
                        .Transform(news => new NewsItemViewModel(news))
                        .DisposeMany()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Bind(out _Blogs)
                        .Subscribe()
                        .DisposeWith(_Disposable);
            _BlogCategoryService.BlogCategories
                                .Connect()
                                .ObserveOn(RxApp.TaskpoolScheduler)
                                .Transform(category => new HorizontalTabViewModel(category.Id, category.Name))
                                .DisposeMany()
                                .ObserveOn(RxApp.MainThreadScheduler)
                                .Bind(out _BlogCategories)
                                .Where(x => BlogCategories != null && BlogCategories.Any())
                                .Do(
                                    x =>
                                    {
                                        // Runs for every non-empty change set, so each category
                                        // update reselects the first tab and reloads its articles.
                                        var item = BlogCategories.First();
                                        item.IsSelected = true;
                                        SelectedTab = item;
                                        // Requests the first page for the newly selected first
                                        // tab.
                                        Observable.Return(item.Id).InvokeCommand(_GetBlogs);
                                    }
                                )
                                .Select(
                                    x => BlogCategories.ToObservableChangeSet()
                                                       .WhenPropertyChanged(v => v.IsSelected)
                                                       .Skip(1)
                                                       .Where(v => v.Value)
                                )
                                .Switch()
                                .Do(
                                    x =>
                                    {
                                        // Switch keeps only the watcher built for the latest
                                        // category set. Skip(1) drops its first emission, and only
                                        // tabs turning selected reach here. Clearing the previous
                                        // tab's flag keeps one tab selected and produces a false
                                        // value that the filter ignores.
                                        SelectedTab.IsSelected = false;
                                        // Updated before the 300 ms throttle, so the highlight
                                        // follows taps at once, while rapid switching fetches
                                        // articles only for the last tab chosen.
                                        SelectedTab = x.Sender;
                                    }
                                )
                                .Throttle(TimeSpan.FromMilliseconds(300))
                                .DistinctUntilChanged()
                                .Select(x => x.Sender.Id)
                                .InvokeCommand(_GetBlogs)
                                .DisposeWith(_Disposable);

            // Republishes the service's CanLoadMore as this view model's property, raising change
            // notifications only when the value actually flips.
            this.WhenAnyValue(x => x._BlogService.CanLoadMore)
                            .DistinctUntilChanged()
                            .ToProperty(this, x => x.CanLoadMore, out _CanLoadMore)
                            .DisposeWith(_Disposable);

            this.WhenActivated(
                disposable =>
                {
                }
            );
        }

        /// <summary>
        /// Tears down the pipelines registered with DisposeWith, including the bindings that feed
        /// Blogs and BlogCategories.
        /// </summary>
        public void Dispose() => _Disposable?.Dispose();
    }
}

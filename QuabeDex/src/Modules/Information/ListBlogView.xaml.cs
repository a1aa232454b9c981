/*
 * Shows a blog list whose data comes from its view model. While the view is active, it binds
 * categories, load-more state and selection, answers loading failures with an error popup, and
 * refreshes the list after item count changes settle. Each activation runs the category-loading
 * command once. When the view disappears, the view model is disposed unless the navigation page's
 * current page is a detail article view.
 */
namespace QuabeDex.Modules.Information
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using DynamicData.Binding;
    using QuabeDex.Modules.Popup;
    using QuabeDex.ViewCells;
    using Lorvobex.ViewBaseModule;
    using ReactiveUI;
    using Xamarin.Forms;

    public partial class ListBlogView : BaseContentView<ListBlogViewModel>
    {
        public ListBlogView()
        {
            InitializeComponent();

            this.WhenActivated(
                disposable =>
                {
                    // Each failure is answered by awaiting the error popup and passing its result
                    // back as the interaction output. The handler is unregistered on deactivation.
                    Interactions.LoadingDataFailed
                                .RegisterHandler(async arg =>
                                {
                                    AlertEventArgs eventArgs = await AlertPopup
                                                               .Instance.ShowErrorAsync(
                                                                   arg.Input);
                                    arg.SetOutput(eventArgs);
                                })
                                .DisposeWith(disposable);

                    this.OneWayBind(
                            ViewModel, vm => vm.BlogCategories,
                            v => v.CategoryTabHorizontalListView.ItemsSource)
                        .DisposeWith(disposable);

                    this.OneWayBind(ViewModel, vm => vm.CanLoadMore, v => v.NewsListView.CanLoadMore)
                        .DisposeWith(disposable);
                    // This is assigned directly rather than bound, so it is set once per
                    // activation.
                    NewsListView.LoadMoreCommand = ViewModel.LoadMoreBlogs;

                    this.Bind(ViewModel, vm => vm.SelectedBlog, v => v.NewsListView.SelectedItem)
                        .DisposeWith(disposable);

                    // Throttling turns a burst of count changes within 250 ms into one ItemsSource
                    // reset. The reset is applied on the main thread because the list view is a UI
                    // element.
                    ViewModel.Blogs
                             .WhenPropertyChanged(x => x.Count)
                             .Throttle(TimeSpan.FromMilliseconds(250))
                             .Select(x => x.Sender)
                             .ObserveOn(RxApp.MainThreadScheduler)
                             .Do(UpdateBlogsItemsSource)
                             .Subscribe()
                             .DisposeWith(disposable);

                    // Observable.Return emits a single value, so the category command runs once
                    // per activation.
                    Observable.Return(Unit.Default)
                              .InvokeCommand(ViewModel.GetBlogCategories);
                });
        }

        private void UpdateBlogsItemsSource(ReadOnlyObservableCollection<NewsItemViewModel> blogs)
        {
            NewsListView.ItemsSource = blogs;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // If the main page is not a NavigationPage, the view model is left undisposed.
            if (!(Application.Current.MainPage is NavigationPage currentNavigationPage))
            {
                return;
            }

            // While a detail article view is the current page, the view model is kept alive.
            if (currentNavigationPage.CurrentPage is DetailArticleView)
            {
                return;
            }

            ViewModel.Dispose();
        }
    }
}

/*
 * Presents a paged list of testimonies. GetTestimonies resets to page one and asks the service for
 * it, while LoadMoreTestimonies asks for the next page. Neither command's result is used here: the
 * visible list comes from the service's Testimonies change set, which is wrapped into item view
 * models and bound on the main thread while the view is active. Command failures are logged, and a
 * failure while the counter reads 1 is also raised through the LoadingDataFailed interaction.
 * Picking a testimony clears the selection and opens its YouTube link in the external browser when
 * that link is well formed.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;

using DynamicData;
using DynamicData.Binding;

using QuabeDex.Services.Articles;
using QuabeDex.ViewCells;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using RxNavigation;

using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using Splat;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuabeDex.Modules.Information
{
    public class ListTestimoniesViewModel : BaseViewModel
    {
        /// <summary>
        /// Page size sent with every request, both for the first page and for later pages.
        /// </summary>
        private const int PerPage = 10;

        /// <summary>
        /// Shared page counter, reset by GetTestimonies, advanced by LoadMoreTestimonies and read
        /// by the GetTestimonies error handler.
        /// </summary>
        private int _CurrentPage = 1;
        private readonly ITestimonyService _TestimonyService;

        public ListTestimoniesViewModel(
            ITestimonyService testimonyService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, "List Testimony")
        {
            // Without an injected service, the instance registered with the Splat locator is used.
            _TestimonyService = testimonyService ?? Locator.Current.GetService<ITestimonyService>();

            GetTestimonies = ReactiveCommand.CreateFromObservable(
                () =>
                {
                    _CurrentPage = 1;
                    return _TestimonyService.GetTestimonies(_CurrentPage, PerPage);
                });

            GetTestimonies.ThrownExceptions
                .SelectMany(ex =>
                {
                    this.Log().Write(ex, VmName + "/GetTestimonies", LogLevel.Error);

                    // Only while the counter reads 1 is the failure shown to the user; otherwise
                    // an AlertEventArgs is returned so the SelectMany still has an observable to
                    // merge.
                    if (_CurrentPage == 1)
                    {
                        return Interactions.LoadingDataFailed.Handle(ex);
                    }
                    return Observable.Return(new AlertEventArgs(true));
                })
                .Subscribe();

            LoadMoreTestimonies =
                ReactiveCommand.CreateFromObservable(() =>
                {
                    // The counter advances before the request and is rolled back if the
                    // request fails, so the next load asks for the failed page again.
                    _CurrentPage++;
                    return _TestimonyService.GetTestimonies(_CurrentPage, PerPage)
                        .Do(_ => { }, _ => _CurrentPage--);
                });

            LoadMoreTestimonies.ThrownExceptions
                .Subscribe(ex => this.Log().Write(ex, VmName + "/LoadMoreTestimonies", LogLevel.Error));

            this
                .WhenAnyValue(x => x.SelectedTestimony)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(x =>
                {
                    // Clearing the selection lets the same item be picked again, because
                    // WhenAnyValue only emits on a change and nulls are filtered out above.
                    Device.BeginInvokeOnMainThread(() => SelectedTestimony = null);

                    // A null or malformed URL skips the browser and emits Unit so the chain
                    // carries on.
                    if (x.Testimony.YoutubeUrl?.IsWellFormedOriginalString() ?? false)
                    {
                        return Browser.OpenAsync(x.Testimony.YoutubeUrl, BrowserLaunchMode.External)
                            .ToObservable();
                    }

                    return Observable.Return(Unit.Default);
                })
                .Subscribe();

            this.WhenActivated(
                disposable =>
                {
                    // Transform and DisposeMany run on the task pool, and DisposeMany disposes
                    // item view models whose source items are removed. Binding then moves to the
                    // main thread, where a change set larger than 25 is applied as a reset.
                    _TestimonyService.Testimonies
                        .Connect()
                        .ObserveOn(RxApp.TaskpoolScheduler)
                        .Transform(testimony => new TestimonyItemViewModel(testimony))
                        .DisposeMany()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Bind(out _Testimonies, 25)
                        .Subscribe()
                        .DisposeWith(disposable);

                    // CanLoadMore mirrors the service's flag, with repeated equal values dropped.
                    this
                        .WhenAnyValue(x => x._TestimonyService.CanLoadMore)
                        .DistinctUntilChanged()
                        .ToProperty(this, nameof(CanLoadMore), out _CanLoadMore)
                        .DisposeWith(disposable);
                });
        }

        public ReactiveCommand<Unit, Unit> GetTestimonies { get; }

        public ReactiveCommand<Unit, Unit> LoadMoreTestimonies { get; }

        /// <summary>
        /// Assigned by Bind on activation, so it is null until the view is first activated.
        /// </summary>
        private ReadOnlyObservableCollection<TestimonyItemViewModel> _Testimonies;
        public ReadOnlyObservableCollection<TestimonyItemViewModel> Testimonies => _Testimonies;

        [Reactive]
        public TestimonyItemViewModel SelectedTestimony { get; set; }

        private ObservableAsPropertyHelper<bool> _CanLoadMore;
        public bool CanLoadMore => _CanLoadMore.Value;
    }
}

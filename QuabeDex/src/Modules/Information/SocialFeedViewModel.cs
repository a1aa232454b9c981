/*
 * Shows a paged social media feed whose list of tweets comes from the service's shared Tweets
 * collection rather than from the commands' results. GetSocialMedia reloads from page 1 and
 * LoadMoreSocialMedia asks for the next page. Both commands share the page counter in
 * _CurrentPage. The bound Tweets collection and the CanLoadMore flag exist only after the view is
 * activated.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Collections.ObjectModel;
using Humanizer;
using DynamicData;
using DynamicData.Binding;
using Splat;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Lorvobex.ViewBaseModule;
using RxNavigation;
using Lorvobex.FirebaseAnalytic;
using QuabeDex.ViewCells;
using QuabeDex.Services.Aggregator;
using QuabeDex.Common;

namespace QuabeDex.Modules.Information
{
    public class SocialFeedViewModel : BaseViewModel
    {
        private readonly ISocialMediaService _SocialMediaService;

        /// <summary>
        /// One-based page number sent with each request.
        /// </summary>
        private int _CurrentPage = 1;

        private ReadOnlyObservableCollection<TweetItemViewModel> _Tweets;
        /// <summary>
        /// Assigned only inside WhenActivated, so CanLoadMore has no backing value before the first
        /// activation.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _CanLoadMore;

        public SocialFeedViewModel(
            ISocialMediaService socialMediaService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(viewStackService, firebaseAnalyticService, "Social Feed")
        {
            _SocialMediaService = socialMediaService ?? Locator.Current.GetService<ISocialMediaService>();

            GetSocialMedia = ReactiveCommand.CreateFromObservable(() =>
            {
                // Resetting here lets a later load-more carry on from the start: after two
                // load-mores the counter is 3, a refresh sets it to 1, and the next load-more asks
                // for page 2.
                _CurrentPage = 1;
                return _SocialMediaService.GetAggregatorSocialMedia(_CurrentPage, Constant.ITEMS_PER_PAGE);
            });

            // Failures are logged and forwarded to the shared LoadingDataFailed interaction so a
            // registered view handler can report them; SelectMany waits for that handler's answer.
            GetSocialMedia.ThrownExceptions
                .SelectMany(x =>
                {
                    this.Log().Error(x);
                    return Interactions.LoadingDataFailed.Handle(x);
                })
                .Subscribe();


            LoadMoreSocialMedia = ReactiveCommand.CreateFromObservable(() =>
            {
                // Incremented before the request and stepped back if it fails, so the next attempt
                // asks for the same page again.
                _CurrentPage++;
                return _SocialMediaService.GetAggregatorSocialMedia(_CurrentPage, Constant.ITEMS_PER_PAGE)
                    .Do(_ => { }, _ => _CurrentPage--);
            });

            // Load-more failures are only logged, with no alert to the user.
            LoadMoreSocialMedia.ThrownExceptions
                .Subscribe(v => { this.Log().Error(v); });

            this.WhenActivated((CompositeDisposable disposable) =>
            {
                // Item view models are built on the task pool, and DisposeMany disposes each one
                // when it leaves the list. The change set is bound on the main thread because the
                // UI reads the collection; the subscription ends with the activation.
                _SocialMediaService.Tweets
                    .Connect()
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .Transform(v => new TweetItemViewModel(v))
                    .DisposeMany()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _Tweets)
                    .Subscribe()
                    .DisposeWith(disposable);

                // DistinctUntilChanged raises CanLoadMore only when the service's flag actually
                // flips.
                this.WhenAnyValue(x => x._SocialMediaService.CanLoadMore)
                    .DistinctUntilChanged()
                    .ToProperty(this, nameof(CanLoadMore), out _CanLoadMore)
                    .DisposeWith(disposable);

            });

        }


        public ReactiveCommand<Unit, Unit> GetSocialMedia { get; }
        public ReactiveCommand<Unit, Unit> LoadMoreSocialMedia { get; }

        public ReadOnlyObservableCollection<TweetItemViewModel> Tweets => _Tweets;
        public bool CanLoadMore => _CanLoadMore.Value;
    }
}

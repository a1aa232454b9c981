/*
 * Drives the home screen: a greeting name with loyalty points, a header image chosen by time of
 * day, four bound lists (banners, news, blogs, patient stories) and a set of navigation commands.
 * Each activation runs GetUserName, and its result triggers GetHeaders, whose result triggers the
 * combined article load, so the three loads always run in that order. Regaining internet access
 * reruns only the article load. List items come from DynamicData caches held by the services; they
 * are turned into item view models on the task pool and bound on the main thread. Most load
 * commands log their errors and pass them to the LoadingDataFailed interaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DynamicData;
using QuabeDex.Commons;
using QuabeDex.Common.Enums;
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Data.Models.Aggregator;
using QuabeDex.Modules.Account;
using QuabeDex.Modules.Doctor;
using QuabeDex.Modules.Hospitals;
using QuabeDex.Modules.Information;
using QuabeDex.Modules.BelbelorService;
using QuabeDex.Modules.Popup;
using QuabeDex.Modules.Test;
using QuabeDex.Resx;
using QuabeDex.Services.Aggregator;
using QuabeDex.Services.Articles;
using QuabeDex.Services.Profiles;
using QuabeDex.Services.WebView;
using QuabeDex.ViewCells;
using ReactiveUI;
using Lorvobex.Common.Helpers;
using RxNavigation;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Lorvobex.FirebaseAnalytic;
using ReactiveUI.Fody.Helpers;
using Lorvobex.ViewBaseModule;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace QuabeDex.Modules.Menu
{
    public class HomeViewModel : BaseViewModel
    {
        #region Constant
        /// <summary>
        /// Page size for news, blogs and testimonies, each of which is requested as page 1 with
        /// this count.
        /// </summary>
        private const int MAX_ARTICLE_PER_LIST = 6;

        #endregion

        #region Injected Services
        private readonly IHomeService _HomeService;
        private readonly IBannerService _BannerService;
        private readonly IBlogService _BlogService;
        private readonly ITestimonyService _TestimonyService;
        private readonly INewsService _NewsService;
        private readonly IProfileService _ProfileService;
        private readonly ISettings _Settings;
        private readonly IOpenWebView _OpenWebView;

        private readonly IPopupViewStackService _PopupViewStackService;

        #endregion

        #region Instance variable
        [Reactive] public string FirstName { get; private set; }
        [Reactive] public int LoyaltyPoint { get; set; }

        private bool _IsLogin;
        /// <summary>
        /// Cleared by GoToInbox, and on activation when the user is logged out;
        /// ShowNotificationBell can only set it to true.
        /// </summary>
        [Reactive] public bool IsNotificationBellVisible { get; set; }
        /// <summary>
        /// Read by the GetHeaders mapping at the moment headers arrive, so SetCurrentTime has to
        /// run before that for the banner to match the time of day.
        /// </summary>
        public WeatherTime CurrentTime { get; private set; }
        /// <summary>
        /// Becomes true the first time SetCurrentTime runs and is never reset here.
        /// </summary>
        public bool IsWeatherTimeInitialized { get; private set; }


        #endregion

        #region Binding variable

        public ReactiveCommand<Unit, Unit> GotoVisionTest { get; }
        public ReactiveCommand<Unit, Unit> GoToBelbelorInsurance { get; }
        public ReactiveCommand<Unit, Unit> GoToListPromo { get; }
        public ReactiveCommand<Unit, Unit> ScanQrCode { get; }
        public ReactiveCommand<Unit, Unit> GoToDoctors {get;}
        public ReactiveCommand<Unit, Unit> GoToBelbelorLocation {get;}
        public ReactiveCommand<Unit, Unit> GoToBelbelorService {get;}
        public ReactiveCommand<Unit, Unit> GoToBelbelorInformation {get;}
        public ReactiveCommand<Unit, Unit> GoToInbox {get;}



        public ReactiveCommand<Unit, IEnumerable<HeaderBanner>> GetHeaders {get;}
        public ReactiveCommand<Unit, Unit> GetNews {get;}
        public ReactiveCommand<Unit, Unit> GetBlogs {get;}
        public ReactiveCommand<Unit, Unit> GetTestimonies {get;}
        public ReactiveCommand<Unit, Unit> GetBanners {get;}
        public ReactiveCommand<Unit, Unit> GoToBlogs {get;}
        /// <summary>
        /// Emits the first word of the full name with the current point total, or the guest title
        /// and 0 when logged out.
        /// </summary>
        public ReactiveCommand<Unit, (string, int)> GetUserName { get; }
        public ReactiveCommand<Unit, bool> ShowNotificationBell { get; }
        public ReactiveCommand<Unit, Unit> GoTeleophAppointment {get;}
        public ReactiveCommand<Unit, Unit> GoBelbelorPoint {get;}

        private ReadOnlyObservableCollection<BannerItemViewModel> _Banners;
        public ReadOnlyObservableCollection<BannerItemViewModel> Banners => _Banners;

        private ReadOnlyObservableCollection<HorizontalNewsItemViewModel> _News;
        public ReadOnlyObservableCollection<HorizontalNewsItemViewModel> News => _News;

        private ReadOnlyObservableCollection<HorizontalNewsItemViewModel> _Blogs;
        public ReadOnlyObservableCollection<HorizontalNewsItemViewModel> Blogs => _Blogs;

        private ReadOnlyObservableCollection<PatientStoryItemViewModel> _PatientStories;
        public ReadOnlyObservableCollection<PatientStoryItemViewModel> PatientStories => _PatientStories;
        /// <summary>
        /// Backed by the GetHeaders output through ToPropertyEx, so it changes only when header
        /// banners are fetched.
        /// </summary>
        [ObservableAsProperty] public ImageSource HeaderBannerSource { get; }

        #endregion

        #region Constructor
        /// <summary>
        /// Any argument left null is resolved from the Splat service locator, so callers can inject
        /// only the services they want to replace.
        /// </summary>
        public HomeViewModel(
            IHomeService homeService = null,
            IBannerService bannerService = null,
            INewsService newsService = null,
            ITestimonyService testimonyService = null,
            IBlogService blogService = null,
            IProfileService profileService = null,
            ISettings settings = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null,
            IOpenWebView openWebView = null,
            IPopupViewStackService popupViewStackService = null)
            : base(viewStackService, firebaseAnalyticService, "Home")
        {
            // Shows the guest title until GetUserName emits a real name.
            FirstName = AppResources.GUEST_TITLE_CAPS;
            _HomeService = homeService ?? Locator.Current.GetService<IHomeService>();
            _BannerService = bannerService ?? Locator.Current.GetService<IBannerService>();
            _NewsService = newsService ?? Locator.Current.GetService<INewsService>();
            _TestimonyService = testimonyService ?? Locator.Current.GetService<ITestimonyService>();
            _BlogService = blogService ?? Locator.Current.GetService<IBlogService>();
            _ProfileService = profileService ?? Locator.Current.GetService<IProfileService>();
            _Settings = settings ?? Locator.Current.GetService<ISettings>();
            _OpenWebView = openWebView ?? Locator.Current.GetService<IOpenWebView>();
            _PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();

            // Private command that is invoked only when the profile-completion popup is confirmed.
            var goEditProfile = ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(new EditProfileViewModel()));
            goEditProfile.ThrownExceptions.Do(ex =>
            {
                Splat.LogHost.Log(this).Write(ex, $"{VmName}/goEditProfile", LogLevel.Error);
            }).Subscribe();

            // One confirmation popup is built here and reused every time GoTeleophAppointment
            // shows it; only a yes answer reaches goEditProfile, and a cancel does nothing.
            var completeUserProfileConfirmation = new ConfirmationViewModel(AppResources.FILL_KTP_REQUEST, AppResources.FILL_KTP_DESCRIPTION, AppResources.YES_ALL_CAPS, AppResources.CANCEL_ALL_CAPS, true);
            completeUserProfileConfirmation.ConfirmationClicked.Where(x => x.IsYes).Select(_ => Unit.Default).InvokeCommand(goEditProfile);

            // The command's result is Unit; the fetched items reach News through the service's
            // News cache, which is subscribed to further down.
            GetNews = ReactiveCommand.CreateFromObservable(() => _NewsService.GetNews(1, MAX_ARTICLE_PER_LIST));
            // Errors are logged, then SelectMany hands each one to the LoadingDataFailed
            // interaction and waits for its handler. The same pattern is used for blogs,
            // testimonies, headers and banners.
            GetNews.ThrownExceptions
                .Do(ex => Splat.LogHost.Log(this).Write(ex, "HomeViewModel/GetNews", LogLevel.Error))
                .SelectMany(ex => Interactions.LoadingDataFailed.Handle(ex))
                .Subscribe();

            GetBlogs = ReactiveCommand.CreateFromObservable(() => _BlogService.GetBlog(1, MAX_ARTICLE_PER_LIST));
            GetBlogs.ThrownExceptions
                .Do(ex => Splat.LogHost.Log(this).Write(ex, "HomeViewModel/GetBlogs", LogLevel.Error))
                .SelectMany(ex => Interactions.LoadingDataFailed.Handle(ex))
                .Subscribe();
			
            GetTestimonies = ReactiveCommand.CreateFromObservable(() => _TestimonyService.GetTestimonies(1, MAX_ARTICLE_PER_LIST));
            GetTestimonies.ThrownExceptions
                .Do(ex => Splat.LogHost.Log(this).Write(ex, "HomeViewModel/GetTestimonies", LogLevel.Error))
                .SelectMany(ex => Interactions.LoadingDataFailed.Handle(ex))
                .Subscribe();
			
            GotoVisionTest = ReactiveCommand.CreateFromObservable<Unit, Unit>((arg) =>
                ViewStackService.PushPage(new VisionTestViewModel()));

            GoToListPromo = ReactiveCommand.CreateFromObservable(() =>
                ViewStackService.PushPage(new ListPromoViewModel()));

            // A logged-in user goes through a camera permission check first; a refusal throws
            // inside CheckCameraPermission, so the scan page is never pushed and the error reaches
            // ThrownExceptions below. A guest gets the login modal instead.
            ScanQrCode = ReactiveCommand.CreateFromObservable(() =>
                _Settings.IsLogin
                    ? CheckCameraPermission().ToObservable().SelectMany(x => ViewStackService.PushPage(new ScanQrViewModel()))
                    : ViewStackService.PushModal(new LoginViewModel()));
            ScanQrCode.ThrownExceptions
                .Do(ex =>  {Splat.LogHost.Log(this).Error(ex, $"{VmName}/ScanQrCode");})
                .SelectMany(ex => Interactions.LoadingDataFailed.Handle(ex))
                .Subscribe();
            
            GoToBelbelorInsurance = ReactiveCommand.CreateFromObservable(() =>
                ViewStackService.PushPage(new InsuranceViewModel()));

            GoToDoctors = ReactiveCommand.CreateFromObservable(() =>
                    ViewStackService.PushPage(new DoctorsViewModel()));
            
            GoToBelbelorLocation = ReactiveCommand.CreateFromObservable(() =>
                    ViewStackService.PushPage(new BelbelorLocationViewModel()));

            GoToBelbelorService = ReactiveCommand.CreateFromObservable(() =>
                    ViewStackService.PushPage(new BelbelorServicesViewModel()));

            GoToBelbelorInformation = ReactiveCommand.CreateFromObservable(() =>
                    ViewStackService.PushPage(new MenuInformationViewModel()));

            // Feeds both HeaderBannerSource and, once it has a result, the article load.
            GetHeaders = ReactiveCommand.CreateFromObservable<Unit, IEnumerable<HeaderBanner>>((arg) => _HomeService.GetHeaderBanner());
            
            GetHeaders
                .Select(banners =>
                {
                    // Titles are matched exactly and case-sensitively. For example, with
                    // CurrentTime at Noon and no banner titled "noon", the local name
                    // "bannersiang" is used. Any other WeatherTime value falls to the last arm.
                    var source = CurrentTime switch
                    {
                        WeatherTime.Morning => banners.FirstOrDefault(x => x.Title == "morning")?.Image ?? "bannerpagi",
                        WeatherTime.Noon => banners.FirstOrDefault(x => x.Title == "noon")?.Image ?? "bannersiang",
                        WeatherTime.Night => banners.FirstOrDefault(x => x.Title == "night")?.Image ?? "bannermalam",
                        _ => "bannersiang"
                    };

                    // An absolute URI string is loaded remotely; anything else, including the
                    // fallback names above, is treated as a bundled image file.
                    return Uri.IsWellFormedUriString(source, UriKind.Absolute)
                        ? ImageSource.FromUri(new Uri(source))
                        : ImageSource.FromFile(source);
                })
                .ToPropertyEx(this, x => x.HeaderBannerSource);

            GetHeaders.ThrownExceptions
                .Do(ex => Splat.LogHost.Log(this).Write(ex, "HomeViewModel/GetHeaders", LogLevel.Error))
                .SelectMany(ex => Interactions.LoadingDataFailed.Handle(ex))
                .Subscribe();
                
            GetBanners = ReactiveCommand.CreateFromObservable(() => _BannerService.GetBanners(1));
            GetBanners.ThrownExceptions
                .Do(ex => Splat.LogHost.Log(this).Write(ex, "HomeViewModel/GetBanners", LogLevel.Error))
                .SelectMany(ex => Interactions.LoadingDataFailed.Handle(ex))
                .Subscribe();

            // Switches tabs instead of pushing a page. The switch happens only when the main page
            // is a NavigationPage showing a TabMenuView; otherwise only the bell is hidden. If
            // there is no InboxView child, FirstOrDefault yields null.
            GoToInbox = ReactiveCommand.Create(() =>
            {
                IsNotificationBellVisible = false;
                if(Application.Current.MainPage is NavigationPage navigationPage)
                {
                    if(navigationPage.CurrentPage is TabMenuView tabMenuView)
                    {
                        tabMenuView.CurrentPage =
                            tabMenuView.Children.FirstOrDefault(x => x is InboxView);
                    }
                }
            });

            GoToBlogs = ReactiveCommand.CreateFromObservable(() =>
                ViewStackService.PushPage(new ListBlogViewModel()));

            // get user name
            GetUserName = ReactiveCommand.CreateFromObservable(() =>
            _Settings.IsLogin
                ? _ProfileService.GetMyFullProfileFromPatientLoyalty(false)
                    .Select(x => (StringHelper.ToFirstWordName(x.FullName), x.TotalPointNow))
                : Observable.Return((AppResources.GUEST_TITLE_CAPS, 0)));
            // Errors are only logged, so FirstName and LoyaltyPoint keep their previous values.
            // Because a failed run emits nothing, GetHeaders and the article load are also not
            // triggered for that activation.
            GetUserName.ThrownExceptions
                .Do(ex => Splat.LogHost.Log(this).Error(ex, $"{VmName}/GetUserName"))
                .Subscribe();

            // Both values come from one tuple, so the name and the points always update together.
            GetUserName.Subscribe(x =>
            {
                FirstName = x.Item1;
                LoyaltyPoint = x.Item2;
            });

            // show notification bell
            ShowNotificationBell = ReactiveCommand.Create(() => _Settings.IsLogin);
            ShowNotificationBell.ThrownExceptions.Do(ex => Splat.LogHost.Log(this).Error(ex, $"{VmName}/ShowNotificationBell")).Subscribe();
            // Records the login state on every run, but only true values reach the bell; a false
            // result never hides it here.
            ShowNotificationBell.Do(x =>
            {
                _IsLogin = x;
            }).Where(x => x).Subscribe(x =>
            {
                IsNotificationBellVisible = x;
            });
            
            // A failed profile load becomes null, which skips the popup and opens the video
            // consultation. A loaded patient with an empty KtpPicture gets the profile-completion
            // popup instead.
            GoTeleophAppointment = ReactiveCommand.CreateFromObservable(() =>
                Observable.Catch<Patient, Exception>(_ProfileService.GetMyFullProfileFromPatient(true), ex => Observable.Return<Patient>(null))
                .SelectMany(patient =>
                    (patient != null && string.IsNullOrEmpty(patient.KtpPicture))
                    ? _PopupViewStackService.PushPopup(completeUserProfileConfirmation) : _OpenWebView.OpenVideoConsultation())
            );
            // Errors are logged and then swallowed; unlike the load commands, no failure dialog is
            // shown.
            GoTeleophAppointment.ThrownExceptions
                .Do(ex => Splat.LogHost.Log(this).Write(ex, $"{VmName}/GoTeleophAppointment", LogLevel.Error))
                .SelectMany(ex => Observable.Return(Unit.Default))
                .Subscribe();
                
            // A failed loyalty lookup is turned into null, and BelbelorPointViewModel is still opened
            // with that null. The ObserveOn moves the page push back to the main thread after the
            // service call.
            GoBelbelorPoint = ReactiveCommand.CreateFromObservable(() => 
                Observable.Catch<PatientLoyalty, Exception>(_ProfileService.GetMyFullProfileFromPatientLoyalty(true), ex => Observable.Return<PatientLoyalty>(null))
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(x => ViewStackService.PushPage(new BelbelorPointViewModel(x))));
            // Failures of the page push itself are only logged.
            GoBelbelorPoint.ThrownExceptions
                .Do(ex => Splat.LogHost.Log(this).Error(ex, $"{VmName}/GoBelbelorPoint"))
                .Subscribe();

            // Transform runs on the task pool, and DisposeMany disposes each item view model when
            // it leaves the cache. The second ObserveOn makes Bind update the UI-bound collection
            // on the main thread. The three lists below follow the same pipeline.
            _BannerService.Banners.Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Transform(banner => new BannerItemViewModel(banner.AppsImage))
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _Banners)
                .Subscribe();

            // Each card is a third of the screen width minus 13; a width of 390 gives 117.
            _NewsService.News.Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Transform(news => new HorizontalNewsItemViewModel(news, (AppProperties.ScreenWidth / 3) - 13, Color.White, AppResources.NEWS))
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _News)
                .Subscribe();

            // Same card width as news. The colour comes from the application resource "Blue", so
            // that key must exist when the first blog arrives.
            _BlogService.Blog.Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Transform(news => new HorizontalNewsItemViewModel(news, (AppProperties.ScreenWidth / 3) - 13, (Color)Application.Current.Resources["Blue"], AppResources.INFO_BLOG))
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _Blogs)
                .Subscribe();

            // A story card spans three news cards less 100; a width of 390 gives (130 - 13) * 3 -
            // 100 = 251.
            _TestimonyService.Testimonies.Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Transform(testimony => new PatientStoryItemViewModel(testimony, ((AppProperties.ScreenWidth / 3) - 13) * 3 - 100))
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _PatientStories)
                .Subscribe();

            // Runs all four loads together and completes when each of them has finished; it can
            // execute only while every child command can.
            var getAllArticles = ReactiveCommand.CreateCombined(new[]
            {
                GetBanners, GetNews, GetBlogs, GetTestimonies
            });
            // Subscribing marks combined failures as observed. Each child command already logs and
            // reports its own errors.
            getAllArticles.ThrownExceptions.Subscribe();

            // The chain order matters: headers wait for the user name, and the articles wait for
            // the headers, as in the overview.
            GetUserName.Select(_ => Unit.Default).InvokeCommand(GetHeaders);
            GetHeaders.Select(_ => Unit.Default).InvokeCommand(getAllArticles);

            // Runs on every activation. The connectivity subscription is tied to disposables, so
            // it lives only while the view is active.
            this.WhenActivated(disposables =>
            {
                // Hides a bell left over from a previous login once the user is logged out.
                if(!_Settings.IsLogin && IsNotificationBellVisible)
                {
                    IsNotificationBellVisible = false;
                }
                // Starts the name → headers → articles chain.
                Observable.Return(Unit.Default).InvokeCommand(GetUserName);


                // every connection changed
                Observable.FromEvent<EventHandler<ConnectivityChangedEventArgs>, ConnectivityChangedEventArgs>(
                    h => new EventHandler<ConnectivityChangedEventArgs>((s, e) => h(e)),
                    h => Connectivity.ConnectivityChanged += h,
                    h => Connectivity.ConnectivityChanged -= h)
                    .Where(x => x.NetworkAccess == NetworkAccess.Internet)
                    .Select(_ => Unit.Default)
                    .InvokeCommand(getAllArticles)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Asks the user only when the permission is not already granted. If it is still not
        /// granted after asking, it throws with the CANT_ACCESS_CAMERA_QR text, which ScanQrCode
        /// then reports through LoadingDataFailed.
        /// </summary>
        private async Task CheckCameraPermission()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (status != PermissionStatus.Granted)
            {
                // The request returns a status per permission, so the camera entry is read from
                // the result.
                status = (await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera }))[Permission.Camera];
            }

            if (status != PermissionStatus.Granted)
            {
                throw new Exception(AppResources.CANT_ACCESS_CAMERA_QR);
            }
        }
        #endregion

        #region Method
        
        /// <summary>
        /// Uses device local time. Lower bounds are inclusive and upper bounds exclusive: 04:00 to
        /// 09:59 is Morning and 10:00 to 17:29 is Noon. Everything else, such as 17:30 or 03:59, is
        /// Night. The new value affects the banner only on the next GetHeaders result.
        /// </summary>
        public void SetCurrentTime()
        {
            IsWeatherTimeInitialized = true;
            var time = DateTime.Now.TimeOfDay;
            if (time >= new TimeSpan(4, 0, 0) && time < new TimeSpan(10, 0, 0))
            {   
                CurrentTime = WeatherTime.Morning;
            }
            else if (time >= new TimeSpan(10, 0, 0) && time < new TimeSpan(17, 30, 0))
            {
                CurrentTime = WeatherTime.Noon;
            }
            else
            {
                CurrentTime = WeatherTime.Night;
            }
        }

        #endregion
    }
}

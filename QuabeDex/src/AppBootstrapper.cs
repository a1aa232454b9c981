/*
 * Sets up the app's services and views at start-up and creates its first page. Initialize prepares
 * Splat, a logger and the mode detector, and starts the Akavache cache under a fixed application
 * name. It then fills Splat's global locator with service factories and view-for-view-model
 * factories, and invalidates the local-machine cache. CreateMainView builds the navigation page,
 * registers the view stack service that wraps it, and pushes the tab menu as the first page.
 * Initialize has to run before CreateMainView, because the main view finds its pages through the
 * view registrations that Initialize adds.
 */
using System;
using Akavache;
using QuabeDex.Commons;
using QuabeDex.Common;
using QuabeDex.Modules.Account;
using QuabeDex.Modules.Appointments;
using QuabeDex.Modules.Doctor;
using QuabeDex.Modules.Hospitals;
using QuabeDex.Modules.BelbelorService;
using QuabeDex.Modules.Information;
using QuabeDex.Modules.Menu;
using QuabeDex.Modules.Popup;
using QuabeDex.Modules.Settings;
using QuabeDex.Modules.Test;
using QuabeDex.Modules.Test.AmslerGrid;
using QuabeDex.Modules.Test.Astigmatism;
using QuabeDex.Modules.Test.ColorBlind;
using QuabeDex.Modules.Test.DuoChrome;
using QuabeDex.Modules.Test.Presbyopia;
using QuabeDex.Modules.Test.VisualAcuity;
using QuabeDex.Services.Aggregator;
using QuabeDex.Services.Appointments;
using QuabeDex.Services.Articles;
using QuabeDex.Services.Doctors;
using QuabeDex.Services.Faqs;
using QuabeDex.Services.Hospitals;
using QuabeDex.Services.Inboxes;
using QuabeDex.Services.Informations;
using QuabeDex.Services.Loyalties;
using QuabeDex.Services.Profiles;
using QuabeDex.Services.PushNotifications;
using QuabeDex.Services.QrCodes;
using QuabeDex.Services.WebView;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.AuthenticationViewModule;
using Lorvobex.Configuration;
using Lorvobex.Language;
using Lorvobex.ServiceBaseModule;
using ReactiveUI;
using RxNavigation;
using RxNavigation.XamForms;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using Xamarin.Forms;

namespace QuabeDex
{
    /// <summary>
    /// Holds no instance state. Everything it sets up goes into Locator.CurrentMutable or the
    /// static BlobCache, so its effects are global for the process.
    /// </summary>
    public static class AppBootstrapper
    {
        /// <summary>
        /// Read once, when the class is first used. The environment variable wins when it is set,
        /// and otherwise the fixed default is used. Every API client registered below captures this
        /// value, so changing the variable after start-up has no effect.
        /// </summary>
        private static readonly string ApiBaseUrl = System.Environment.GetEnvironmentVariable("QUABEDEX_API_URL") ?? "https://trans-api.eyeclinic.example/api";

        /// <summary>
        /// The order of steps matters. The cache name is set before the cache is touched, and
        /// services and views are registered before anything resolves them. Calling this again
        /// repeats every registration; Splat's GetService returns the most recent registration for
        /// a type, so a second call replaces factories instead of failing.
        /// </summary>
        public static void Initialize()
        {
            // Installs Splat's own default services in the mutable locator before the app adds its
            // registrations on top of them.
            Locator.CurrentMutable.InitializeSplat();
            // Log your AppCenter stuff to this interface
            Locator.CurrentMutable.RegisterConstant(new AppCenterLogger(), typeof(ILogger));
            // The mode detector determines if you are running in a unit test or in app mode
            ModeDetector.OverrideModeDetector(new SplatModeDetector());

            // Sets Akavache's application name, which decides where its cache storage lives. This
            // has to happen before EnsureInitialized and before any BlobCache property is read.
            Akavache.Registrations.Start("BELBELOR");
            // Makes the cache ready now, so BlobCache.LocalMachine can be used by the invalidate
            // call at the end of this method.
            BlobCache.EnsureInitialized();
            
            // Services are registered before views, but both only store factories, so nothing is
            // constructed until the first resolve.
            RegisterServices();
            RegisterViews();

            // Runs on every start-up, after registration, and targets only the LocalMachine cache;
            // the other BlobCache caches are not touched here. The call returns an observable, and
            // nothing in this method waits on it.
            BlobCache.LocalMachine.InvalidateAll();
        }

        /// <summary>
        /// Maps each service interface to a factory. Register builds a new instance on every
        /// resolve, so those instances are not shared between callers. RegisterLazySingleton builds
        /// one instance on the first resolve and returns that same instance afterwards.
        /// </summary>
        private static void RegisterServices()
        {
            // One shared popup stack for the whole app, so every caller pushes and pops popups on
            // the same stack.
            Locator.CurrentMutable.RegisterLazySingleton<IPopupViewStackService>(() => new PopupViewStackService());
            // Built fresh on each resolve, unlike the popup stack above.
            Locator.CurrentMutable.Register<IPushNotificationService>(() => new PushNotificationService());
            
            Locator.CurrentMutable.Register<IAuthenticationService>(() => new Lorvobex.AuthenticationService.Services.AuthenticationService());
            
            // Each API client gets the same base URL and the common Constant.ApiTimeout, and a new
            // ApiService is built per resolve.
            Locator.CurrentMutable.Register<IApiService<IAuthenticationApi>>(() => new ApiService<IAuthenticationApi>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IDoctorsAPI>>(() => new ApiService<IDoctorsAPI>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IHospitalsAPI>>(() => new ApiService<IHospitalsAPI>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IArticlesAPI>>(() => new ApiService<IArticlesAPI>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IProfileAPI>>(() => new ApiService<IProfileAPI>(ApiBaseUrl, Constant.ApiTimeout));
            // The appointment API is the one exception to the shared timeout. Calls through it may
            // run for up to 15 minutes before they time out.
            Locator.CurrentMutable.Register<IApiService<IAppointmentAPI>>(() => new ApiService<IAppointmentAPI>(ApiBaseUrl, TimeSpan.FromMinutes(15)));
            Locator.CurrentMutable.Register<IApiService<IFaqApi>>(() => new ApiService<IFaqApi>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IHomeApi>>(() => new ApiService<IHomeApi>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<ISocialMediaApi>>(() => new ApiService<ISocialMediaApi>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IInformationApi>>(() => new ApiService<IInformationApi>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IInformationApi>>(() => new ApiService<IInformationApi>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IQrCodeApi>>(() => new ApiService<IQrCodeApi>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IInboxApi>>(() => new ApiService<IInboxApi>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<IPushNotificationApi>>(() => new ApiService<IPushNotificationApi>(ApiBaseUrl, Constant.ApiTimeout));
            Locator.CurrentMutable.Register<IApiService<ILoyaltyApi>>(() => new ApiService<ILoyaltyApi>(ApiBaseUrl, Constant.ApiTimeout));

            // These infrastructure services are lazy singletons, so HTTP, language, configuration
            // and settings state is shared by every consumer.
            Locator.CurrentMutable.RegisterLazySingleton<IHttpHelper>(() => new HttpHelper());
            Locator.CurrentMutable.RegisterLazySingleton<ILanguageService>(() => new LanguageService());
            Locator.CurrentMutable.RegisterLazySingleton<IConfigurationService>(() => new ConfigurationService());
            Locator.CurrentMutable.RegisterLazySingleton<ISettings>(() => new Settings());

            // BannerService is the only content service in this group kept as a singleton. The
            // promo, survey, news, blog, testimony, facility and event services below are rebuilt
            // on each resolve.
            Locator.CurrentMutable.RegisterLazySingleton<IBannerService>(() => new BannerService());
            Locator.CurrentMutable.Register<IPromosService>(() => new PromosService());
            Locator.CurrentMutable.Register<IPromoService>(() => new PromoService());
            Locator.CurrentMutable.Register<ISurveyService>(() => new SurveyService());
            Locator.CurrentMutable.Register<INewsService>(() => new NewsService());
            Locator.CurrentMutable.Register<IBlogService>(() => new BlogService());
            Locator.CurrentMutable.Register<ITestimonyService>(() => new TestimonyService());
            Locator.CurrentMutable.Register<IHospitalFacilitiesService>(() => new HospitalFacilitiesService());
            Locator.CurrentMutable.Register<IEventService>(() => new EventService());
            
            // Like the other domain services, these are per-resolve, so each view model that
            // resolves one gets its own instance.
            Locator.CurrentMutable.Register<IDoctorsService>(() => new DoctorsService());
            Locator.CurrentMutable.Register<IDoctorsAppointmentService>(() => new DoctorsAppointmentService());
            Locator.CurrentMutable.Register<IDoctorService>(() => new DoctorService());
            Locator.CurrentMutable.Register<ISpecialityService>(() => new SpecialityService());

            Locator.CurrentMutable.Register<IHospitalsService>(() => new HospitalsService());
            Locator.CurrentMutable.Register<IHospitalService>(() => new HospitalService());

            Locator.CurrentMutable.Register<IProfileService>(() => new ProfileService());
            Locator.CurrentMutable.Register<IPatientService>(() => new PatientService());

            Locator.CurrentMutable.Register<IMyAppointmentService>(() => new MyAppointmentService());
            Locator.CurrentMutable.Register<IMyAppointmentHistoryService>(() => new MyAppointmentsHistoryService());
            Locator.CurrentMutable.Register<IMakeAppointmentService>(() => new MakeAppointmentService());
            Locator.CurrentMutable.Register<IAppointmentService>(() => new AppointmentService());

            Locator.CurrentMutable.Register<IFaqService>(() => new FaqService());

            Locator.CurrentMutable.Register<IHomeService>(() => new HomeService());
            Locator.CurrentMutable.Register<ISocialMediaService>(() => new SocialMediaService());

            Locator.CurrentMutable.Register<IInformationService>(() => new InformationService());
            Locator.CurrentMutable.Register<IContactUsService>(() => new ContactUsService());

            Locator.CurrentMutable.Register<IBlogCategoryService>(() => new BlogCategoryService());

            Locator.CurrentMutable.Register<IQrCodeService>(() => new QrCodeService());

            Locator.CurrentMutable.Register<IInboxService>(() => new InboxService());

            Locator.CurrentMutable.Register<IOpenWebView>(() => new OpenWebView());

            Locator.CurrentMutable.Register<ILoyaltyService>(() => new LoyaltyService());
        }

        /// <summary>
        /// Maps each view model type to a factory for its page. The view locator passed to MainView
        /// uses these registrations to turn a pushed view model into a page. Every mapping here
        /// uses Register, so each navigation gets a new page instance.
        /// </summary>
        private static void RegisterViews()
        {
            // Runs the authentication view module's own setup first. If that setup registers a
            // view for a view model that is also registered below, the registration here comes
            // later and is the one Splat returns.
            AuthenticationViewModule.Initialize();

            Locator.CurrentMutable.Register<IViewFor<LoginViewModel>>(() => new LoginView());
            Locator.CurrentMutable.Register<IViewFor<ForgotPasswordViewModel>>(() => new ForgotPasswordView());
            Locator.CurrentMutable.Register<IViewFor<RegisterViewModel>>(() => new RegisterView());
            Locator.CurrentMutable.Register<IViewFor<PatientsViewModel>>(() => new PatientsView());
            Locator.CurrentMutable.Register<IViewFor<EditProfileViewModel>>(() => new EditProfileView());
            Locator.CurrentMutable.Register<IViewFor<EditPatientViewModel>>(() => new EditPatientView());
            // Popup views are registered the same way as full pages. Only the view type differs,
            // and the locator does not distinguish between them.
            Locator.CurrentMutable.Register<IViewFor<CheckMRCodeViewModel>>(() => new CheckMRCodePopupView());
            Locator.CurrentMutable.Register<IViewFor<AddPatientViewModel>>(() => new AddPatientView());
            Locator.CurrentMutable.Register<IViewFor<ChangePasswordViewModel>>(() => new ChangePasswordView());
            Locator.CurrentMutable.Register<IViewFor<BelbelorPointViewModel>>(() => new BelbelorPointView());
            Locator.CurrentMutable.Register<IViewFor<PatientCardViewModel>>(() => new PatientCardView());
            Locator.CurrentMutable.Register<IViewFor<MyQrCodeViewModel>>(() => new MyQrCodeView());

            Locator.CurrentMutable.Register<IViewFor<AddAppointmentViewModel>>(() => new AddAppointmentView());
            Locator.CurrentMutable.Register<IViewFor<EditAppointmentViewModel>>(() => new EditAppointmentView());
            Locator.CurrentMutable.Register<IViewFor<FindDoctorForAppointmentViewModel>>(() => new FindDoctorForAppointmentView());
            Locator.CurrentMutable.Register<IViewFor<DetailAppointmentViewModel>>(() => new DetailAppointmentView());
            Locator.CurrentMutable.Register<IViewFor<DetailAppoinmentSeePatientViewModel>>(() => new DetailAppointmentSeePatientPopupView());
            Locator.CurrentMutable.Register<IViewFor<AppointmentHistoryViewModel>>(() => new AppointmentHistoryView());
            Locator.CurrentMutable.Register<IViewFor<CancelAppointmentReasonViewModel>>(() => new CancelAppointmentReasonPopupView());
            Locator.CurrentMutable.Register<IViewFor<GiveRatingViewModel>>(() => new GiveRatingView());

            // TabMenuViewModel is the root that CreateMainView pushes. Its view must stay
            // registered, or the first navigation cannot resolve a page.
            Locator.CurrentMutable.Register<IViewFor<TabMenuViewModel>>(() => new TabMenuView());
            Locator.CurrentMutable.Register<IViewFor<HomeViewModel>>(() => new HomeView());
            Locator.CurrentMutable.Register<IViewFor<InboxViewModel>>(() => new InboxView());
            Locator.CurrentMutable.Register<IViewFor<AppointmentViewModel>>(() => new AppointmentView());
            Locator.CurrentMutable.Register<IViewFor<ContactUsViewModel>>(() => new ContactUsView());
            Locator.CurrentMutable.Register<IViewFor<ProfileViewModel>>(() => new ProfileView());

            // Each vision test is registered as a pair, a test view and a matching answer view,
            // each with its own view model type. The locator looks pages up by view model type, so
            // each pair needs two distinct types.
            Locator.CurrentMutable.Register<IViewFor<VisionTestViewModel>>(() => new VisionTestView());
            Locator.CurrentMutable.Register<IViewFor<DescriptionTestViewModel>>(() => new DescriptionTestView());
            Locator.CurrentMutable.Register<IViewFor<VisualAcuityTestViewModel>>(() => new VisualAcuityTestView());
            Locator.CurrentMutable.Register<IViewFor<VisualAcuityAnswerTestViewModel>>(() => new VisualAcuityAnswerTestView());
            Locator.CurrentMutable.Register<IViewFor<AstigmatismTestViewModel>>(() => new AstigmatismTestView());
            Locator.CurrentMutable.Register<IViewFor<AstigmatismAnswerTestViewModel>>(() => new AstigmatismAnswerTestView());
            Locator.CurrentMutable.Register<IViewFor<PresbyopiaTestViewModel>>(() => new PresbyopiaTestView());
            Locator.CurrentMutable.Register<IViewFor<PresbyopiaAnswerTestViewModel>>(() => new PresbyopiaAnswerTestView());
            Locator.CurrentMutable.Register<IViewFor<DuoChromeTestViewModel>>(() => new DuoChromeTestView());
            Locator.CurrentMutable.Register<IViewFor<DuoChromeAnswerTestViewModel>>(() => new DuoChromeAnswerTestView());
            Locator.CurrentMutable.Register<IViewFor<ColorBlindTestViewModel>>(() => new ColorBlindTestView());
            Locator.CurrentMutable.Register<IViewFor<ColorBlindAnswerTestViewModel>>(() => new ColorBlindAnswerTestView());
            Locator.CurrentMutable.Register<IViewFor<AmslerGridTestViewModel>>(() => new AmslerGridTestView());
            Locator.CurrentMutable.Register<IViewFor<AmslerGridAnswerTestViewModel>>(() => new AmslerGridAnswerTestView());
            Locator.CurrentMutable.Register<IViewFor<ResultTestViewModel>>(() => new ResultTestView());

            Locator.CurrentMutable.Register<IViewFor<MenuInformationViewModel>>(() => new MenuInformationView());
            Locator.CurrentMutable.Register<IViewFor<AboutUsViewModel>>(() => new AboutUsView());
            Locator.CurrentMutable.Register<IViewFor<ListArticleViewModel>>(() => new ListArticleView());
            Locator.CurrentMutable.Register<IViewFor<ListHospitalFacilityViewModel>>(() => new ListHospitalFacilityView());
            Locator.CurrentMutable.Register<IViewFor<ListTestimoniesViewModel>>(() => new ListTestimoniesView());
            Locator.CurrentMutable.Register<IViewFor<DetailArticleViewModel>>(() => new DetailArticleView());
            Locator.CurrentMutable.Register<IViewFor<DetailPromoViewModel>>(() => new DetailPromoView());
            Locator.CurrentMutable.Register<IViewFor<DetailVoucherViewModel>>(() => new DetailVoucherView());
            Locator.CurrentMutable.Register<IViewFor<ListPromoViewModel>>(() => new ListPromoView());
            Locator.CurrentMutable.Register<IViewFor<ListMagazineViewModel>>(() => new ListMagazineView());
            Locator.CurrentMutable.Register<IViewFor<FaqViewModel>>(() => new FaqView());
            Locator.CurrentMutable.Register<IViewFor<SettingViewModel>>(() => new SettingView());
            Locator.CurrentMutable.Register<IViewFor<SocialFeedViewModel>>(() => new SocialFeedView());
            Locator.CurrentMutable.Register<IViewFor<WhyBelbelorViewModel>>(() => new WhyBelbelorView());
            Locator.CurrentMutable.Register<IViewFor<TermsAndConditionsViewModel>>(() => new TermsAndConditionsView());
            Locator.CurrentMutable.Register<IViewFor<DetailEventViewModel>>(() => new DetailEventView());
            Locator.CurrentMutable.Register<IViewFor<ListBlogViewModel>>(() => new ListBlogView());
            // The scan page and its result page each have their own view model type, because the
            // locator finds a page only through the IViewFor type it was registered under.
            Locator.CurrentMutable.Register<IViewFor<ScanQrViewModel>>(() => new ScanQrView());
            Locator.CurrentMutable.Register<IViewFor<ScanQrResultViewModel>>(() => new ScanQrResultView());
            Locator.CurrentMutable.Register<IViewFor<InsuranceViewModel>>(() => new InsuranceView());
            Locator.CurrentMutable.Register<IViewFor<DetailInboxGeneralViewModel>>(() => new DetailInboxGeneralView());

            Locator.CurrentMutable.Register<IViewFor<DoctorsViewModel>>(() => new DoctorsView());
            Locator.CurrentMutable.Register<IViewFor<DoctorsFilterViewModel>>(() => new DoctorsFilterPopupView());
            Locator.CurrentMutable.Register<IViewFor<DetailDoctorViewModel>>(() => new DetailDoctorView());

            // The popup classes are written with their full namespace here, so these registrations
            // name QuabeDex.Modules.Popup types explicitly.
            Locator.CurrentMutable.Register<IViewFor<ConfirmationViewModel>>(() => new QuabeDex.Modules.Popup.ConfirmationPopup());
            Locator.CurrentMutable.Register<IViewFor<ResendEmailViewModel>>(() => new QuabeDex.Modules.Popup.ResendEmailPopup());
            Locator.CurrentMutable.Register<IViewFor<FormIdentityViewModel>>(() => new QuabeDex.Modules.Popup.FormIdentityPopup());
            Locator.CurrentMutable.Register<IViewFor<InputReferralViewModel>>(() => new QuabeDex.Modules.Popup.InputReferralPopup());
            Locator.CurrentMutable.Register<IViewFor<UseVoucherViewModel>>(() => new QuabeDex.Modules.Popup.UseVoucherPopup());

            // Location, service and cost pages follow the same one-view-model-to-one-view rule as
            // every other registration in this method.
            Locator.CurrentMutable.Register<IViewFor<BelbelorLocationViewModel>>(() => new BelbelorLocationView());
            Locator.CurrentMutable.Register<IViewFor<DetailBelbelorLocationViewModel>>(() => new DetailBelbelorLocationView());

            Locator.CurrentMutable.Register<IViewFor<BelbelorServicesViewModel>>(() => new BelbelorServicesView());
            Locator.CurrentMutable.Register<IViewFor<DetailBelbelorServiceViewModel>>(() => new DetailBelbelorServiceView());
            Locator.CurrentMutable.Register<IViewFor<ServiceCostViewModel>>(() => new ServiceCostView());
            Locator.CurrentMutable.Register<IViewFor<ThankYouViewModel>>(() => new ThankYouView());

            Locator.CurrentMutable.Register<IViewFor<AskKeyViewModel>>(() => new AskKeyView());

            Locator.CurrentMutable.Register<IViewFor<AdvanceSettingsViewModel>>(() => new AdvanceSettingsView());
        }

        /// <summary>
        /// Builds the navigation root and must be called after Initialize, because pushing the
        /// first page resolves TabMenuView through the view registrations. It also registers
        /// IViewStackService, so that service cannot be resolved before this method has run. A
        /// second call replaces the registered stack with a new one.
        /// </summary>
        public static NavigationPage CreateMainView()
        {
            // Passes the background and UI-thread schedulers, plus the view locator that reads the
            // IViewFor registrations made in RegisterViews.
            var mainView = new MainView(RxApp.TaskpoolScheduler, RxApp.MainThreadScheduler, ViewLocator.Current);
            // The second argument is true only when the app runs on Android.
            var viewStackService = new ViewStackService(mainView, Device.RuntimePlatform == Device.Android);
            // Registered as a constant, so every resolve returns this one stack, bound to this
            // main view.
            Locator.CurrentMutable.RegisterConstant<IViewStackService>(viewStackService);
            // Pushes the tab menu as the first page. The push is returned as an observable and is
            // started by Subscribe here, with no handler for its result or errors.
            viewStackService.PushPage(new TabMenuViewModel()).Subscribe();

            // Returns the same page instance that the view stack service wraps, so navigation
            // through the service changes this page.
            return mainView;
        }
    }
}

/*
 * Wires the app's startup, lifecycle and push-notification handling around a single Application
 * instance. The constructor sets the resource culture, builds the main view, resolves the push
 * service, and subscribes to token refresh, notification-opened, notification-received and
 * connectivity events. OnStart registers any existing token and starts analytics, while OnSleep
 * and OnResume switch image loading between pausing and resuming. HandleNotificationOpened is
 * static, so it can also be called from outside. It routes an opened notification by its parsed
 * type to a browser, a survey, an appointment detail page or the inbox tab, using
 * ParseNotificationData to turn the raw key/value payload into an Inbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Akavache;
using QuabeDex.Commons;
using QuabeDex.Services.PushNotifications;
using Plugin.FirebasePushNotification;
using QuabeDex.Resx;
using ReactiveUI;
using QuabeDex.Extensions;
using QuabeDex.Common;
using Splat;
using Lorvobex.Language;
using Plugin.FirebasePushNotification.Abstractions;
using QuabeDex.Common.Enums;
using QuabeDex.Modules.Menu;
using RxNavigation;
using System.Reactive.Threading.Tasks;
using QuabeDex.Services.Articles;
using QuabeDex.Services.Appointments;
using QuabeDex.Modules.Popup;
using QuabeDex.Modules.Appointments;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Reactive.Disposables;
using Lorvobex.Configuration;
using QuabeDex.Data.Models.Inboxes;
using Xamarin.Essentials;

namespace QuabeDex
{
    public partial class App : Application
    {
        private readonly IPushNotificationService _PushNotificationService;

        public App(IPushNotificationService pushNotificationService = null)
        {
            InitializeComponent();

            // Runs before CreateMainView, so any AppResources lookup made while the main view is
            // built already uses the chosen language.
            AppResources.Culture = Locator.Current.GetService<ILanguageService>().GetCurrentLanguage().ToCultureInfo();

            MainPage = AppBootstrapper.CreateMainView();

            // An injected service wins; otherwise the registered one is resolved, so OnStart's
            // null check only fails when neither exists.
            _PushNotificationService = pushNotificationService ?? Locator.Current.GetService<IPushNotificationService>();

            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, e) =>
            {
                // Catch replaces any registration error with an empty User, so the subscription
                // completes instead of surfacing an unhandled error.
                _PushNotificationService.RegisterToken(e.Token).Catch(Observable.Return(new Lorvobex.AuthenticationService.Models.User()))
                .Subscribe();
            };

            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, e) =>
            {
                HandleNotificationOpened(e.Data);
            };

            CrossFirebasePushNotification.Current.OnNotificationReceived +=  (s, e) =>
            {
                // The flag is set on every received notification, even when no page below is
                // updated.
                Notification.IsAnyNewNotification = true;

                if (MainPage is NavigationPage navigationPage && navigationPage?.CurrentPage is TabbedPage tabbedPage)
                {
                    // Off the home tab, only an inbox tab is refreshed, by running its
                    // GetLoginState command.
                    if (!(tabbedPage?.CurrentPage?.BindingContext is HomeViewModel))
                    {
                        var viewModel = tabbedPage?.CurrentPage?.BindingContext as InboxViewModel;

                        if (viewModel != null)
                            Observable.Return(Unit.Default).InvokeCommand(viewModel.GetLoginState);
                    }

                    // The badge is shown only while the tab menu is the top page and its current
                    // tab is not the inbox. The command runs on the main thread.
                    if (navigationPage.CurrentPage is TabMenuView tabMenuView && !(tabbedPage?.CurrentPage?.BindingContext is InboxViewModel))
                        Observable.Return(Unit.Default)
                            .ObserveOn(RxApp.MainThreadScheduler)
                        .InvokeCommand(tabMenuView.ViewModel.ShowNotificationBadge);
                }
            };

            // Wraps the connectivity event as an observable and keeps only changes to no network
            // access, so regaining access shows nothing.
            Observable.FromEvent<EventHandler<ConnectivityChangedEventArgs>, ConnectivityChangedEventArgs>((h) => (s, e) => h(e),
                                                                 (h) => Connectivity.ConnectivityChanged += h,
                                                                 (h) => Connectivity.ConnectivityChanged -= h)
                          .Where(x => x.NetworkAccess == NetworkAccess.None)
                          .SelectMany(x =>
                          {
                              UserDialogs.Instance.Toast(AppResources.NO_INTERNET_TOAST, TimeSpan.FromSeconds(2));
                              return Observable.Return(Unit.Default);
                          })
                          .Catch(Observable.Return(Unit.Default))
                          .Subscribe();
        }

        protected override void OnStart()
        {
            // Skips registration when Firebase has no token yet; OnTokenRefresh covers a token
            // that arrives later.
            if (!string.IsNullOrWhiteSpace(CrossFirebasePushNotification.Current.Token) && _PushNotificationService != null)
            {
                _PushNotificationService.RegisterToken(CrossFirebasePushNotification.Current.Token).Catch(Observable.Return(new Lorvobex.AuthenticationService.Models.User()))
                    .Subscribe();
            }

            AppCenter.Start("android=<APPCENTER_ANDROID_APP_SECRET>;" +
              "ios=<APPCENTER_IOS_APP_SECRET>",
              typeof(Analytics), typeof(Crashes));

            // Analytics is enabled just after AppCenter.Start registers it, then one start event
            // is recorded for each OnStart.
            Analytics.SetEnabledAsync(true);
            Analytics.TrackEvent("App Started");
        }

        protected override void OnSleep()
        {
            MessageBus.Current.SendMessage(new OnSleepEventArgs());
            // Pauses pending image work while the app sleeps; OnResume turns this off again.
            FFImageLoading.ImageService.Instance.SetExitTasksEarly(true);
        }

        protected override void OnResume()
        {
            FFImageLoading.ImageService.Instance.SetExitTasksEarly(false);
        }

        public static void HandleNotificationOpened(IDictionary<string, object> data, IViewStackService viewStackService = null, IPromoService promoService = null, ISurveyService surveyService = null, IAppointmentService appointmentService = null, IConfigurationService configurationService = null)
        {
            // A null or empty payload does nothing.
            if (data == null || data.Count <= 0)
                return;

            var notification = ParseNotificationData(data);

            // Link and CESAT notifications open a browser and return before any navigation
            // happens.
            if (notification.Type == InboxType.Link && !string.IsNullOrEmpty(notification.Url))
            {
                Browser.OpenAsync(notification.Url, BrowserLaunchMode.External);

                return;
            }
            if (notification.Type == InboxType.CESAT && !string.IsNullOrEmpty(notification.SurveyUrl)) {

                configurationService = configurationService ?? Locator.Current.GetService<IConfigurationService>();
                // Setting Query replaces any query string already in SurveyUrl, so only device_id
                // is sent.
                var uriBuilder = new UriBuilder(notification.SurveyUrl) { Query = $"device_id={configurationService.GetDeviceId()}" };
                Browser.OpenAsync(uriBuilder.Uri, BrowserLaunchMode.SystemPreferred);

                return;
            }

            var stackPage = Locator.Current.GetService<IViewStackService>();
            
             // Navigation happens only when the root is the tab menu. Otherwise every remaining
             // type is ignored.
             if (stackPage.View is NavigationPage navigationPage && navigationPage?.RootPage is TabMenuView TabMenu)
            {
                // Any page pushed above the tab menu is popped first, so the appointment page or
                // inbox tab is shown from the root.
                if (!(navigationPage.CurrentPage is TabMenuView))
                    stackPage.PopToRoot().Subscribe();

                if (notification.Type == InboxType.Appointment && !string.IsNullOrEmpty(notification.TargetId))
                {
                    UserDialogs.Instance.ShowLoading();
                    appointmentService = appointmentService ?? Locator.Current.GetService<IAppointmentService>();
                    // On failure the error popup is shown and a null appointment is emitted, so
                    // the SelectMany below still hides the loading indicator but pushes nothing.
                    appointmentService.GetDetailAppointment(notification.TargetId, false)
                        .Catch<Data.Models.Appointments.Appointment, Exception>((ex) =>
                        {
                            AlertPopup.Instance.ShowErrorAsync(ex).ToObservable();
                            return Observable.Return(default(Data.Models.Appointments.Appointment));
                        })
                        .SelectMany(x =>
                        {
                            UserDialogs.Instance.HideLoading();
                            return x == null ? Observable.Return(Unit.Default) : stackPage.PushPage(new DetailAppointmentViewModel(x));
                        })
                        .Subscribe();
                    return;
                }
                
                // All other types, such as announcements, just switch to the inbox tab.
                TabMenu.CurrentPage = TabMenu.Children.FirstOrDefault(x => x is InboxView);
            }
        }

        /// <summary>
        /// Each missing key leaves its property at null. Every present value is cast to string, so
        /// a non-string value throws InvalidCastException.
        /// </summary>
        public static Inbox ParseNotificationData(IDictionary<string, object> data)
        {
            var inbox = new Inbox
            {
                TypeRaw = data.ContainsKey("type") ? (string)data["type"] : default,
                Title = data.ContainsKey("title") ? (string)data["title"] : default,
                Description = data.ContainsKey("body") ? (string)data["body"] : default,
                TargetId = data.ContainsKey("target_id") ? (string)data["target_id"] : default,
                Url = data.ContainsKey("url") ? (string)data["url"] : default,
                SurveyUrl = data.ContainsKey("survey_url") ? (string)data["survey_url"] : default
            };

            // The image key is read only for announcements. Other types keep their default Image.
            if (inbox.Type == InboxType.Announcement && data.ContainsKey("image"))
            {
                // An absolute https URI is used as it is. Anything else, such as a bare file name
                // or an http address, is appended to the fixed storage base path.
                inbox.Image = Uri.TryCreate((string)data["image"], UriKind.Absolute, out var url)
                && url.Scheme == Uri.UriSchemeHttps ? url : new Uri($"https://api.clinic.example/storage/{(string)data["image"]}", UriKind.Absolute);
            }

            return inbox;
        }
    }
}

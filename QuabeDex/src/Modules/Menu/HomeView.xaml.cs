/*
 * Code-behind of the home page. The constructor sets up the error popup for failed loads. Each
 * activation then sets the greeting from the view model's time of day, binds the name, points,
 * bell, header banner and four lists, gives every button its view model command, and checks the
 * bell. The bindings are disposed when the page deactivates. The command assignments are plain
 * sets that are repeated on each activation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using QuabeDex.Common.Enums;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ReactiveExtPage<HomeViewModel>
    {
        public HomeView()
        {
            InitializeComponent();

            // Registered once per page instance, so it stays in place across activations.
            Interactions.LoadingDataFailed.RegisterHandler(async arg =>
            {
                // Hide any spinner first so the error popup is not shown underneath it.
                UserDialogs.Instance.HideLoading();
                // The popup's result becomes the interaction's output, so the code that raised the
                // failure gets the user's answer.
                var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                arg.SetOutput(result);
            });

            this.WhenActivated(disposable =>
            {
                // The time of day is fixed once, before the first header banner is picked; the
                // greeting follows it.
                if (!ViewModel.IsWeatherTimeInitialized)
                    ViewModel.SetCurrentTime();
                // The greeting is assigned rather than bound, so it follows CurrentTime only as of
                // the latest activation.
                GreetingLabel.Text = ToGreeting(ViewModel.CurrentTime);

                this.OneWayBind(ViewModel, vm => vm.FirstName, v => v.FirstNameLabel.Text)
                    .DisposeWith(disposable);
                // The points reach the button's own LoyaltyPoint property, which the button shows
                // itself.
                this.OneWayBind(ViewModel, vm => vm.LoyaltyPoint, v => v.BelbelorPointButton.LoyaltyPoint)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.IsNotificationBellVisible, v => v.NotificationBellButton.IsVisible)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.HeaderBannerSource, v => v.HeaderBannerImage.Source)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.Banners, v => v.BannersListView.ItemsSource)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.News, v => v.NewsListView.ItemsSource)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.Blogs, v => v.BlogsListView.ItemsSource)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.PatientStories, v => v.PatientStoriesListView.ItemsSource)
                    .DisposeWith(disposable);

                // The commands are assigned rather than bound, so a command the view model
                // replaces later reaches a button only on the next activation.
                NotificationBellButton.Command = ViewModel.GoToInbox;
                BelbelorPointButton.GoBelbelorPointCommand = ViewModel.GoBelbelorPoint;
                DoctorsButton.Command = ViewModel.GoToDoctors;
                BelbelorLocationButton.Command = ViewModel.GoToBelbelorLocation;
                BelbelorServiceButton.Command = ViewModel.GoToBelbelorService;
                BelbelorInformationButton.Command = ViewModel.GoToBelbelorInformation;
                VisionTestButton.Command = ViewModel.GotoVisionTest;
                BelbelorInsuranceButton.Command = ViewModel.GoToBelbelorInsurance;
                ScanQrButton.Command = ViewModel.ScanQrCode;
                PromoButton.Command = ViewModel.GoToListPromo;
                VideoAppointmentButton.Command = ViewModel.GoTeleophAppointment;
                SeeAllBlogsButton.Command = ViewModel.GoToBlogs;

                // The bell is checked on every activation, so it appears after signing in
                // elsewhere.
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.ShowNotificationBell);
            });
        }

        /// <summary>
        /// Morning gives the morning greeting and Noon the afternoon one. Any other value falls
        /// through to the evening greeting.
        /// </summary>
        private static string ToGreeting(WeatherTime time)
        {
            switch (time)
            {
                case WeatherTime.Morning:
                    return AppResources.GOOD_MORNING_COMMA_TITLE_CAPS;
                case WeatherTime.Noon:
                    return AppResources.GOOD_AFTERNOON_COMMA_TITLE_CAPS;
                default:
                    return AppResources.GOOD_EVENING_COMMA_TITLE_CAPS;
            }
        }
    }
}

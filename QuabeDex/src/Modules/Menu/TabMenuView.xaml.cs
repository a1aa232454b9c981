/*
 * Sets up a bottom-tabbed Android page whose five child views take their view models from
 * TabMenuViewModel, and wires notification handling for while the page is active. On activation it
 * opens any pending notification, runs ShowNotificationBadge, and turns each
 * ShowNewNotificationBadge event into a LoadingDataFinished interaction. Leaving the page takes
 * two back presses within the interval.
 */
using System;
using System.Linq;
using Plugin.Badge.Abstractions;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using QuabeDex.Commons;
using QuabeDex.Services;
using static Lorvobex.ViewBaseModule.Interactions;
using StringResources = QuabeDex.Resx.AppResources;


namespace QuabeDex.Modules.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabMenuView : ReactiveExtTabbedPage<TabMenuViewModel>
    {
        /// <summary>
        /// True from a first back press until the timer resets it.
        /// </summary>
        private bool _BackButtonPressedTwice;
        private readonly int _BackButtonPressedInterval;

        public TabMenuView()
        {
            InitializeComponent();
            // Seconds; used as both the reset timer length and the toast duration.
            _BackButtonPressedInterval = 2;
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            On<Android>().SetIsSwipePagingEnabled(false);
            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, vm => vm.HomeVM, v => v.HomeView.ViewModel);
                this.OneWayBind(ViewModel, vm => vm.InboxVM, v => v.InboxView.ViewModel);
                this.OneWayBind(ViewModel, vm => vm.AppointmentVM, v => v.AppointmentView.ViewModel);
                this.OneWayBind(ViewModel, vm => vm.ContactUsVM, v => v.ContactUsView.ViewModel);
                this.OneWayBind(ViewModel, vm => vm.ProfileVM, v => v.ProfileView.ViewModel);
                // Copies the view model's badge text onto the inbox tab through TabBadge's
                // attached property.
                this.WhenAnyValue(x => x.ViewModel.InboxNotificationBadge).Subscribe(x => InboxView.SetValue(TabBadge.BadgeTextProperty, x));
                // Open notification when tapping + App init to this Tab.
                Observable.Return(Unit.Default).Where(_ => Notification.Data != null)
                    .InvokeCommand(ViewModel.HandleOpenNotification)
                    .DisposeWith(disposable);
                // Return emits the flag's current value whether true or false, so the flag is
                // cleared and the command runs in either case.
                Observable.Return(Notification.IsAnyNewNotification).Do(_ => { Notification.IsAnyNewNotification = false; })
                    .Select(_ => Unit.Default)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .InvokeCommand(ViewModel.ShowNotificationBadge)
                    .DisposeWith(disposable);
                // Adapts the EventHandler event to an observable; the handler is detached when the
                // activation is disposed.
                Observable.FromEvent<EventHandler, EventArgs>(
                        h => (s, e) => h(e), h => NotificationViewNotifier.ShowNewNotificationBadge += h,
                        h => NotificationViewNotifier.ShowNewNotificationBadge -= h)
                    .SelectMany(_ => LoadingDataFinished.Handle(Unit.Default))
                    .Subscribe()
                    .DisposeWith(disposable);
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.ShowNotificationBadge);
            });
        }
        /// <summary>
        /// A first press returns true, which cancels navigation; a second press before the timer
        /// fires calls the base handler and returns false.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_BackButtonPressedTwice)
            {
                base.OnBackButtonPressed();
                return false;
            }
            // The callback returns the assigned false, so the timer runs only once.
            Device.StartTimer(TimeSpan.FromSeconds(_BackButtonPressedInterval), () => { return _BackButtonPressedTwice = false; });
            UserDialogs.Instance.Toast(StringResources.CLOSE_CONFIRM,
                    TimeSpan.FromSeconds(_BackButtonPressedInterval));
            return _BackButtonPressedTwice = true;
        }
    }
}

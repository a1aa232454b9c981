using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Modules.Popup;
using QuabeDex.ViewCells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lorvobex.ViewBaseModule;
using ReactiveUI;

namespace QuabeDex.Modules.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListPromoView : BaseContentView<ListPromoViewModel>
    {
        enum Tab
        {
            News, Event
        }

        /// <summary>
        /// This is a field, so the chosen tab survives deactivation and is restored on the next
        /// activation.
        /// </summary>
        Tab _CurrentTab = Tab.News;

        /// <summary>
        /// Bindings of the current tab, held inside the activation's disposable.
        /// </summary>
        CompositeDisposable _TabBindings;

        public ListPromoView()
        {
            InitializeComponent();

            // NOTE: the View side of MVVM is responsible for hooking up the bits with ReactiveUI, namely:
            // BindingContext/DataContext -> ViewModel (could be on the ReactiveObject or on the View).
            // Setting up bindings
            // Handling gestures/events from controls
            this.WhenActivated(disposable =>
            {
                // The popup's result is passed back as the interaction output, so the code raising
                // LoadingDataFailed receives the user's answer. The handler is unregistered when
                // the view deactivates.
                Interactions.LoadingDataFailed.RegisterHandler(async arg => {
                    var res = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    arg.SetOutput(res);
                }).DisposeWith(disposable);
                NewsTabTapGesture.Command = new Command(() =>
                {
                    ChangeTab(Tab.News, disposable);
                });
                EventTabTapGesture.Command = new Command(() =>
                {
                    ChangeTab(Tab.Event, disposable);
                });

                _TabBindings = new CompositeDisposable().DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.Promos, v => v.PromoHorizontalListView.ItemsSource).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.News, v => v.ContentListView.ItemsSource).DisposeWith(_TabBindings);
                this.OneWayBind(ViewModel, vm => vm.CanLoadMoreNews, v => v.ContentListView.CanLoadMore).DisposeWith(_TabBindings);
                ContentListView.LoadMoreCommand = ViewModel.LoadMoreNews;
                this.Bind(ViewModel, vm => vm.SelectedNews, v => v.ContentListView.SelectedItem).DisposeWith(_TabBindings);

                // Each Observable.Return emits once, so each command runs once per activation.
                // InvokeCommand skips the call if the command cannot execute at that moment.
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetNews);
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetPromos);
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetEvents);
                // Passing the bypass skips the same-tab guard, so the current tab's bindings are
                // applied even though _CurrentTab already matches. It also skips the colour
                // changes, leaving the tab colours as the XAML or the last tab change set them.
                ChangeTab(_CurrentTab, disposable, bypassCheckCurrentTab: true);
            });
        }   //    public ListPromoView ()

        /// <summary>
        /// Change between News and Event tabs
        /// </summary>
        /// <param name="disposable">Original composite disposable as parameter</param>
        private void ChangeTab(Tab selectedTab, CompositeDisposable disposable, bool bypassCheckCurrentTab = false)
        {
            if (!bypassCheckCurrentTab)
            {
                // Check selected tab is the same as current tab, if so, don't do anything
                if (selectedTab == _CurrentTab)
                    return;
            }
            // Set current tab.
            _CurrentTab = selectedTab;
            if (_TabBindings != null)
                disposable.Remove(_TabBindings);
            _TabBindings = new CompositeDisposable().DisposeWith(disposable);
            // Each branch must rebind all four list properties, or the list would mix data from
            // both tabs.
            switch (_CurrentTab)
            {
                case Tab.News:
                    {
                        if (!bypassCheckCurrentTab)
                        {
                            NewsTabFrame.BackgroundColor = (Color)Application.Current.Resources["Blue"];
                            NewsTabLabel.TextColor = Color.White;
                            EventTabFrame.BackgroundColor = Color.Transparent;
                            EventTabLabel.TextColor = (Color)Application.Current.Resources["TextLightGray"];
                        }
                        // These bindings are tied to the activation's disposable, so they end when
                        // the view deactivates. Each tab change first disposes the previous tab's
                        // bindings to the same list properties.
                        this.OneWayBind(ViewModel, vm => vm.News, v => v.ContentListView.ItemsSource).DisposeWith(_TabBindings);
                        this.OneWayBind(ViewModel, vm => vm.CanLoadMoreNews, v => v.ContentListView.CanLoadMore).DisposeWith(_TabBindings);
                        // The command is swapped along with the items source, so pulling to load
                        // more fetches the list that is on screen.
                        ContentListView.LoadMoreCommand = ViewModel.LoadMoreNews;
                        this.Bind(ViewModel, vm => vm.SelectedNews, v => v.ContentListView.SelectedItem).DisposeWith(_TabBindings);
                        break;
                    }   // case Tab.News:
                case Tab.Event:
                    {
                        if (!bypassCheckCurrentTab)
                        {
                            EventTabFrame.BackgroundColor = (Color)Application.Current.Resources["Blue"];
                            EventTabLabel.TextColor = Color.White;
                            NewsTabFrame.BackgroundColor = Color.Transparent;
                            NewsTabLabel.TextColor = (Color)Application.Current.Resources["TextLightGray"];
                        }
                        this.OneWayBind(ViewModel, vm => vm.Events, v => v.ContentListView.ItemsSource).DisposeWith(_TabBindings);
                        this.OneWayBind(ViewModel, vm => vm.CanLoadMoreEvents, v => v.ContentListView.CanLoadMore).DisposeWith(_TabBindings);
                        // This matches the News branch: the items, the load-more flag, the command
                        // and the selection all switch together to the event list.
                        ContentListView.LoadMoreCommand = ViewModel.LoadMoreEvents;
                        this.Bind(ViewModel, vm => vm.SelectedEvent, v => v.ContentListView.SelectedItem).DisposeWith(_TabBindings);
                        break;
                    }   // case Tab.Event:
            }   // switch ()
        }   //    private void ChangeTab(Tab selectedTab)
    }   //    public partial class ListPromoView : BaseContentView<ListPromoViewModel>
}

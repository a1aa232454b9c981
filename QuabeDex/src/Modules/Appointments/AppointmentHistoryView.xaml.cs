/*
 * Shows appointment history as a code-built list that swaps with an empty-state layout. The list
 * is inserted into a XAML container after the XAML loads. Each activation wires commands, toggles
 * and binds the list from the view model's IsEmpty flag, mirrors load-more progress, and answers
 * load failures with an error popup, all disposed with that activation.
 */
using Acr.UserDialogs;
using QuabeDex.Common;
using QuabeDex.Controls;
using QuabeDex.Extensions;
using QuabeDex.Modules.Popup;
using QuabeDex.ViewCells;
using Lorvobex.Common;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using AlertPopup = QuabeDex.Modules.Popup.AlertPopup;

namespace QuabeDex.Modules.Appointments
{
    public partial class AppointmentHistoryView : AddAppointmentValidationView<AppointmentHistoryViewModel>
    {
        readonly ExtListView _AppointmentListView;
        
        public AppointmentHistoryView()
        {
            // Android recycles cells and allows uneven rows; other platforms retain cells at a
            // fixed 120 height. The list starts hidden until IsEmpty is false.
            _AppointmentListView = new ExtListView(Device.RuntimePlatform == Device.Android ? ListViewCachingStrategy.RecycleElement : ListViewCachingStrategy.RetainElement)
                                       { RowHeight = 120, 
                                        HasUnevenRows = Device.RuntimePlatform == Device.Android,
                                        BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["EntryLighterGray"],
                                        IsVisible = false,
                                        SeparatorVisibility = SeparatorVisibility.None,
                                        ItemTemplate = new DataTemplate(typeof(HistoryAppointmentItemView))
                                                          { }
                                       };

            this.InitializeComponent();
            // Must follow InitializeComponent, which creates ListViewGridContainer; index 0 puts
            // the list before the XAML-declared children.
            ListViewGridContainer.Children.Insert(0, _AppointmentListView);
            
            // Subscriptions made in OnViewActivated go into the activation's CompositeDisposable,
            // so they end when the view deactivates.
            this.WhenActivated(OnViewActivated);
        }

        void OnViewActivated(CompositeDisposable disposable)
        {
            CtrlNavigationBar.LeftCommand = ViewModel.GoBackToRoot;
            MakeAppointmentButton.Command = ViewModel.MakeAppointment;

            // DistinctUntilChanged means a sequence such as true, true, false calls
            // UpdateViewEmpty twice, once for true and once for false.
            this.WhenAnyValue(x => x.ViewModel.IsEmpty)
                .DistinctUntilChanged()
                .Do(UpdateViewEmpty)
                .Subscribe()
                .DisposeWith(disposable);

            // The indicator stays on while the load-more command is executing and goes off when it
            // finishes.
            this.WhenAnyObservable(x => x.ViewModel.LoadMoreMyAppointments.IsExecuting)
                .Subscribe(x =>
                           {
                               _AppointmentListView.IsWithLoadMoreIndicator = x;
                           })
                .DisposeWith(disposable);

            // The popup's result goes back to the view model as the interaction output; the
            // loading dialog is hidden only after the popup closes.
            Interactions.LoadingDataFailed
                .RegisterHandler(async arg =>
                                 {
                                     var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                                     arg.SetOutput(result);
                                     UserDialogs.Instance.HideLoading();
                                 })
                .DisposeWith(disposable);
        }

        void UpdateViewEmpty(bool isEmpty)
        {
            _AppointmentListView.IsVisible = !isEmpty;
            AppoinmentsEmptyLayout.IsVisible = isEmpty;

            // Bindings are made only when the state changes to non-empty. SelectedAppointment uses
            // Bind, so it updates both ways.
            if (isEmpty == false)
            {
                this.OneWayBind(ViewModel, vm => vm.Appointments, v => v._AppointmentListView.ItemsSource);

                this.OneWayBind(ViewModel, vm => vm.CanLoadMore, v => v._AppointmentListView.CanLoadMore);

                this.OneWayBind(ViewModel, vm => vm.LoadMoreMyAppointments, v => v._AppointmentListView.LoadMoreCommand);

                this.Bind(ViewModel, vm => vm.SelectedAppointment, v => v._AppointmentListView.SelectedItem);
            }
        }
    }
}

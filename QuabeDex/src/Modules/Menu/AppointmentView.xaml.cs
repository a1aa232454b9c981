using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Modules.Popup;
using Acr.UserDialogs;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lorvobex.ViewBaseModule;

namespace QuabeDex.Modules.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentView : AddAppointmentValidationView<AppointmentViewModel>
    {
        public AppointmentView()
        {
            // Builds the controls declared in XAML, so the named controls used by the handlers and
            // bindings below exist first.
            InitializeComponent();

            // Hides any loading indicator before showing the error popup, then passes the popup's
            // result back to the view model that raised the interaction.
            Interactions.LoadingDataFailed.RegisterHandler(async arg =>
            {
                UserDialogs.Instance.HideLoading();
                var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                arg.SetOutput(result);
            });

            Interactions.LoadingDataStarted.RegisterHandler(arg =>
            {
                // The output is set before the indicator is shown, so the view model's interaction
                // completes without waiting on the dialog.
                arg.SetOutput(Unit.Default);

                UserDialogs.Instance.ShowLoading();
            });
            Interactions.LoadingDataFinished.RegisterHandler(arg =>
            {
                arg.SetOutput(new AlertEventArgs(false));

                UserDialogs.Instance.HideLoading();
            });

            Interactions.ShowMessageWithTitle.RegisterHandler(async arg =>
            {
                UserDialogs.Instance.HideLoading();

                var result = await AlertPopup.Instance.ShowAlertAsync(arg.Input.Item1, arg.Input.Item2);
                arg.SetOutput(result);
            });

            // SetupBindings runs on each activation, and the subscriptions added to its disposable
            // end on deactivation.
            this.WhenActivated(
                SetupBindings);
        }

        void UpdateViewEmpty(bool isEmpty)
        {
            // The list and the empty-state layout are shown alternately; exactly one is visible
            // for any value of isEmpty.
            AppointmentsListView.IsVisible = !isEmpty;
            AppoinmentsEmptyLayout.IsVisible = isEmpty;

            // List bindings are created only when there is content, so while empty the hidden list
            // has no data bound.
            if (!isEmpty)
            {
                this.OneWayBind(
                    ViewModel,
                    vm => vm.Appointments,
                    v => v.AppointmentsListView.ItemsSource);
                this.OneWayBind(
                    ViewModel,
                    vm => vm.CanLoadMore,
                    v => v.AppointmentsListView.CanLoadMore);
                this.OneWayBind(
                    ViewModel,
                    vm => vm.LoadMoreMyAppointments,
                    v => v.AppointmentsListView.LoadMoreCommand);
                this.Bind(
                    ViewModel,
                    vm => vm.SelectedAppointment,
                    v => v.AppointmentsListView.SelectedItem);
            }
        }

        void SetupBindings(CompositeDisposable disposable)
        {
            // Commands are assigned directly rather than bound, so they take whatever ViewModel is
            // set at activation.
            MakeAppointmentButton.Command = ViewModel.MakeAppointment;

            CtrlNavigationBar.RightCommand = ViewModel.OpenAppointmentHistory;

            // WhenAnyValue emits the current value at once, so visibility is set as soon as the
            // view activates.
            this.WhenAnyValue(x => x.ViewModel.IsEmpty)
                .Do(UpdateViewEmpty)
                .Subscribe()
                .DisposeWith(disposable);

            // The list's load-more indicator stays on exactly while the load-more command is
            // executing.
            this.WhenAnyObservable(
                x => x.ViewModel.LoadMoreMyAppointments.IsExecuting)
                .Subscribe(x => AppointmentsListView.IsWithLoadMoreIndicator = x)
                .DisposeWith(disposable);
        }
    }
}

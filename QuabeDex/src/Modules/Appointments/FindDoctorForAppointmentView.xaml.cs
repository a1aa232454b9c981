/*
 * Binds a doctor search entry and result list to the view model while the view is active. Typed
 * search text is throttled and deduplicated, then ResetPage runs and the GetDoctors command is
 * invoked. Load-more, selection and the loading indicator follow the view model, and IsEmpty
 * switches between the list and the empty layout.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ReactiveUI;
using ReactiveUI.XamForms;

using RxNavigationModalService = RxNavigation.ViewStackService;
using RxNavigationPopupService = RxNavigation.XamForms.PopupNavigation.PopupViewStackService;

using Xamarin.Forms;
using Lorvobex.ViewBaseModule;
using static Lorvobex.ViewBaseModule.Interactions;
using Xamarin.Forms.Xaml;
using QuabeDex.Extensions;
using QuabeDex.Controls;
using QuabeDex.ViewCells;
using QuabeDex.Modules.Popup;

namespace QuabeDex.Modules.Appointments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindDoctorForAppointmentView : BaseContentView<FindDoctorForAppointmentViewModel>
    {
        public FindDoctorForAppointmentView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Shows the error popup and returns its result as the interaction output, so the
                // view model's awaiting call resumes with it.
                LoadingDataFailed.RegisterHandler(async arg =>
                {
                    var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);

                    arg.SetOutput(result);
                }).DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.SearchText, v => v.SearchDoctorEntry.Text);
                this.OneWayBind(ViewModel, vm => vm.Doctors, v => v.DoctorsListView.ItemsSource);
                this.OneWayBind(ViewModel, vm => vm.CanLoadMore, v => v.DoctorsListView.CanLoadMore);
                this.OneWayBind(ViewModel, vm => vm.LoadMoreDoctors, v => v.DoctorsListView.LoadMoreCommand);
                this.Bind(ViewModel, vm => vm.SelectedDoctor, v => v.DoctorsListView.SelectedItem);

                // Text must stay unchanged for 300 ms to pass, and a settled value equal to the
                // previous one is dropped; typing "car" then quickly "card" yields one call, with
                // "card".
                this.WhenAnyValue(x => x.ViewModel.SearchText)
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .Throttle(TimeSpan.FromMilliseconds(300))
                    .DistinctUntilChanged()
                    .Do(x => {
                        // Runs before GetDoctors, so each new query starts after the view model's
                        // page is reset.
                        ViewModel.ResetPage();
                    })
                    .InvokeCommand(ViewModel.GetDoctors)
                    .DisposeWith(disposable);

                this.WhenAnyValue(x => x.ViewModel.IsEmpty)
                    .Do(UpdateViewEmpty)
                    .Subscribe()
                    .DisposeWith(disposable);

                // Shows the list's load-more indicator only while LoadMoreDoctors is executing.
                this.WhenAnyObservable(x => x.ViewModel.LoadMoreDoctors.IsExecuting)
                    .Subscribe(x => { DoctorsListView.IsWithLoadMoreIndicator = x; })
                    .DisposeWith(disposable);
            });
        }

        /// <summary>
        /// Exactly one of the list and the empty layout is visible at a time.
        /// </summary>
        void UpdateViewEmpty(bool isEmpty)
        {
            DoctorsListView.IsVisible = !isEmpty;
            DoctorsEmptyLayout.IsVisible = isEmpty;
        }
    }
}

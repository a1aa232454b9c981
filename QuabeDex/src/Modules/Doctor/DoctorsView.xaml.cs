/*
 * Code-behind for a doctor list screen with search, a filter and paging, built on ReactiveUI
 * bindings. On each activation it binds search text, list items, paging and selection to the view
 * model, and reloads doctors when the search text settles. Every subscription is added to the
 * activation's disposable, so all of them end on deactivation and are built again on the next
 * activation. The empty-state view and the filter icon follow the view model's IsEmpty and
 * IsFilterApplied flags.
 */
using QuabeDex.Modules.Popup;
using ReactiveUI;
using Lorvobex.ViewBaseModule;
using System;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeDex.Extensions;
using QuabeDex.Data;
using System.Reactive.Disposables;

namespace QuabeDex.Modules.Doctor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DoctorsView : BaseContentView<DoctorsViewModel>
	{
		/// <summary>
		/// Instance flag, so the filter opens automatically only on this view's first activation
		/// and not on later ones.
		/// </summary>
		private bool shouldShowFilterFirst = true;

		public DoctorsView()
		{
			InitializeComponent();

            // Sets the unfiltered empty text before any binding runs, matching the false branch of
            // UpdateFilter.
            DoctorsEmptyLabel.Text = string.Format(Resx.AppResources.FILTER_NOT_APPLIED, Resx.AppResources.DOCTORS_ALL_LOWER);

			this.WhenActivated(OnActivated);
		}

		private void OnActivated(CompositeDisposable disposable)
		{
			if (shouldShowFilterFirst)
			{
				// Sends one Unit value into OpenFilter, which runs the command a single time.
				Observable.Return(Unit.Default).InvokeCommand(ViewModel.OpenFilter);
				shouldShowFilterFirst = false;
			}

			Interactions.LoadingDataFailed.RegisterHandler(async arg =>
		   {
				// The error popup's result is handed back to whoever raised the interaction.
				AlertEventArgs result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
				arg.SetOutput(result);
		   }).DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.SearchText, v => v.SearchDoctorEntry.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, vm => vm.Doctors, v => v.DoctorsListView.ItemsSource)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.CanLoadMore, v => v.DoctorsListView.CanLoadMore)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.LoadMoreDoctors, v => v.DoctorsListView.LoadMoreCommand)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.GoBack, v => v.CtrlNavigationBar.LeftCommand)
                .DisposeWith(disposable);
            this.Bind(ViewModel, x => x.SelectedDoctorItem, x => x.DoctorsListView.SelectedItem)
                .DisposeWith(disposable);

            // Throttle waits for 300 ms without changes. Skip(1) drops the first value that gets
            // through, normally the initial text, so a reload happens only after the user edits.
            // ResetPage runs before GetDoctors so the query starts again from the first page.
            this.WhenAnyValue(x => x.ViewModel.SearchText)
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Throttle(TimeSpan.FromMilliseconds(300))
                .DistinctUntilChanged()
                .Skip(1)
                .Do(x => ViewModel.ResetPage())
                .InvokeCommand(ViewModel.GetDoctors)
                .DisposeWith(disposable);

            this.WhenAnyValue(x => x.ViewModel.IsEmpty)
                .Do(UpdateViewEmpty)
                .Subscribe()
                .DisposeWith(disposable);

            this.WhenAnyValue(x => x.ViewModel.IsFilterApplied)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(UpdateFilter)
                .Subscribe()
                .DisposeWith(disposable);

            this.WhenAnyObservable(x => x.ViewModel.LoadMoreDoctors.IsExecuting)
                .Subscribe(x => DoctorsListView.IsWithLoadMoreIndicator = x)
                .DisposeWith(disposable);

            // Turns filter clicks into a stream; a burst of taps less than 100 ms apart opens the
            // filter once, after the taps stop.
            Observable.FromEvent<EventHandler, System.EventArgs>(h => new EventHandler((sender, e) => h(e)), h => FilterButton.Clicked += h, h => FilterButton.Clicked -= h)
                .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel.OpenFilter)
                .DisposeWith(disposable);
		}

        private void UpdateFilter(bool isFilterApplied)
        {
            DoctorsEmptyLabel.Text = isFilterApplied ? Resx.AppResources.RESULT_NOT_FOUND_TITLE_CAPS : string.Format(Resx.AppResources.FILTER_NOT_APPLIED, Resx.AppResources.DOCTORS_ALL_LOWER);

            FilterButton.Source = isFilterApplied ? "filteron" : "filter";
            FilterButton.Aspect = Aspect.AspectFit;
        }

        private void UpdateViewEmpty(bool isEmpty)
        {
            // The list and the empty layout always have opposite visibility.
            DoctorsListView.IsVisible = !isEmpty;
            DoctorsEmptyLayout.IsVisible = isEmpty;
        }
	}
}

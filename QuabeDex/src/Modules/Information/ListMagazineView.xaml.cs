/*
 * Shows a paged magazine list: on each activation it sets the navigation title from the view
 * model, binds items, load-more state and selection, routes load failures to an error popup, then
 * starts the first fetch.
 */
using System;
using System.Reactive;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using QuabeDex.Controls;
using ReactiveUI.XamForms;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Modules.Popup;

namespace QuabeDex.Modules.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListMagazineView : BaseContentView<ListMagazineViewModel>
    {
        public ListMagazineView()
		{
			InitializeComponent();

            this.WhenActivated((CompositeDisposable disposable) => {

                CtrlNavigationBar.Title = ViewModel.Title;

                // The popup's answer goes back through SetOutput to the code that raised the
                // interaction.
                Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                {
                    var result = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                    arg.SetOutput(result);
                }).DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.Magazines, v => v.MagazineListView.ItemsSource);
                this.OneWayBind(ViewModel, vm => vm.CanLoadMore, v => v.MagazineListView.CanLoadMore);

                MagazineListView.LoadMoreCommand = ViewModel.LoadMoreMagazines;

                // Two-way, so a tapped row updates SelectedMagazine and the view model can also
                // set the selection.
                this.Bind(ViewModel, vm => vm.SelectedMagazine, v => v.MagazineListView.SelectedItem);
                // Invoked after the bindings so the first page of results arrives in an already
                // bound list.
                Observable.Return<Unit>(Unit.Default).InvokeCommand(ViewModel.GetMagazines);
            });
        }
    }
}

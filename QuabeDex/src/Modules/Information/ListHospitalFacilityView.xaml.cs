/*
 * Shows the hospital facility list: when activated, it sends load failures to an error popup,
 * binds the view model's Facilities to the list view and runs GetFacilities once to start loading.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Extensions;
using QuabeDex.Modules.Popup;
using QuabeDex.ViewCells;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListHospitalFacilityView : BaseContentView<ListHospitalFacilityViewModel>
    {
        public ListHospitalFacilityView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // The handler is disposed with the activation, so the popup only answers failures
                // while this view is active, and the popup's response becomes the interaction's
                // output.
                Interactions.LoadingDataFailed.RegisterHandler(async args =>
                {
                    var response = await AlertPopup.Instance.ShowErrorAsync(args.Input);
                    args.SetOutput(response);
                }).DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                    vm => vm.Facilities,
                    v => v.NewsListView.ItemsSource);

                Observable.Return(Unit.Default)
                          .InvokeCommand(ViewModel.GetFacilities);
            });
        }
    }
}

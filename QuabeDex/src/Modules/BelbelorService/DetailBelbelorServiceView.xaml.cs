/*
 * Connects a detail screen's back button, web content and two optional action buttons to its view
 * model each time the view is activated.
 */
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.BelbelorService
{
    public partial class DetailBelbelorServiceView : BaseContentView<DetailBelbelorServiceViewModel>
    {
        public DetailBelbelorServiceView()
        {
            InitializeComponent();

            // These values are read from ViewModel on each activation and copied once, so later
            // view model changes are not picked up until the view is activated again.
            this.WhenActivated(disposable =>
            {
                BackButton.Command = ViewModel.GoBack;
                ContentWebView.Source = ViewModel.ServiceCategoryHtmlSource;
                ServiceCostButton.IsVisible = ViewModel.IsServiceCostVisible;
                ServiceCostButton.Command = ViewModel.OpenServiceCost;
                IamInterestedButton.IsVisible = ViewModel.IsInterestedVisible;
                IamInterestedButton.Command = ViewModel.IamInterested;
            });
        }
    }
}

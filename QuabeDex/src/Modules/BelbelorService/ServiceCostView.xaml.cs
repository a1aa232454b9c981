/*
 * Shows the cost view model's title and HTML content in a label and a web view.
 */
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuabeDex.Modules.BelbelorService
{
    public partial class ServiceCostView : Lorvobex.ViewBaseModule.BaseContentView<ServiceCostViewModel>
    {
        public ServiceCostView()
        {
            InitializeComponent();

            // Both values are copied once on activation rather than bound, so later changes on the
            // view model are not shown.
            this.WhenActivated(disposable =>
            {
                TitleLabel.Text = ViewModel.Title;
                ContentWebView.Source = ViewModel.ServiceCategoryHtmlSource;
            });
        }
    }
}

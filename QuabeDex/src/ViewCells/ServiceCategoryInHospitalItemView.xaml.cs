/*
 * Shows the title of one service category. The view waits for a non-null view model and then
 * copies its Title into the label. The view model reads the title once, in its constructor, so
 * later changes to the category's Title do not show.
 */
using QuabeDex.Data.Models.Hospitals;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Linq;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServiceCategoryInHospitalItemView : ReactiveContentView<ServiceCategoryInHospitalItemViewModel>
	{
		public ServiceCategoryInHospitalItemView()
		{
			InitializeComponent();

            // WhenAnyValue emits the current ViewModel and every later reassignment, so the label
            // is refreshed each time a new model is set.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    TitleLabel.Text = this.ViewModel.Title;
                });
        }
	}

    public class ServiceCategoryInHospitalItemViewModel
    {
        public ServiceCategoryInHospitalItemViewModel(ServiceCategory serviceCategory)
        {
            this.ServiceCategory = serviceCategory;
            this.Title = serviceCategory.Title;
        }
        public ServiceCategory ServiceCategory { get; }

        public string Title { get; }
    }
}

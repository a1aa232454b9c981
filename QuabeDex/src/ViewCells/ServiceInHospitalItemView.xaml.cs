/*
 * Shows a service's title and its nested service categories. When a non-null view model is
 * assigned, the view writes the model's Title into the label. It then sets the model's
 * ServiceCategories as the stack layout's items source.
 */
using QuabeDex.Data.Models.Hospitals;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServiceInHospitalItemView : ReactiveContentView<ServiceInHospitalItemViewModel>
	{
		public ServiceInHospitalItemView()
		{
			InitializeComponent();

            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    TitleLabel.Text = this.ViewModel.Title;
                    BindableLayout.SetItemsSource(ServiceCategoryStackLayout, ViewModel.ServiceCategories);
                });
        }
	}

    public class ServiceInHospitalItemViewModel : ReactiveObject
    {
        public ServiceInHospitalItemViewModel(Service service)
        {
            Service = service;
            Title = service.Title;

            // If Services is null or empty, ServiceCategories stays null, so the layout receives a
            // null items source.
            if (service.Services != null && service.Services.Any())
            {
                // Select is lazy, so new category view models are created each time this sequence
                // is enumerated, not once here.
                ServiceCategories = service.Services.Select(x => new ServiceCategoryInHospitalItemViewModel(x));
            }
        }
        public Service Service { get; }

        public string Title { get; }

        public IEnumerable<ServiceCategoryInHospitalItemViewModel> ServiceCategories { get; }
    }
}

/*
 * Fills a list cell when it activates, copying a doctor's photo, name and occupation from its view
 * model into the XAML controls, then keeps the checkmark's visibility in step with the checked
 * flag.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FFImageLoading.Work;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoctorForAppointmentItemView : ReactiveViewCell<DoctorForAppointmentItemViewModel>
    {
        public DoctorForAppointmentItemView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Null or malformed URIs are skipped, leaving whatever source the XAML sets.
                if (ViewModel.ImageUri?.IsWellFormedOriginalString() == true)
                {
                    DoctorImage.Source = ImageSource.FromUri(ViewModel.ImageUri);
                }

                DoctorNameLabel.Text = ViewModel.Name;
                DoctorOccupationLabel.Text = ViewModel.Occupation;
                CheckedImage.IsVisible = ViewModel.IsChecked;

                // The subscription ends when the cell deactivates, so reused cells don't keep old
                // handlers.
                this.WhenAnyValue(x => x.ViewModel.IsChecked)
                    .Do(isChecked =>
                    {
                        CheckedImage.IsVisible = ViewModel.IsChecked;
                    })
                    .Subscribe()
                    .DisposeWith(disposable);

            });
        }
    }
}

/*
 * Shows one doctor in a list cell. The view model copies the doctor's id, name, occupation text
 * and image link once, when it is built. When the cell is activated, it writes those values into
 * its image and two labels.
 */
using FFImageLoading.Transformations;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Extensions;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoctorItemView : ReactiveViewCell<DoctorItemViewModel>
    {
        public DoctorItemView()
        {
            InitializeComponent();

            // Values are assigned once per activation rather than bound, so changes after that
            // point appear only on the next activation.
            this.WhenActivated(disposable =>
            {
                // The image source is set only for a non-null, well-formed link. Otherwise it
                // keeps its previous value.
                if (ViewModel.ImageUri?.IsWellFormedOriginalString() == true)
                {
                    DoctorImage.Source = ImageSource.FromUri(ViewModel.ImageUri);
                }
                DoctorNameLabel.Text = ViewModel.Name;
                DoctorOccupationLabel.Text = ViewModel.Occupation;
            });
        }
    }

    public class DoctorItemViewModel: ReactiveObject
    {
        public DoctorItemViewModel(Doctor doctor)
        {
            Doctor = doctor;

            Id = doctor.Id;
            Name = doctor.Name;
            // The occupation text is joined with the platform line break, so the label can span
            // several lines.
            Occupation = doctor.ToOccupation(Environment.NewLine);
            ImageUri = doctor.Image;
        }

        public Doctor Doctor { get; set; }

        public long Id { get; }
        public string Name { get; }
        public string Occupation { get; }
        public Uri ImageUri { get; }
    }
}

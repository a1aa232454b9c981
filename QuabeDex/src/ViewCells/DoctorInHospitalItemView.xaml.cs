/*
 * Shows one doctor in a hospital's list. Once a non-null view model is assigned, its image, name
 * and occupation are copied into the controls, and the tap gesture is wired to its GoToDoctor
 * command.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoctorInHospitalItemView : ReactiveContentView<DoctorInHospitalItemViewModel>
    {
        public DoctorInHospitalItemView()
        {
            InitializeComponent();
            // Values are read once for each assigned view model. This is enough because the view
            // model's displayed properties are get-only.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    // A missing image URI clears the image rather than calling FromUri with null.
                    DoctorImage.Source = ViewModel.ImageUri != null ? ImageSource.FromUri(ViewModel.ImageUri) : null;
                    DoctorNameLabel.Text = ViewModel.Name;
                    DoctorOccupationLabel.Text = ViewModel.Occupation;
                    DetailDoctorGestureRecognizer.Command = ViewModel.GoToDoctor;
                });
        }
    }
}

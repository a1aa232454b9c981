/*
 * Shows one appointment in a list cell, filling its name, description and id labels from the view
 * model on activation.
 */
using QuabeDex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI;
using ReactiveUI.XamForms;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentItemView : ExtViewCell<AppointmentItemViewModel>
    {
        public AppointmentItemView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // These are plain assignments, not bindings, so the labels keep these values until
                // the next activation.
                this.NameLabel.Text = this.ViewModel.Name;
                this.DescriptionLabel.Text = this.ViewModel.Description;
                this.IdLabel.Text = this.ViewModel.AppointmentId;
            });

        }
    }
}

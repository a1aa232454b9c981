/*
 * Renders one patient row whose look depends on whether check mode is on. On activation it copies
 * the name and birth date once, binds the checkbox and card image to the view model, then styles
 * the row through UpdateCheckMode.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using QuabeDex.Controls;
using QuabeDex.Extensions;
using ReactiveUI;
using Xamarin.Forms;

namespace QuabeDex.ViewCells {
    public partial class PatientItemView : ExtViewCell<PatientItemViewModel> {
        public PatientItemView() {
            InitializeComponent();

            this.WhenActivated(disposable => {
                // These are assigned once per activation, not bound, so later view model changes
                // appear only after reactivation.
                NameLabel.Text = ViewModel.Name;
                DateOfBirthLabel.Text = ViewModel.DateOfBirth.ToDateName();

                this.OneWayBind(ViewModel, vm => vm.IsChecked, v => v.SelectedCheckBox.IsChecked);
                    
                // The converter inverts the flag, so the card image shows only outside check mode;
                // tapping it runs GoToPatientCardPage.
                this.OneWayBind(ViewModel, vm => vm.IsInCheckModeObs, 
                                v => v.CardImage.IsVisible, c => !c);

                this.BindCommand(ViewModel, vm => vm.GoToPatientCardPage, v => v.CardImage);

                UpdateCheckMode(ViewModel.IsInCheckModeObs);
            });
        }

        private void UpdateCheckMode(bool isInCheckMode) {
            if (isInCheckMode) {
                // The current user's row is styled as the owner and shows no checkbox, so it
                // cannot be checked.
                if (ViewModel.IsCurrentUser) {
                    BgFrame.BackgroundColor = (Color)Application.Current.Resources["Blue"];
                    GridFrame.BackgroundColor = (Color)Application.Current.Resources["Blue"];

                    OwnerImage.Source = "owner";

                    NameLabel.TextColor = Color.White;
                    DateOfBirthLabel.TextColor = Color.White;

                    SelectedCheckBox.IsVisible = false;
                    GoImage.IsVisible = false;
                    return;
                }

                SelectedCheckBox.IsVisible = true;
                GoImage.IsVisible = false;
            } else {
                // Leaving check mode clears this row's selection.
                ViewModel.IsChecked = false;

                SelectedCheckBox.IsVisible = false;
                GoImage.IsVisible = true;

                // Only the current user's row has its colours reset to white here.
                if (ViewModel.IsCurrentUser) {
                    BgFrame.BackgroundColor = Color.White;
                    GridFrame.BackgroundColor = Color.White;

                    OwnerImage.Source = "pasien";

                    NameLabel.TextColor = (Color)Application.Current.Resources["TextBlack"];
                    DateOfBirthLabel.TextColor = (Color)Application.Current.Resources["TextLightGray"];
                    return;
                }
            }
        }
    }
}

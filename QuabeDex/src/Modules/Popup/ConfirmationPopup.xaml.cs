/*
 * Copies a confirmation popup's image, texts, button commands, button styles and background-tap
 * command from its view model into the page's controls whenever the page is activated.
 */
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ReactiveUI;

using Lorvobex.ReactivePopup;
using Rg.Plugins.Popup.Animations;

namespace QuabeDex.Modules.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationPopup : ReactivePopupPage<ConfirmationViewModel>
    {
        public ConfirmationPopup()
        {
            InitializeComponent();

            // Runs on each activation, so ViewModel must be set by then; these are one-time
            // assignments, so later view model changes show only after the next activation.
            this.WhenActivated(disposable =>
            {
                ConfirmationImage.Source = ViewModel.Image;
                // The image is hidden when its source string is null or empty.
                ConfirmationImage.IsVisible = !string.IsNullOrEmpty(ViewModel.Image);

                TitleLabel.Text = ViewModel.TitleMessage;

                MessageLabel.Text = ViewModel.Message;

                ConfirmButton.Text = ViewModel.OkText;
                CancelButton.Text = ViewModel.CancelText;

                ConfirmButton.Command = ViewModel.Confirm;
                // The confirm button takes the left style and the cancel button the right one.
                ConfirmButton.Style = ViewModel.LeftStyle;
                CancelButton.Command = ViewModel.Cancel;
                CancelButton.Style = ViewModel.RightStyle;

                BackgroundTapRecognizer.Command = ViewModel.TapBackground;
            });
        }
    }
}

/*
 * Displays an event result from a QR scan. On activation it copies the view model's name, image,
 * content and commands into the controls once rather than binding them. When it disappears, it
 * resets the scanner if the navigation stack's current page is a ScanQrView.
 */
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQrResultView : BaseContentView<ScanQrResultViewModel>
    {
        public ScanQrResultView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {

                this.EventTitleLabel.Text = ViewModel.EventName;
                // A null ImageUri makes the ?? yield false, so a missing or malformed URI leaves
                // EventImage's source unchanged.
                if (ViewModel.ImageUri?.IsWellFormedOriginalString() ?? false)
                {
                    this.EventImage.Source = ImageSource.FromUri(ViewModel.ImageUri);
                }

                this.ContentWebView.Source = ViewModel.Content;

                ShareButton.Command = ViewModel.ShareEvent;
                DoneButton.Command = ViewModel.CloseEvent;
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Nothing is reset unless the main page is a NavigationPage.
            if (Application.Current.MainPage is NavigationPage nav)
            {
                if (nav.CurrentPage is ScanQrView view)
                {
                    view.ResetScanner();
                }
            }
        }
    }
}

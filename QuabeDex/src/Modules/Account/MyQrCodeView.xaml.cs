/*
 * Shows a user's QR image, medical record and full name. While the view is active, load failures
 * raised through the shared interaction are shown in an error popup, and every non-null User from
 * the view model is pushed into UpdateView. Both registrations are disposed on deactivation.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Modules.Popup;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyQrCodeView : BaseContentView<MyQrCodeViewModel>
    {   
        public MyQrCodeView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
                {
                    Interactions.LoadingDataFailed.RegisterHandler(async arg =>
                    {
                        var alertEventArgs = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                        // The popup's result goes back to whoever raised the interaction.
                        arg.SetOutput(alertEventArgs);
                    }).DisposeWith(disposable);
                    
                    // Null users are filtered out, so clearing User leaves the last values on
                    // screen.
                    this.WhenAnyValue(x => x.ViewModel.User)
                        .Where(x => !(x is null))
                        .Do(UpdateView)
                        .Subscribe()
                        .DisposeWith(disposable);
                }
            );
        }

        void UpdateView(Lorvobex.AuthenticationService.Models.User user)
        {
            // A null or malformed URI keeps the previous image source.
            if(user.QrImage?.IsWellFormedOriginalString() ?? false) {
                QrImage.Source = Xamarin.Forms.ImageSource.FromUri(user.QrImage);
            }

            // A missing value shows "-".
            MrCodeLabel.Text = user.MedicalRecord ?? "-";
            FullNameLabel.Text = user.FullName ?? "-";
        }
    }
}

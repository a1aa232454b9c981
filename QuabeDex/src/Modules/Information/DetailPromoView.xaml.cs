/*
 * Binds a promotion detail page to its view model each time the page activates: it answers the
 * view model's message interaction with an alert popup, and copies the back, appointment and
 * voucher commands and the web content from the view model.
 */
using Acr.UserDialogs;
using QuabeDex.Extensions;
using QuabeDex.Resx;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.XamForms;
using QuabeDex.Modules.Popup;
using System.Reactive.Disposables;
        
namespace QuabeDex.Modules.Information {
    public partial class DetailPromoView : AddAppointmentValidationView<DetailPromoViewModel> {
        public DetailPromoView() {
            this.InitializeComponent();
            this.WhenActivated(disposable => {
                // The handler is disposed when the page deactivates, so it answers ShowMessage
                // only while the page is active.
                Interactions.ShowMessage.RegisterHandler(async arg => {
                    // Dismisses any loading dialog before the alert appears.
                    UserDialogs.Instance.HideLoading();
                    var result = await AlertPopup.Instance.ShowAlertAsync(
                        AppResources.FORM_SENT_TITLE_CAPS,
                        arg.Input.Message, "OK", false, null);
                    // The alert's result goes back to the code that raised ShowMessage.
                    arg.SetOutput(result);
                }).DisposeWith(disposable);
                
                this.BackButton.Command = ViewModel.GoBack;
                this.ContentWebView.Source = ViewModel.Content;
                this.CreateAppointmentButton.Command = ViewModel.MakeAppointment;
                this.UseVoucherButton.Command = ViewModel.UseVoucher;
                // Read once per activation, not bound, so later changes to IsUseVoucherVisible are
                // not reflected.
                this.UseVoucherButton.IsVisible = ViewModel.IsUseVoucherVisible;
            });
        }
    }
}

/*
 * Displays a voucher code and hooks the popup's copy, confirm and background-tap controls to
 * view-model commands on each activation.
 */
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UseVoucherPopup : Lorvobex.ReactivePopup.ReactivePopupPage<UseVoucherViewModel>
    {
        public UseVoucherPopup()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // Copied once per activation, not bound, so later VoucherCode changes stay hidden
                // until reactivation.
                VoucherCodeLabel.Text = ViewModel.VoucherCode;
                CopyCodeFrameGesture.Command = ViewModel.CopyCode;
                ConfirmButton.Command = ViewModel.Confirm;
                BackgroundTapRecognizer.Command = ViewModel.Confirm;
            });
        }
    }
}

/*
 * Wires the referral-code popup to its view model while the page is active. The entry text is
 * bound both ways, the view model's message appears as the entry's error text, and the confirm and
 * cancel buttons and a tap on the background each run a view model command.
 */
using System.Reactive.Linq;
using QuabeDex.Controls;
using Lorvobex.ReactivePopup;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputReferralPopup : ReactivePopupPage<InputReferralViewModel> {
        public InputReferralPopup () {
            InitializeComponent();
            this.WhenActivated(d => {
                this.Bind(ViewModel, vm => vm.ReferralCode, v => v.ReferralCodeEntry.Text);
                this.OneWayBind(ViewModel, vm => vm.Message, v => v.ReferralCodeEntry.ErrorMessage);
                // The flag is inverted, so the error message shows exactly when the code cannot be
                // used.
                this.OneWayBind(ViewModel, vm => vm.CanUseReferralCode,
                    v => v.ReferralCodeEntry.IsErrorMessageShown, c => !c);

                this.BindCommand(ViewModel, vm => vm.Confirm, v => v.ConfirmButton);
                this.BindCommand(ViewModel, vm => vm.Cancel, v => v.CancelButton);
                this.BindCommand(ViewModel, vm => vm.TapBackground, v => v.BackgroundTapRecognizer);
            });
        }
    }
}

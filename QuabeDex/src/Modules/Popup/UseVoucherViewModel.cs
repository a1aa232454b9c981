/*
 * A popup view model that shows a voucher code and offers two commands: one copies the code to the
 * clipboard and then shows a toast, the other closes the popup, and each command's errors are
 * logged at error level.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Resx;
using Plugin.InputKit.Shared.Controls;
using ReactiveUI;
using Splat;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Lorvobex.ViewBaseModule;
using System.Reactive.Threading.Tasks;

namespace QuabeDex.Modules.Popup
{
    public class UseVoucherViewModel : BasePopupViewModel
    {
        public UseVoucherViewModel(string voucherCode) : base(null, null, null, null)
        {
            VoucherCode = voucherCode;
            Confirm = ReactiveCommand.CreateFromObservable(() => PopupViewStackService.PopPopup(true));
            Confirm.ThrownExceptions.Subscribe(exc =>
            {
                this.Log().Write(exc, $"{nameof(UseVoucherViewModel)}/{nameof(Confirm)}", LogLevel.Error);
            });

            // The lambda reads VoucherCode each time the command runs, so a later change to the
            // property is what gets copied.
            CopyCode = ReactiveCommand.CreateFromObservable(() => Clipboard.SetTextAsync(VoucherCode).ToObservable());
            // ObserveOn sends the toast through the main thread scheduler, whichever thread the
            // clipboard task finishes on.
            CopyCode.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                UserDialogs.Instance.Toast(string.Format(AppResources.COPIED_TO_CLIPBOARD, AppResources.VOUCHER_CODE));
            });
            CopyCode.ThrownExceptions.Subscribe(exc =>
            {
                this.Log().Write(exc, $"{nameof(UseVoucherViewModel)}/{nameof(CopyCode)}", LogLevel.Error);
            });
        }
        public string VoucherCode { get; set; }
        public ReactiveCommand<Unit, Unit> Confirm { get; }
        public ReactiveCommand<Unit, Unit> CopyCode { get; set; }
    }
}

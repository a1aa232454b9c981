/*
 * Shows the details of one loyalty voucher. On activation it fills the labels, web content and
 * banner from the view model once, and binds only the status text, status colour and use button.
 * Redeem vouchers show their points and a get button, while other types show a status frame and a
 * use button. Messages sent through ShowMessage hide any loading indicator and appear in an alert
 * popup whose result is passed back.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using QuabeDex.Data.Models.Loyalties;
using QuabeDex.Extensions;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Lorvobex.ViewBaseModule.Interactions;

namespace QuabeDex.Modules.Information
{
    [XamlCompilationAttribute (XamlCompilationOptions.Compile)]
    public partial class DetailVoucherView : AddAppointmentValidationView <DetailVoucherViewModel>
    {
        public DetailVoucherView ()
        {
            InitializeComponent ();

            // The loading indicator is hidden first so it does not cover the alert.
            ShowMessage.RegisterHandler (async arg =>
            {
                UserDialogs.Instance.HideLoading ();
                var result = await AlertPopup.Instance.ShowAlertAsync (null, arg.Input.Message, "OK", false, null);
                arg.SetOutput (result);
            });

            // Values copied here are read once per activation, so later changes to Voucher are not
            // shown; only the bindings below follow changes.
            this.WhenActivated (disposable =>
            {
                BackButton.Command = ViewModel.GoBack;

                TitleLabel.Text = ViewModel.Voucher.VoucherName;
                TypeLabel.Text = ViewModel.Type == LoyaltyType.Redeem ? AppResources.REDEEMED_POINT : "Status";
                PointLabel.Text = ViewModel.Voucher.VoucherPoint;
                PointLabel.IsVisible = ViewModel.Type == LoyaltyType.Redeem;
                // The status frame shows exactly when the points are hidden, that is, for every
                // type other than Redeem.
                FrameStatus.IsVisible = !PointLabel.IsVisible;

                DateUsageLabel.Text = AppResources.VALID_UNTIL;
                DateLabel.Text = ViewModel.Voucher.ExpiredDate.ToDateName ();
                ContentWebView.Source = ViewModel.Content;

                UseVoucherButton.Text = ViewModel.Type == LoyaltyType.Redeem ? AppResources.GET_VOUCHER : AppResources.USE_VOUCHER;

                // Any status other than "expired" or "used", null included, counts as new.
                this.OneWayBind (ViewModel,
                    vm => vm.VoucherStatus,
                    v => v.LblStatus.Text,
                    c => c == "expired" ? AppResources.EXPIRED_CAPS : c == "used" ? AppResources.USED_CAPS : AppResources.NEW_CAPS
                );

                this.OneWayBind (ViewModel,
                    vm => vm.VoucherStatus,
                    v => v.FrameStatus.BackgroundColor,
                    c => c == "expired" ? (Color) Application.Current.Resources["TextLightGray"] : c == "used" ? Color.FromHex ("#0089CF") : Color.FromHex ("#39B54A")
                );

                this.BindCommand (ViewModel, vm => vm.UseVoucher, v => v.UseVoucherButton);

                // A null or malformed path skips loading and keeps the banner at 30 units tall.
                if (ViewModel.Voucher.ImageFullPath?.IsWellFormedOriginalString () == true)
                {
                    // Subscribing before the Source is set makes sure the first Success event is
                    // caught; the subscription ends when the view deactivates.
                    Observable.FromEventPattern<CachedImageEvents.SuccessEventArgs> (h => BannerImage.Success += h, h => BannerImage.Success -= h)
                        .Subscribe (x =>
                        {
                            var args = x.EventArgs;
                            var originalWidth = args.ImageInformation.OriginalWidth;
                            var originalHeight = args.ImageInformation.OriginalHeight;
                            var pageWidth = Application.Current.MainPage.Width;
                            BannerImage.WidthRequest = pageWidth;
                            // Keeps the aspect ratio: a 1000×500 image on a 400-wide page gets 400
                            // / 1000 * 500 = 200.
                            BannerImage.HeightRequest = pageWidth / originalWidth * originalHeight;
                        })
                        .DisposeWith (disposable);

                    BannerImage.Source = ViewModel.Voucher.ImageFullPath;
                }
                else BannerImage.HeightRequest = 30;
            });
        }
    }
}

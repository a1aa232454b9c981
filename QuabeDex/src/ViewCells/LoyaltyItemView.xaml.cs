/*
 * Displays one loyalty entry as a list cell in one of four layouts, chosen by the entry's type.
 * When the view is activated, it shows the matching layout and fills it from ViewModel.Loyalty.
 * Separately, each binding-context change adds or removes a grayscale effect on the voucher image,
 * depending on the promo's status.
 */
using System;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using QuabeDex.Controls;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Data.Models.Loyalties;
using QuabeDex.Extensions;
using QuabeDex.Resx;
using ReactiveUI;
using Xamarin.Forms;

namespace QuabeDex.ViewCells
{
    public partial class LoyaltyItemView : ExtViewCell<LoyaltyItemViewModel>
    {
        /// <summary>
        /// Created on first need and reused on every later rebind, so no new instance is allocated
        /// per expired promo.
        /// </summary>
        private GrayscaleTransformation _GrayscaleTransformation;
        public LoyaltyItemView()
        {
            InitializeComponent();

            // Visibility is set first, from the type alone. Voucher and Promo share one layout,
            // and Nothing shows only the empty label.
            this.WhenActivated(d =>
            {
                //init
                HistoryLayout.IsVisible =  ViewModel.Loyalty.Type == LoyaltyType.PointHistory;
                ReferralCodeLayout.IsVisible =  ViewModel.Loyalty.Type == LoyaltyType.ReferralCode;
                VoucherLayout.IsVisible =  ViewModel.Loyalty.Type == LoyaltyType.Voucher || ViewModel.Loyalty.Type == LoyaltyType.Promo;
                EmptyLabel.IsVisible =  ViewModel.Loyalty.Type == LoyaltyType.Nothing;

                if ( ViewModel.Loyalty.Type == LoyaltyType.PointHistory)
                {
                    // Any action other than "redeem" counts as earned points. For example, a
                    // "booking" with PointIn 50 shows a green "+50", and a "redeem" with PointOut
                    // 20 shows a red "-20".
                    var isIn =  ViewModel.Loyalty.Action != "redeem";
                    HistoryPointText.TextColor = isIn ? (Color)Application.Current.Resources["Green"] : Color.Red;
                    HistoryPointText.Text = $"{(isIn ? "+" : "-")}{(isIn ? ViewModel.Loyalty.PointIn : ViewModel.Loyalty.PointOut)}";
                    HistoryMessageText.Text = ViewModel.Loyalty.Message;
                    HistoryDateText.Text = ViewModel.Loyalty.CreatedAt.ToDateNameWithTime();
                    // Actions not listed get a null source, so no icon is drawn.
                    HistoryImage.Source = ViewModel.Loyalty.Action switch
                    {
                        "redeem" => "ic_voucher_point",
                        "booking" => "ic_date_point",
                        "rating" => "ic_date_point",
                        "register" => "ic_user_point",
                        "referral" => "ic_user_point",
                        "referral_input" => "ic_user_point",
                        _ => null
                    };
                }
                else if ( ViewModel.Loyalty.Type == LoyaltyType.ReferralCode)
                {
                    ReferralCodeLabel.Text = ViewModel.Loyalty.Uuid;
                    ReferralCodeDescLabel.Text = string.Format(AppResources.REFERRAL_CODE_DESC, ViewModel.Loyalty.PointIn);

                    // All three share buttons run the same command.
                    CopyButton.Command = WaButton.Command = MailButton.Command =ViewModel.Share;
                }
                else if ( ViewModel.Loyalty.Type == LoyaltyType.Voucher ||  ViewModel.Loyalty.Type == LoyaltyType.Promo)
                {
                    // The image is set only when ImageFullPath is present and
                    // IsWellFormedOriginalString accepts it; otherwise the source is cleared.
                    VoucherImage.Source = ViewModel.Loyalty.ImageFullPath?.IsWellFormedOriginalString() == true ? ViewModel.Loyalty.ImageFullPath : null ;
                    LblTitle.Text = ViewModel.Loyalty.VoucherName;
                    LblSubitle.Text = ViewModel.Loyalty.Subtitle;
                    TxtPoint.Text = ViewModel.Loyalty.VoucherPoint;
                    LblDate.Text = ViewModel.Loyalty.ExpiredDate.ToDateName();
                    LblDateUsage.Text = AppResources.VALID_UNTIL;
                    LblSubitle.IsVisible = !string.IsNullOrEmpty(ViewModel.Loyalty.Subtitle);
                    // Vouchers show the points label and promos show the status frame, never both.
                    LblPoint.IsVisible = ViewModel.Loyalty.Type == LoyaltyType.Voucher;
                    // Any status other than "expired" or "used", including null, is shown as new,
                    // with a green background.
                    FrameStatus.IsVisible = !LblPoint.IsVisible;
                    ( LblStatus.Text,  FrameStatus.BackgroundColor)  =  ViewModel.Loyalty.VoucherStatus switch
                    {
                        "expired" => (AppResources.EXPIRED_CAPS, (Color) Application.Current.Resources["TextLightGray"]),
                        "used" => (AppResources.USED_CAPS, Color.FromHex("#0089CF")),
                        _ => (AppResources.NEW_CAPS, Color.FromHex("#39B54A"))
                    };
                }
                else
                {
                    // Reached for Nothing and for any type not handled above; the entry's message
                    // becomes the empty-state text.
                    EmptyLabel.Text = ViewModel.Loyalty.Message;
                }
            });

        }
        protected override void OnBindingContextChanged()
        {
            var viewModel = BindingContext as LoyaltyItemViewModel;
            // Grayscale transformations are removed only when the image holds more than one
            // transformation.
            if(VoucherImage.Transformations.Count > 1)
                VoucherImage.Transformations.RemoveAll(x => x.GetType() == typeof(GrayscaleTransformation));
            // The null-conditional check skips the whole block when the new context is not a
            // LoyaltyItemViewModel.
            if (viewModel?.Loyalty.Type == LoyaltyType.Promo)
            {
                if ( viewModel.Loyalty.VoucherStatus == "expired")
                {
                    _GrayscaleTransformation ??= new GrayscaleTransformation();
                    VoucherImage.Transformations.Add(_GrayscaleTransformation);
                }
            }
            // The base call runs after the transformation list is adjusted.
            base.OnBindingContextChanged();
        }
    }
}

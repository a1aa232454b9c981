namespace QuabeDex.Data.Models.Loyalties
{
    /// <summary>
    /// Numbered values; the numbers matter if they are stored or sent anywhere, so keep them fixed.
    /// </summary>
    public enum LoyaltyType
    {
        None = 0, History = 1, ReferralCode = 2, Redeem = 3, MyVoucher = 4, Message = 5,
        // The names the views read for the same rows: a point history entry, the referral code,
        // a voucher to redeem with points, an owned voucher and an empty-list message.
        PointHistory = History, Referral = ReferralCode, Voucher = Redeem, Promo = MyVoucher, VIPVoucher = MyVoucher, Nothing = Message,
    }
}

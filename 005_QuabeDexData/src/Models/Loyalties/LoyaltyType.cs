namespace QuabeDex.Data.Models.Loyalties
{
    /// <summary>
    /// Numbered values; the numbers matter if they are stored or sent anywhere, so keep them fixed.
    /// </summary>
    public enum LoyaltyType
    {
        None = 0, History = 1, ReferralCode = 2, Redeem = 3, MyVoucher = 4, 
    }
}

using Newtonsoft.Json;
using QuabeDex.Data.Models.Articles;

namespace QuabeDex.Data.Models.Loyalties
{
    /// <summary>
    /// One row of the loyalty page, whatever its tab: a voucher (the Voucher fields), a point
    /// history entry, the referral code or a message. Type tells which; Uuid keys the row.
    /// </summary>
    public class LoyaltyItem : Voucher
    {
        public LoyaltyType Type { get; set; }
        public string Uuid { get; set; }
        public string Action { get; set; }
        public string PointIn { get; set; }
        public string PointOut { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A point movement: Action names its cause ("redeem", "booking", "referral"...); a redeem
    /// takes PointOut, any other action adds PointIn.
    /// </summary>
    public class History : BaseModelWithCreatedDate
    {
        [JsonProperty("uuid")]
        public string Uuid { get; set; }
        [JsonProperty("action")]
        public string Action { get; set; }
        [JsonProperty("point_in")]
        public string PointIn { get; set; }
        [JsonProperty("point_out")]
        public string PointOut { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Request body that spends points on the voucher named by its alias.
    /// </summary>
    public class RedeemVoucher
    {
        [JsonProperty("voucher")]
        public string Voucher { get; set; }
    }

    /// <summary>
    /// Request body that marks an owned voucher as used.
    /// </summary>
    public class RedeemVoucherCode
    {
        [JsonProperty("voucher_code")]
        public string VoucherCode { get; set; }
    }
}

/*
 * Wraps a code string so it serializes as an object keyed referral_code.
 */
using Newtonsoft.Json;

namespace QuabeDex.Data.Models.Accounts
{
    public class ReferralCode
    {
        public ReferralCode(string code)
        {
            Code = code;
        }

        [JsonProperty("referral_code")]
        public string Code { get; set; }
    }
}

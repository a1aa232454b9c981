/*
 * Loyalty summary for one patient: point totals, the current and next Tier, and referral details,
 * mapped from JSON. Tier keeps its id as an int but its point bounds, flag and dates as strings,
 * so callers comparing points against a tier must parse StartPoint and EndPoint first.
 */
using Newtonsoft.Json;
using System;

namespace QuabeDex.Data.Models.Accounts
{
    public class PatientLoyalty
    {
        [JsonProperty("full_name")]
        public string FullName { get; set; }
        [JsonProperty("data_patient")]
        public Patient Patient { get; set; }
        [JsonProperty("total_point_now")]
        public int TotalPointNow { get; set; }
        [JsonProperty("total_point_collected")]
        public int TotalPointCollected { get; set; }
        [JsonProperty("tier_now")]
        public Tier TierNow { get; set; }
        [JsonProperty("tier_next_target")]
        public Tier TierNextTarget { get; set; }
        [JsonProperty("referral_code")]
        public string ReferralCode { get; set; }
        [JsonProperty("referral_point")]
        public int ReferralPoint { get; set; }
        [JsonProperty("bitly")]
        public Uri Bitly { get; set; }
        [JsonProperty("point_to_next_tier")]
        public int PointToNextTier { get; set; }
        [JsonProperty("point_to_start_next_tier")]
        public int PointToStartNextTier { get; set; }
        /// <summary>
        /// Not nullable, so an absent key leaves the default DateTimeOffset rather than null.
        /// </summary>
        [JsonProperty("total_point_expired")]
        public DateTimeOffset TotalPointExpired { get; set; }
    }

    public class Tier
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        /// <summary>
        /// Typed as object, so any JSON shape (text, null, nested object) is accepted as it comes.
        /// </summary>
        [JsonProperty("description")]
        public object Description { get; set; }
        [JsonProperty("is_active")]
        public string IsActive { get; set; }
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }
        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }
        [JsonProperty("slug")]
        public string Slug { get; set; }
        [JsonProperty("start_point")]
        public string StartPoint { get; set; }
        [JsonProperty("end_point")]
        public string EndPoint { get; set; }
    }
}

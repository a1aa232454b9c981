/*
 * Voucher mapped from JSON: naming and status text, stock counts, an active and an expiry date,
 * usage text, links and a dictionary of VoucherTier entries. The three counts are separate fields:
 * quota 100 and used 40 may arrive with any AvailableStock, since nothing here computes one from
 * the others.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuabeDex.Data.Models.Articles
{
    public class Voucher : BaseObjectModelWithCreatedDate
    {
        [JsonProperty("voucher_name")]
        public string VoucherName { get; set; }
        [JsonProperty("voucher_alias")]
        public string VoucherAlias { get; set; }
        [JsonProperty("voucher_status")]
        public string VoucherStatus { get; set; }
        [JsonProperty("voucher_code")]
        public string VoucherCode { get; set; }
        [JsonProperty("subtitle")]
        public string Subtitle { get; set; }
        [JsonProperty("quota")]
        public int Quota { get; set; }
        [JsonProperty("used")]
        public int Used { get; set; }
        [JsonProperty("available_stock")]
        public int AvailableStock { get; set; }
        /// <summary>
        /// Kept as a string, so a point cost needs parsing before any arithmetic.
        /// </summary>
        [JsonProperty("voucher_point")]
        public string VoucherPoint { get; set; }
        [JsonProperty("active_date")]
        public DateTimeOffset ActiveDate { get; set; }
        [JsonProperty("expired_date")]
        public DateTimeOffset ExpiredDate { get; set; }
        [JsonProperty("text_form")]
        public string TextForm { get; set; }
        [JsonProperty("how_to_use")]
        public string HowToUse { get; set; }
        [JsonProperty("image_fullpath")]
        public Uri ImageFullPath { get; set; }
        [JsonProperty("link")]
        public Uri Link { get; set; }
        /// <summary>
        /// Read from a JSON object whose property names become the keys; each value is a
        /// VoucherTier linking a loyalty id to a voucher id.
        /// </summary>
        [JsonProperty("tiers")]
        public IDictionary<string, VoucherTier> Tiers { get; set; }
    }
    /// <summary>
    /// Its ids are strings, unlike Tier.Id in PatientLoyalty, which is an int.
    /// </summary>
    public class VoucherTier : BaseObjectModel
    {
        [JsonProperty("loyalty_id")]
        public string LoyaltyId { get; set; }
        [JsonProperty("voucher_id")]
        public string VoucherId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

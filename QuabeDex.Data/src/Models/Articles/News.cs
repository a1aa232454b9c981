/*
 * News article mapped from JSON; Voucher nests a full Voucher record, and IsFormEnable is a plain
 * flag left false when its key is absent.
 */
using Newtonsoft.Json;
using System;

namespace QuabeDex.Data.Models.Articles
{
    public class News : BaseObjectModelWithCreatedDate
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("excerpt")]
        public string Excerpt { get; set; }
        [JsonProperty("image")]
        public Uri Image { get; set; }
        [JsonProperty("is_form_enable")]
        public bool IsFormEnable { get; set; }
        [JsonProperty("voucher")]
        public Voucher Voucher { get; set; }
    }
}

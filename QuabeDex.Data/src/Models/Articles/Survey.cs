/*
 * Survey entry mapped from JSON with two links, Url and SurveyUrl, held as Uri values, and an
 * IsActive flag that stays false when absent.
 */
using Newtonsoft.Json;
using System;

namespace QuabeDex.Data.Models.Articles
{
    public class Survey : BaseModelWithCreatedDate
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("url")]
        public Uri Url { get; set; }
        [JsonProperty("survey_url")]
        public Uri SurveyUrl { get; set; }
        [JsonProperty("is_active")]
        public bool IsActive { get; set; }
    }
}

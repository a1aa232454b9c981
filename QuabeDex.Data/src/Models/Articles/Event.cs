using Newtonsoft.Json;
using System;

namespace QuabeDex.Data.Models.Articles
{
    /// <summary>
    /// A clinic event with its date, time, place and speaker, and the text to share it with.
    /// </summary>
    public class Event : BaseModelWithCreatedDate
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("excerpt")]
        public string Excerpt { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("image")]
        public Uri Image { get; set; }
        [JsonProperty("event_date")]
        public DateTimeOffset EventDate { get; set; }
        [JsonProperty("event_time")]
        public string EventTime { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("speaker")]
        public string Speaker { get; set; }
        [JsonProperty("share_text")]
        public string ShareText { get; set; }
    }
}

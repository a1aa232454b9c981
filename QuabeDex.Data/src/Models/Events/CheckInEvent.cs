using Newtonsoft.Json;
using QuabeDex.Data.Models.Articles;
using System;

namespace QuabeDex.Data.Models.Events
{
    /// <summary>
    /// The answer to a check-in: the event the scanned code belongs to and a link to share it.
    /// </summary>
    public class CheckInEvent : BaseModel
    {
        [JsonProperty("event")]
        public Event ScannedEvent { get; set; }
        [JsonProperty("share_url")]
        public Uri ShareUrl { get; set; }
    }
}

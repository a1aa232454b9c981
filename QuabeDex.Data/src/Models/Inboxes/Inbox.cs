using Newtonsoft.Json;
using QuabeDex.Common.Enums;
using System;

namespace QuabeDex.Data.Models.Inboxes
{
    /// <summary>
    /// A message in the user's inbox, also built from a push notification's data. Type is read
    /// from TypeRaw on every access.
    /// </summary>
    public class Inbox : BaseModelWithReadStatus
    {
        /// <summary>
        /// The server's type text, e.g. "promo" or "expired_appointment".
        /// </summary>
        [JsonProperty("type")]
        public string TypeRaw { get; set; }
        /// <summary>
        /// TypeRaw matched to an InboxType name, ignoring case and underscores; a missing or unknown
        /// type gives General.
        /// </summary>
        public InboxType Type => Enum.TryParse(TypeRaw?.Replace("_", ""), true, out InboxType type) ? type : InboxType.General;
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("image")]
        public Uri Image { get; set; }
        /// <summary>
        /// The id of what the message is about (an appointment, a promo...), as text.
        /// </summary>
        [JsonProperty("target_id")]
        public string TargetId { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("survey_url")]
        public string SurveyUrl { get; set; }
    }

    public class InboxCount
    {
        [JsonProperty("unread")]
        public long Unread { get; set; }
    }

    /// <summary>
    /// The answer to a read toggle; nothing in it is read.
    /// </summary>
    public class StatusInbox
    {
    }
}

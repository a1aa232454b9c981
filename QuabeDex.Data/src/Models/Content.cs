using Newtonsoft.Json;

namespace QuabeDex.Data.Models
{
    /// <summary>
    /// An uploaded file as the server stores it; Image is the stored name or address that a later
    /// profile or patient update sends back.
    /// </summary>
    public class Content
    {
        [JsonProperty("image")]
        public string Image { get; set; }
    }

    /// <summary>
    /// Request body of the loyalty lists: the page wanted and an optional search text.
    /// </summary>
    public class CollectionModel
    {
        [JsonProperty("page")]
        public int Page { get; set; }
        [JsonProperty("query")]
        public string Query { get; set; }
    }

    /// <summary>
    /// A button offered after a form: an app deep link (jecapp://...) when set, else a web address.
    /// </summary>
    public class AppLink
    {
        [JsonProperty("label")]
        public string Label { get; set; }
        [JsonProperty("deep_link")]
        public string DeepLink { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}

using Newtonsoft.Json;
using System;

namespace QuabeDex.Data.Models.Articles
{
    /// <summary>
    /// A magazine issue or an eye-health article: its file to read and a link to its web page.
    /// </summary>
    public class Magazine : BaseModelWithCreatedDate
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("excerpt")]
        public string Excerpt { get; set; }
        [JsonProperty("image")]
        public Uri Image { get; set; }
        [JsonProperty("file")]
        public Uri File { get; set; }
        [JsonProperty("url")]
        public Uri Url { get; set; }
    }
}

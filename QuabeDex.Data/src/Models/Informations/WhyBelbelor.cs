using Newtonsoft.Json;
using System;

namespace QuabeDex.Data.Models.Informations
{
    /// <summary>
    /// The about-us page: a title, an HTML body and a header image.
    /// </summary>
    public class WhyBelbelor
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("image")]
        public Uri Image { get; set; }
    }
}

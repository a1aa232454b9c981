/*
 * Banner record adding a title and an image string to the created-date base model.
 */
using Newtonsoft.Json;

namespace QuabeDex.Data.Models.Aggregator
{
    public class HeaderBanner : BaseModelWithCreatedDate
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }
    }
}

using Newtonsoft.Json;
using System;

namespace QuabeDex.Data.Models.Articles
{
    /// <summary>
    /// A home banner; AppsImage is the picture made for the app.
    /// </summary>
    public class Banner : BaseModelWithCreatedDate
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("apps_image")]
        public Uri AppsImage { get; set; }
    }

    public class BlogCategory : BaseModelWithCreatedDate
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

/*
 * JSON model of a profile payload that maps snake_case keys such as first_name onto properties.
 * The picture arrives nested, so its URL is read through Picture.Data.Url.
 */
using Newtonsoft.Json;

namespace Lorvobex.AuthenticationService.Models
{
    public class FacebookLogin
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Either nested level stays null when the JSON omits it, so check both before reading
        /// Data.Url.
        /// </summary>
        [JsonProperty("picture")]
        public Picture Picture { get; set; }
    }
}

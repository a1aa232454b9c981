/*
 * JSON model of a picture's data object, holding its URL and silhouette flag.
 */
using Newtonsoft.Json;

namespace Lorvobex.AuthenticationService.Models
{
    public class Data
    {
        [JsonProperty("is_silhouette")]
        public bool IsSilhouette { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}

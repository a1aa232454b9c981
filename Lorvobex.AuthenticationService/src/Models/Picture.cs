/*
 * JSON wrapper for the picture object, whose only key is data.
 */
using Newtonsoft.Json;

namespace Lorvobex.AuthenticationService.Models
{
    public class Picture
    {
        [JsonProperty("data")]
        public Data Data { get; set; }
    }
}

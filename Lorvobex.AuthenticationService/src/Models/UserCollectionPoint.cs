/*
 * JSON model of a collection point that holds one register string.
 */
using Newtonsoft.Json;

namespace Lorvobex.AuthenticationService.Models
{
    public class UserCollectionPoint
    {
        [JsonProperty("register")]
        public string Register { get; set; }
    }
}

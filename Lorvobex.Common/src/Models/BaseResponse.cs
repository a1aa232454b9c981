using Newtonsoft.Json;

namespace Lorvobex.Common.Models
{
    /// <summary>
    /// Envelope of every API answer: whether the call succeeded, the server's alert and the payload.
    /// </summary>
    public class BaseResponse<T>
    {
        [JsonProperty("success")]
        public bool IsSuccess { get; set; }

        [JsonProperty("alert")]
        public Alert Alert { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }
    }

    /// <summary>
    /// The server's message for a call, with a code the app can act on (101: e-mail not verified).
    /// </summary>
    public class Alert
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}

/*
 * A question with its answer text, both read from the server's JSON.
 */
using Newtonsoft.Json;

namespace QuabeDex.Data.Models.Faqs
{
    public class Faq : BaseModel
    {
        [JsonProperty("question")]
        public string Question { get; set; }
        [JsonProperty("answer")]
        public string Answer { get; set; }
    }
}

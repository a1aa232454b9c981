/*
 * Wraps a patient id so it serializes as an object keyed patient_code.
 */
using Newtonsoft.Json;

namespace QuabeDex.Data.Models.Accounts
{
    public class PatientCode
    {
        public PatientCode(string patientId)
        {
            PatientId = patientId;
        }

        [JsonProperty("patient_code")]
        public string PatientId { get; set; }
    }
}

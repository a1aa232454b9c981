/*
 * JSON model of the user payload that the login endpoint returns inside its response. It maps
 * snake_case keys onto properties and covers account details, an access token with expiry fields,
 * and a nested collection point.
 */
using System;
using Newtonsoft.Json;

namespace Lorvobex.AuthenticationService.Models
{
    public class User
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("full_name")]
        public string FullName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("is_active")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Kept as a string, so the date text is neither parsed nor reformatted when read.
        /// </summary>
        [JsonProperty("dob")]
        public string Dob { get; set; }
        
        [JsonProperty("created_at")]
        public DateTimeOffset CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTimeOffset UpdatedAt { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// This absolute expiry time and the numeric ExpiredIn below are both read as sent, and
        /// nothing here derives one from the other.
        /// </summary>
        [JsonProperty("expired_at")]
        public DateTimeOffset ExpiredAt { get; set; }

        [JsonProperty("expired_in")]
        public long ExpiredIn { get; set; }

        [JsonProperty("bearer_active")]
        public bool BearerActive { get; set; }

        [JsonProperty("activation_key")]
        public string ActivationKey { get; set; }

        [JsonProperty("patient_id")]
        public string PatientId { get; set; }

        /// <summary>
        /// Unlike ProfilePicture, which stays a plain string, this value is read into a Uri.
        /// </summary>
        [JsonProperty("qr_image")]
        public Uri QrImage { get; set; }

        [JsonProperty("medical_record")]
        public string MedicalRecord { get; set; }

        [JsonProperty("profile_picture")]
        public string ProfilePicture { get; set; }

        /// <summary>
        /// This is the only camelCase key, so renaming it to the snake_case style of the others
        /// would stop it binding.
        /// </summary>
        [JsonProperty("isFirstLogin")]
        public bool IsFirstLogin { get; set; }

        /// <summary>
        /// A nested object that holds one register string.
        /// </summary>
        [JsonProperty("message_collection_point")]
        public UserCollectionPoint MessageCollectionPoint { get; set; }
    }
}

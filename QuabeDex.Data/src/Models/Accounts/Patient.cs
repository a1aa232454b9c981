/*
 * Holds a patient account as read from and written to JSON, with each property tied to its
 * snake_case key through Newtonsoft attributes. Family nests further Patient records, so a patient
 * can carry related members of the same shape. IsProfileComplete is computed from four of the
 * mapped fields rather than stored.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuabeDex.Data.Models.Accounts
{
    public class Patient : BaseModelWithCreatedDate
    {
        [JsonProperty("patient_id")]
        public string PatientId { get; set; }
        [JsonProperty("patient_card")]
        public Uri PatientCard { get; set; }
        [JsonProperty("patient_card_90")]
        public Uri PatientCard90 { get; set; }
        [JsonProperty("medical_record")]
        public string MedicalRecord { get; set; }
        [JsonProperty("related_to")]
        public string RelatedTo { get; set; }
        [JsonProperty("salutation")]
        public string Salutation { get; set; }
        [JsonProperty("first_name")]
        public string FirstName { get; set; }
        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }
        [JsonProperty("last_name")]
        public string LastName { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        /// <summary>
        /// Nullable, so an absent or null dob stays null, and IsProfileComplete counts that as
        /// incomplete.
        /// </summary>
        [JsonProperty("dob")]
        public DateTimeOffset? Dob { get; set; }
        [JsonProperty("address")]
        public string Address { get; set; }
        [JsonProperty("zip")]
        public string Zip { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("mobile")]
        public string Mobile { get; set; }
        [JsonProperty("gender")]
        public string Gender { get; set; }
        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("profile_picture")]
        public string ProfilePicture { get; set; }
        [JsonProperty("ktp")]
        public string KtpPicture { get; set; }
        [JsonProperty("qr_image")]
        public string QrImage { get; set; }
        /// <summary>
        /// NullValueHandling.Ignore drops the key when writing a null Family and skips a JSON null
        /// when reading.
        /// </summary>
        [JsonProperty("family", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<Patient> Family { get; set; }
        /// <summary>
        /// True only when Address, Mobile and Gender hold non-whitespace text and Dob has a value.
        /// For example, Address "Jl. 5", Dob set, Gender "M" and Mobile "  " gives false, because
        /// Mobile is whitespace.
        /// </summary>
        public bool IsProfileComplete => !(string.IsNullOrWhiteSpace(Address) || !Dob.HasValue || string.IsNullOrWhiteSpace(Mobile) || string.IsNullOrWhiteSpace(Gender));
    }
}

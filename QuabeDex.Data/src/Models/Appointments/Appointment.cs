/*
 * Appointment booking mapped from JSON, nesting the Patient, Doctor and Hospital records alongside
 * flat name and id fields. The flat FirstName, LastName, PatientId and DoctorId are mapped
 * separately from the nested objects, and nothing here keeps them in step. VisitType has no setter
 * or JSON key, so deserialization never sets it; it is recomputed from ServiceUnitId on each read.
 */
using QuabeDex.Common.Enums;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Data.Models.Hospitals;
using Newtonsoft.Json;
using System;

namespace QuabeDex.Data.Models.Appointments
{
    public class Appointment : BaseModelWithCreatedDate
    {
        [JsonProperty("appointment_id")]
        public string AppointmentId { get; set; }
        [JsonProperty("patient")]
        public Patient Patient { get; set; }
        [JsonProperty("first_name")]
        public string FirstName { get; set; }
        [JsonProperty("last_name")]
        public string LastName { get; set; }
        [JsonProperty("patient_id")]
        public string PatientId { get; set; }
        [JsonProperty("doctor_id")]
        public string DoctorId { get; set; }
        [JsonProperty("doctor")]
        public Doctor Doctor { get; set; }
        [JsonProperty("hospital")]
        public Hospital Hospital { get; set; }
        [JsonProperty("schedule_no")]
        public string ScheduleNo { get; set; }
        [JsonProperty("service_unit_id")]
        public string ServiceUnitId { get; set; }
        /// <summary>
        /// For example, "A101" gives Adult and "G502" gives Children, while "a101", an empty string
        /// or null all fall through to Online.
        /// </summary>
        public VisitType VisitType 
        {
            get
            {
                // Exact, case-sensitive match on the unit codes VisitType's descriptions hold; a null
                // or unknown unit id gives VisitType.Online.
                switch (ServiceUnitId)
                {
                    case "A101": return VisitType.Adult;
                    case "G502": return VisitType.Children;
                    default: return VisitType.Online;
                }
            }
        }
        [JsonProperty("email")]
        public string Email { get; set; }
        /// <summary>
        /// Not nullable, so an absent date leaves the default DateTimeOffset instead of null.
        /// </summary>
        [JsonProperty("appointment_date")]
        public DateTimeOffset AppointmentDate { get; set; }
        [JsonProperty("appointment_day")]
        public string AppointmentDay { get; set; }
        [JsonProperty("appointment_time")]
        public string AppointmentTime { get; set; }
        [JsonProperty("appointment_queue")]
        public long AppointmentQueue { get; set; }
        [JsonProperty("appointment_status")]
        public string AppointmentStatus { get; set; }
        /// <summary>
        /// The status comes twice: as display text in AppointmentStatus and as this enum;
        /// Newtonsoft maps a JSON number to the member with that value.
        /// </summary>
        [JsonProperty("appointment_status_id")]
        public AppointmentStatus AppointmentStatusId { get; set; }
        [JsonProperty("cancel_reason")]
        public string CancelReason { get; set; }
        [JsonProperty("follow_up_note")]
        public object FollowUpNote { get; set; }
        /// <summary>
        /// Both ratings stay null when the key is absent or null, which tells an unrated visit
        /// apart from a zero.
        /// </summary>
        [JsonProperty("rating")]
        public int? Rating { get; set; }
        [JsonProperty("rating_hospital")]
        public int? RatingHospital { get; set; }
        [JsonProperty("rating_message")]
        public string RatingMessage { get; set; }
        [JsonProperty("note")]
        public string Note { get; set; }
        [JsonProperty("device")]
        public string Device { get; set; }
        [JsonProperty("attachment")]
        public Uri[] Attachment { get; set; }
        [JsonProperty("message_collection_point")]
        public AppointmentCollectionPoint MessageCollectionPoint { get; set; }
    }
    /// <summary>
    /// Collection-point messages for the booking and for the rating, both kept as strings.
    /// </summary>
    public class AppointmentCollectionPoint
    {
        [JsonProperty("booking")]
        public string Booking { get; set; }
        [JsonProperty("rating")]
        public string Rating { get; set; }
    }
}

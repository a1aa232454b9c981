using Newtonsoft.Json;
using QuabeDex.Data.Models.Hospitals;
using System;
using System.Collections.Generic;

namespace QuabeDex.Data.Models.Doctors
{
    /// <summary>
    /// A doctor with the specialities and hospitals it works under and its weekly schedule rows.
    /// </summary>
    public class Doctor : BaseModelWithCreatedDate
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("image")]
        public Uri Image { get; set; }
        [JsonProperty("speciality")]
        public IEnumerable<Speciality> Speciality { get; set; }
        [JsonProperty("hospital")]
        public IEnumerable<Hospital> Hospital { get; set; }
        [JsonProperty("schedules")]
        public IEnumerable<DoctorHospitalSchedule> Schedules { get; set; }
        [JsonProperty("about")]
        public string About { get; set; }
        [JsonProperty("education")]
        public string Education { get; set; }
        [JsonProperty("fellowship")]
        public string Fellowship { get; set; }
        [JsonProperty("organization")]
        public string Organization { get; set; }
        [JsonProperty("publication")]
        public string Publication { get; set; }
    }

    /// <summary>
    /// One weekly row of a doctor's practice: the day and hours at one hospital. The hospital id is
    /// text, as the detail page compares it with its own string ids.
    /// </summary>
    public class DoctorHospitalSchedule
    {
        [JsonProperty("hospital_id")]
        public string HospitalId { get; set; }
        [JsonProperty("hospital_name")]
        public string HospitalName { get; set; }
        [JsonProperty("day")]
        public string Day { get; set; }
        [JsonProperty("time_start")]
        public string TimeStart { get; set; }
        [JsonProperty("time_end")]
        public string TimeEnd { get; set; }
    }

    /// <summary>
    /// A date the doctor can be booked on, with the times offered that day.
    /// </summary>
    public class DoctorSchedule
    {
        [JsonProperty("date")]
        public DateTimeOffset Date { get; set; }
        [JsonProperty("time")]
        public IEnumerable<string> Time { get; set; }
    }

    public class Speciality : BaseModel
    {
        [JsonProperty("title")]
        public string Title { get; set; }
    }
}

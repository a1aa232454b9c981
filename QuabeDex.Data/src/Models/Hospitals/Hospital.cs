using Newtonsoft.Json;
using QuabeDex.Data.Models.Doctors;
using System;
using System.Collections.Generic;

namespace QuabeDex.Data.Models.Hospitals
{
    /// <summary>
    /// A clinic location with its address, contact, opening hours and, on the detail call, its
    /// gallery, nearby facilities, doctors and services.
    /// </summary>
    public class Hospital : BaseModel
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("clinic_name")]
        public string ClinicName { get; set; }
        /// <summary>
        /// The street address ("alamat").
        /// </summary>
        [JsonProperty("alamat")]
        public string Alamat { get; set; }
        /// <summary>
        /// One or more numbers separated by commas.
        /// </summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("latitude")]
        public double Latitude { get; set; }
        [JsonProperty("longitude")]
        public double Longitude { get; set; }
        /// <summary>
        /// One line of opening hours per entry, shown as sent.
        /// </summary>
        [JsonProperty("operational_time")]
        public IEnumerable<string> OperationalTime { get; set; }
        [JsonProperty("galleries")]
        public IEnumerable<HospitalGallery> Galleries { get; set; }
        [JsonProperty("nearby_facilities")]
        public IEnumerable<NearbyFacility> NearbyFacilities { get; set; }
        [JsonProperty("doctors")]
        public IEnumerable<Doctor> Doctors { get; set; }
        [JsonProperty("services")]
        public IEnumerable<Service> Services { get; set; }
    }

    public class HospitalGallery
    {
        [JsonProperty("image")]
        public Uri Image { get; set; }
    }

    /// <summary>
    /// A place near a hospital; a zero coordinate means its position is unknown.
    /// </summary>
    public class NearbyFacility
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("image")]
        public Uri Image { get; set; }
        [JsonProperty("latitude")]
        public double Latitude { get; set; }
        [JsonProperty("longitude")]
        public double Longitude { get; set; }
    }

    /// <summary>
    /// A group of clinic services; its Services are the bookable service categories.
    /// </summary>
    public class Service : BaseModel
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("services")]
        public IEnumerable<ServiceCategory> Services { get; set; }
    }

    /// <summary>
    /// One clinic service with its description, cost estimate, "I am interested" form flag and the
    /// links offered once the form is sent.
    /// </summary>
    public class ServiceCategory : BaseModel
    {
        [JsonProperty("id_service_category")]
        public long IdServiceCategory { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("image")]
        public Uri Image { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("is_form_enable")]
        public bool IsFormEnable { get; set; }
        [JsonProperty("service_cost_estimate")]
        public ServiceCostEstimate ServiceCostEstimate { get; set; }
        [JsonProperty("after_survey_button")]
        public IEnumerable<AppLink> AfterSurveyButton { get; set; }
    }

    public class ServiceCostEstimate : BaseModel
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
    }
}

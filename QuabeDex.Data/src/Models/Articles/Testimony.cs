/*
 * Testimonial entry mapped from JSON, with author details, text content, an optional video link,
 * an image and an Order number.
 */
using Newtonsoft.Json;
using System;

namespace QuabeDex.Data.Models.Articles
{
    public class Testimony : BaseObjectModelWithCreatedDate
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("hospital_description")]
        public string HospitalDescription { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        /// <summary>
        /// Gender arrives twice, as an int code here and as display text in GenderLabel; nothing
        /// here derives one from the other.
        /// </summary>
        [JsonProperty("gender")]
        public int Gender { get; set; }
        [JsonProperty("gender_label")]
        public string GenderLabel { get; set; }
        /// <summary>
        /// Not nullable, unlike Patient.Dob, so an absent key leaves the default DateTimeOffset
        /// rather than null.
        /// </summary>
        [JsonProperty("dob")]
        public DateTimeOffset Dob { get; set; }
        [JsonProperty("content")]
        public string Content { get; set; }
        [JsonProperty("youtube_url")]
        public Uri YoutubeUrl { get; set; }
        [JsonProperty("image")]
        public Uri Image { get; set; }
        [JsonProperty("order")]
        public int Order { get; set; }
    }
}

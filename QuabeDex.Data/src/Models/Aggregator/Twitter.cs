/*
 * A social feed post mapped from JSON, with author details, text content, a list of Media
 * attachments and three engagement counts held as long. Media entries are plain records whose Type
 * and Source are free strings taken as sent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace QuabeDex.Data.Models.Aggregator
{
    public class Twitter : BaseObjectModelWithCreatedDate
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("post_id")]
        public string PostId { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("full_name")]
        public string FullName { get; set; }
        [JsonProperty("user_thumb")]
        public string UserThumb { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        /// <summary>
        /// Stays null when the key is absent, so readers must check it before iterating.
        /// </summary>
        [JsonProperty("media")]
        public List<Media> Media { get; set; }
        [JsonProperty("content")]
        public string Content { get; set; }
        [JsonProperty("comment")]
        public long Comment { get; set; }
        [JsonProperty("like")]
        public long Like { get; set; }
        [JsonProperty("retweet")]
        public long Retweet { get; set; }
    }

    /// <summary>
    /// One attachment of a post; MediaId is held as a double rather than an integer or string.
    /// </summary>
    public class Media
    {
        [JsonProperty("media_id")]
        public double MediaId { get; set; }
        [JsonProperty("source")]
        public string Source { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}

using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lorvobex.Common.Models
{
    /// <summary>
    /// One page of a list; HasMorePage tells whether a next page can be asked for.
    /// </summary>
    public class BasePaginationResponse<T>
    {
        [JsonProperty("items")]
        public IList<T> Items { get; set; }

        [JsonProperty("has_more_page")]
        public bool HasMorePage { get; set; }
    }
}

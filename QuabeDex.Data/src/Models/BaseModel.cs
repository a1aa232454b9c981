using Newtonsoft.Json;
using System;

namespace QuabeDex.Data.Models
{
    /// <summary>
    /// The numeric id every server object carries; the caches key on it.
    /// </summary>
    public class BaseModel
    {
        [JsonProperty("id")]
        public long Id { get; set; }
    }

    /// <summary>
    /// A model with the server's created and updated stamps; a changed UpdatedAt marks a changed item.
    /// </summary>
    public class BaseModelWithCreatedDate : BaseModel
    {
        [JsonProperty("created_at")]
        public DateTimeOffset CreatedAt { get; set; }
        [JsonProperty("updated_at")]
        public DateTimeOffset UpdatedAt { get; set; }
    }

    /// <summary>
    /// A model the user can mark read or unread, such as an inbox message.
    /// </summary>
    public class BaseModelWithReadStatus : BaseModelWithCreatedDate
    {
        [JsonProperty("is_read")]
        public bool IsRead { get; set; }
    }

    public class BaseObjectModel : BaseModel
    {
    }

    public class BaseObjectModelWithCreatedDate : BaseModelWithCreatedDate
    {
    }
}

using QuabeDex.Data.Models;
using System.Collections.Generic;

namespace QuabeDex.Data.Comparers
{
    /// <summary>
    /// Treats two models as equal when their UpdatedAt values match.
    /// </summary>
    public class ModelWithUpdatedDateComparer : IEqualityComparer<BaseModelWithCreatedDate>
    {
        public bool Equals(BaseModelWithCreatedDate x, BaseModelWithCreatedDate y) => x.UpdatedAt == y.UpdatedAt;

        /// <summary>
        /// The hash is taken from UpdatedAt, matching equality.
        /// </summary>
        public int GetHashCode(BaseModelWithCreatedDate obj) => obj.UpdatedAt.GetHashCode();
    }
}

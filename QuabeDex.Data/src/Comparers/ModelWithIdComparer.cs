/*
 * Treats two models as equal when their Id values match, and hashes by Id cast to int.
 */
using QuabeDex.Data.Models;
using System.Collections.Generic;

namespace QuabeDex.Data.Comparers
{
    public class ModelWithIdComparer : IEqualityComparer<BaseModel>
    {
        public bool Equals(BaseModel x, BaseModel y) => x.Id == y.Id;

        public int GetHashCode(BaseModel obj) => (int)obj.Id;
    }
}

using System;

namespace Lorvobex.Common.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// The first word of a name, e.g. "Ann Lee" gives "Ann"; null or blank gives an empty string.
        /// </summary>
        public static string ToFirstWordName(string name) =>
            string.IsNullOrWhiteSpace(name) ? string.Empty : name.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0];
    }
}

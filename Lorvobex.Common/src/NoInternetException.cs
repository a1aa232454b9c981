using System;

namespace Lorvobex.Common
{
    /// <summary>
    /// Thrown instead of calling the API when the device has no network access.
    /// </summary>
    public class NoInternetException : Exception
    {
    }
}

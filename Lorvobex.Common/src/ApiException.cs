using System;
using Lorvobex.Common.Models;

namespace Lorvobex.Common
{
    /// <summary>
    /// A call the server answered with IsSuccess false; the message is the server's alert text.
    /// </summary>
    public class ApiException : Exception
    {
        public Alert Alert { get; }

        public ApiException(Alert alert) : base(alert?.Message)
        {
            Alert = alert;
        }
    }
}

using System;
using System.Net;
using Lorvobex.Common.Helpers;
using Lorvobex.Common.Models;

namespace Lorvobex.Common
{
    public static class ValidationHelper
    {
        /// <summary>
        /// Throws ApiException with the server's alert when the call failed; otherwise gives the payload.
        /// </summary>
        public static T EnsureSuccessAndValidStatusCode<T>(this BaseResponse<T> response) => response.EnsureSuccessStatusCode();

        /// <summary>
        /// True when the server refused the session's credentials (HTTP 401).
        /// </summary>
        public static bool IsInvalidCredentialException(Exception exception) =>
            exception is Refit.ApiException apiException && apiException.StatusCode == HttpStatusCode.Unauthorized;
    }
}

using Lorvobex.Common.Models;

namespace Lorvobex.Common.Helpers
{
    public static class ResponseHelper
    {
        /// <summary>
        /// Throws ApiException with the server's alert when IsSuccess is false; otherwise gives Data.
        /// </summary>
        public static T EnsureSuccessStatusCode<T>(this BaseResponse<T> response)
        {
            if (!response.IsSuccess)
                throw new ApiException(response.Alert);
            return response.Data;
        }
    }
}

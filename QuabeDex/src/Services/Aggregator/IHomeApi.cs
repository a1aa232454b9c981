/*
 * Declares the Refit call that fetches the home screen's header banners as one paged response.
 */
using QuabeDex.Data.Models.Aggregator;
using Lorvobex.Common.Models;
using Refit;
using System;

namespace QuabeDex.Services.Aggregator
{
    public interface IHomeApi
    {
        [Get("/header_banner")]
        IObservable<BaseResponse<BasePaginationResponse<HeaderBanner>>> GetHeaderBanner();
    }
}

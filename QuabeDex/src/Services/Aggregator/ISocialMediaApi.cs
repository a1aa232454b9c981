using QuabeDex.Data.Models.Aggregator;
using Lorvobex.Common.Models;
using Refit;
using System;

namespace QuabeDex.Services.Aggregator
{
    /// <summary>
    /// The clinic's social media posts gathered by the server, newest first.
    /// </summary>
    public interface ISocialMediaApi
    {
        [Get("/aggregator")]
        IObservable<BaseResponse<BasePaginationResponse<Twitter>>> GetAggregatorSocialMedia(int page, [AliasAs("per_page")] int? perPage);
    }
}

/*
 * Refit call for FAQs that takes no paging arguments but still returns a paginated envelope.
 */
using QuabeDex.Data.Models.Faqs;
using Lorvobex.Common.Models;
using Refit;
using System;

namespace QuabeDex.Services.Faqs
{
    public interface IFaqApi
    {
        [Get("/faq")]
        IObservable<BaseResponse<BasePaginationResponse<Faq>>> GetFaq();
    }
}

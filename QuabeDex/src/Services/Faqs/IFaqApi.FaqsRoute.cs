/*
 * Declares the authenticated GET route that returns the paginated FAQ list.
 */
using System;
using QuabeDex.Data.Models.Faqs;
using Lorvobex.Common.Models;
using Refit;

namespace QuabeDex.Services.Faqs
{
    [Headers("Authorization: Bearer")]
    public interface IFaqApi
    {
        [Get("/faqs")]
        IObservable<BaseResponse<BasePaginationResponse<Faq>>> GetFaq();
    }
}

/*
 * Contract for a single promo: GetDetailPromo returns it as News, with withCache defaulting to
 * true, and PostFormPromo submits a form for it.
 */
using QuabeDex.Data.Models.Articles;
using Lorvobex.Common.Models;
using System;

namespace QuabeDex.Services.Articles
{
    public interface IPromoService
    {
        IObservable<News> GetDetailPromo(long promoId, bool withCache = true);

        IObservable<BaseResponse<object>> PostFormPromo(long promoId, string fullName, string email, string mobile, string userId);
    }
}

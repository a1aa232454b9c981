/*
 * Contract for loyalty: three list loaders, for own vouchers, redeemable vouchers and histories,
 * each yield only Unit. They sit beside one CanLoadMore and one Loyalties cache, and the redeem
 * calls yield strings.
 */
using QuabeDex.Data.Models.Loyalties;
using System;
using System.Reactive;

namespace QuabeDex.Services.Loyalties
{
    public interface ILoyaltyService
    {
        bool CanLoadMore { get; }

        IObservable<Unit> ShowReferralCode(string referralCode, int referralPoint, Uri link);

        IObservable<Unit> GetMyVouchers(int page = 1, int? perPage = null, string search = null);

        IObservable<Unit> GetRedeems(int page = 1, int? perPage = null, string search = null);

        IObservable<Unit> GetHistories(int page = 1, int? perPage = null, string search = null);

        IObservable<string> RedeemVoucher(string voucher);

        IObservable<string> RedeemMyVoucher(string voucherCode);

        /// <summary>
        /// This cache is keyed by string, unlike the long-keyed caches of the other services.
        /// </summary>
        DynamicData.IObservableCache<LoyaltyItem, string> Loyalties { get; }

        void Clear();
    }
}

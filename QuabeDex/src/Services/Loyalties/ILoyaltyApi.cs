/*
 * Refit declarations for the loyalty features. Every call sends the fixed token header and posts a
 * serialised [Body] object instead of query values.
 */
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Data.Models.Loyalties;
using Lorvobex.Common.Models;
using Refit;
using System;

namespace QuabeDex.Services.Loyalties
{
    public interface ILoyaltyApi
    {
        /// <summary>
        /// Histories, redeemable vouchers and own vouchers all take a CollectionModel, so any
        /// paging or search values have to travel inside that body.
        /// </summary>
        [Post("/show-histories")]
        [Headers("token: 123")]
        IObservable<BaseResponse<BasePaginationResponse<History>>> GetHistories([Body] CollectionModel body);

        [Post("/list-vouchers")]
        [Headers("token: 123")]
        IObservable<BaseResponse<BasePaginationResponse<Voucher>>> GetRedeems([Body] CollectionModel body);

        [Post("/list-redeem-vouchers")]
        [Headers("token: 123")]
        IObservable<BaseResponse<BasePaginationResponse<Voucher>>> GetMyVouchers([Body] CollectionModel body);

        /// <summary>
        /// RedeemVoucher and RedeemMyVoucher post different body types to different routes.
        /// </summary>
        [Post("/redeem-voucher")]
        [Headers("token: 123")]
        IObservable<BaseResponse<object>> RedeemVoucher([Body] RedeemVoucher voucher);

        [Post("/set-as-redeem")]
        [Headers("token: 123")]
        IObservable<BaseResponse<object>> RedeemMyVoucher([Body] RedeemVoucherCode voucher);
    }
}

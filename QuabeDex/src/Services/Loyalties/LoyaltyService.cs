/*
 * Keeps one keyed cache of loyalty entries that callers observe through Loyalties: a referral
 * code, the user's vouchers, redeemable vouchers, point history and placeholder messages. Each
 * paged Get method asks Akavache's LocalMachine cache for a stored page and a freshly fetched one,
 * maps the results to LoyaltyItem and passes them, with the page number, to
 * UpdateSourceCacheUsingUpdatedAtAndLoyaltyType. CanLoadMore is one flag shared by all three
 * lists, so it reflects whichever fetch finished last. The two redeem calls go straight to the API
 * and return the server's alert message without touching the cache.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Refit;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using DynamicData;
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Data.Models.Loyalties;
using QuabeDex.Extensions;
using Lorvobex.Common;
using System.Reactive.Disposables;
using Splat;
using Lorvobex.ServiceBaseModule;
using Xamarin.Essentials;
using Akavache;
using QuabeDex.Resx;
using QuabeDex.Commons;

namespace QuabeDex.Services.Loyalties
{
    public class LoyaltyService : ReactiveObject, ILoyaltyService, IDisposable
    {
        /// <summary>
        /// Keyed by LoyaltyItem.Uuid, so items of every loyalty type share one key space and each
        /// Uuid holds a single item.
        /// </summary>
        private readonly SourceCache<LoyaltyItem, string> _InternalSourceCache;
        private readonly IApiService<ILoyaltyApi> _ApiService;

        /// <summary>
        /// Prefixes for the Akavache keys; the paged methods append page, perPage and, except for
        /// history, search.
        /// </summary>
        private const string KeyMyVoucher = "loyalty-voucher";
        private const string KeyRedeem = "loyalty-redeem";
        private const string KeyHistory = "loyalty-history";

        /// <summary>
        /// An injected API service takes precedence; with null the constructor resolves one from
        /// the Splat locator, so a registration must exist before construction.
        /// </summary>
        public LoyaltyService(IApiService<ILoyaltyApi> apiService = null)
        {
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<ILoyaltyApi>>();

            _InternalSourceCache = new SourceCache<LoyaltyItem, string>(x => x.Uuid);
        }

        /// <summary>
        /// Exposes the source cache only as its read-only interface, so items change only through
        /// the methods here.
        /// </summary>
        public IObservableCache<LoyaltyItem, string> Loyalties => _InternalSourceCache;

        /// <summary>
        /// Written by each fetch and by ShowReferralCode; no method here reads it.
        /// </summary>
        public bool CanLoadMore { get; private set; }

        public void Clear()
        {
            _InternalSourceCache.Clear();
        }

        #region Show Code from Profile
        /// <summary>
        /// Shows the referral code as a single cache item with no request: it sets CanLoadMore to
        /// false and returns an observable that emits once.
        /// </summary>
        public IObservable<Unit> ShowReferralCode(string referralCode, int referralPoint, Uri link)
        {
            CanLoadMore = false;

            _InternalSourceCache.UpdateSourceCacheUsingUpdatedAtAndLoyaltyType(new[]
            {
                new LoyaltyItem
                {
                    // The referral code itself is the item's key, and the point count is stored as
                    // text in PointIn.
                    Type = LoyaltyType.ReferralCode,
                    Uuid = referralCode,
                    PointIn = referralPoint.ToString(),
                    Link = link
                }
            });

            return Observable.Return(Unit.Default);
        }
        #endregion

        #region My Vouchers
        /// <summary>
        /// The network check throws when the factory runs, before any request is made. perPage is
        /// not sent; it only shapes the cache key built by GetMyVouchers.
        /// </summary>
        private IObservable<IEnumerable<Voucher>> FetchMyVouchers(int page, int? perPage, string search)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated.GetMyVouchers(new CollectionModel
            {
                Page = page,
                Query = search
            })
                .Select(response =>
                {
                    // The status check runs before response.Data is read for the paging flag and
                    // items.
                    response.EnsureSuccessAndValidStatusCode();

                    CanLoadMore = response.Data.HasMorePage;
                    // Raised by hand because CanLoadMore is a plain auto-property, not a reactive
                    // one.
                    this.RaisePropertyChanged(nameof(CanLoadMore));

                    return response.Data.Items;
                });
        }

        public IObservable<Unit> GetMyVouchers(int page = 1, int? perPage = null, string search = null)
        {
            // GetAndFetchLatest can emit twice, first the stored page and then the fetched one, so
            // the Select below may run twice per call. Example key for page 2 with perPage and search
            // null: "loyalty-voucher?page=2&perPage=&search=".
            return BlobCache.LocalMachine.GetAndFetchLatest(string.Format("{0}?page={1}&perPage={2}&search={3}", KeyMyVoucher, page, perPage, search), () => FetchMyVouchers(page, perPage, search))
                .Select(x =>
                {
                    // An empty first page becomes one Message item saying there are no vouchers.
                    // An empty later page takes the else branch and passes an empty sequence with
                    // its page number.
                    if (!x.Any() && page == 1)
                    {
                        _InternalSourceCache.UpdateSourceCacheUsingUpdatedAtAndLoyaltyType(new[]
                        {
                            new LoyaltyItem
                            {
                                // A fresh Guid gives the placeholder a key that differs from every
                                // voucher Id.
                                Type = LoyaltyType.Message,
                                Uuid = Guid.NewGuid().ToString(),
                                Message = AppResources.NO_VOUCHER
                            }
                        });
                    }
                    else
                    {
                        // Voucher Ids become the string keys; this mapping carries VoucherStatus
                        // and VoucherCode but not Tiers.
                        _InternalSourceCache.UpdateSourceCacheUsingUpdatedAtAndLoyaltyType(x.Select(y => new LoyaltyItem
                        {
                            Type = LoyaltyType.MyVoucher,
                            Uuid = y.Id.ToString(),
                            UpdatedAt = y.UpdatedAt,
                            VoucherName = y.VoucherName,
                            VoucherAlias = y.VoucherAlias,
                            VoucherPoint = y.VoucherPoint,
                            VoucherStatus = y.VoucherStatus,
                            VoucherCode = y.VoucherCode,
                            Subtitle = y.Subtitle,
                            ImageFullPath = y.ImageFullPath,
                            HowToUse = y.HowToUse,
                            ActiveDate = y.ActiveDate,
                            ExpiredDate = y.ExpiredDate,
                            Link=y.Link
                        }), page, true);
                    } 
                    
                    return Unit.Default;
                });
        }
        #endregion

        #region Redeems
        /// <summary>
        /// Same shape as FetchMyVouchers, calling GetRedeems: throws when there is no network,
        /// sends page and search, and updates CanLoadMore from the response.
        /// </summary>
        private IObservable<IEnumerable<Voucher>> FetchRedeems(int page, int? perPage, string search)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated.GetRedeems(new CollectionModel
            {
                Page = page,
                Query = search
            })
                .Select(response =>
                {
                    response.EnsureSuccessAndValidStatusCode();

                    CanLoadMore = response.Data.HasMorePage;
                    this.RaisePropertyChanged(nameof(CanLoadMore));

                    return response.Data.Items;
                });
        }

        public IObservable<Unit> GetRedeems(int page = 1, int? perPage = null, string search = null)
        {
            // Example key for page 1 with perPage 20 and search "gift":
            // "loyalty-redeem?page=1&perPage=20&search=gift".
            return BlobCache.LocalMachine.GetAndFetchLatest(string.Format("{0}?page={1}&perPage={2}&search={3}", KeyRedeem, page, perPage, search), () => FetchRedeems(page, perPage, search))
                .Select(x =>
                {
                    // An empty first page shows the same no-voucher message as the My Vouchers
                    // list.
                    if (!x.Any() && page == 1)
                    {
                        _InternalSourceCache.UpdateSourceCacheUsingUpdatedAtAndLoyaltyType(new[]
                        {
                            new LoyaltyItem
                            {
                                Type = LoyaltyType.Message,
                                Uuid = Guid.NewGuid().ToString(),
                                Message = AppResources.NO_VOUCHER
                            }
                        });
                    }
                    else
                    {
                        // Unlike My Vouchers, this mapping carries Tiers and leaves out
                        // VoucherStatus and VoucherCode.
                        _InternalSourceCache.UpdateSourceCacheUsingUpdatedAtAndLoyaltyType(x.Select(y => new LoyaltyItem
                        {
                            Type = LoyaltyType.Redeem,
                            Uuid = y.Id.ToString(),
                            UpdatedAt = y.UpdatedAt,
                            VoucherName = y.VoucherName,
                            VoucherAlias = y.VoucherAlias,
                            VoucherPoint = y.VoucherPoint,
                            Subtitle = y.Subtitle,
                            ImageFullPath = y.ImageFullPath,
                            HowToUse = y.HowToUse,
                            ActiveDate = y.ActiveDate,
                            ExpiredDate = y.ExpiredDate,
                            Link = y.Link,
                            Tiers=y.Tiers
                        }), page, true);
                    }

                    return Unit.Default;
                });
        }
        #endregion

        #region History
        /// <summary>
        /// Same shape as the voucher fetches, but returns History records from GetHistories.
        /// </summary>
        private IObservable<IEnumerable<History>> FetchHistories(int page, int? perPage, string search)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated.GetHistories(new CollectionModel
            {
                Page = page,
                Query = search
            })
                .Select(response =>
                {
                    response.EnsureSuccessAndValidStatusCode();

                    CanLoadMore = response.Data.HasMorePage;
                    this.RaisePropertyChanged(nameof(CanLoadMore));

                    return response.Data.Items;
                });
        }

        public IObservable<Unit> GetHistories(int page = 1, int? perPage = null, string search = null)
        {
            // The key holds only page and perPage: for page 3 with perPage null it is
            // "loyalty-history?page=3&perPage=". Calls that differ only in search therefore read
            // the same stored entry before the fetch result arrives.
            return BlobCache.LocalMachine.GetAndFetchLatest(string.Format("{0}?page={1}&perPage={2}", KeyHistory, page, perPage), () => FetchHistories(page, perPage, search))
                .Select(x =>
                {
                    // An empty first page becomes a single no-history message item with a Guid
                    // key.
                    if (!x.Any() && page == 1)
                    {
                        _InternalSourceCache.UpdateSourceCacheUsingUpdatedAtAndLoyaltyType(new[]
                        {
                            new LoyaltyItem
                            {
                                Type = LoyaltyType.Message,
                                Uuid = Guid.NewGuid().ToString(),
                                Message = AppResources.NO_HISTORY
                            }
                        });
                    }
                    else
                    {
                        // History entries keep their own Uuid, and CreatedAt fills both CreatedAt
                        // and UpdatedAt, so the update helper gets a timestamp for every history
                        // item.
                        _InternalSourceCache.UpdateSourceCacheUsingUpdatedAtAndLoyaltyType(x.Select(y => new LoyaltyItem
                        {
                            Type = LoyaltyType.History,
                            CreatedAt = y.CreatedAt,
                            Uuid = y.Uuid,
                            Action = y.Action,
                            PointIn = y.PointIn,
                            PointOut = y.PointOut,
                            UpdatedAt = y.CreatedAt,
                            Message = y.Message
                        }), page, true);
                    }

                    return Unit.Default;
                });
        }
        #endregion

        /// <summary>
        /// The network check runs when this method is called, so with no connection the exception
        /// reaches the caller directly rather than through the observable.
        /// </summary>
        public IObservable<string> RedeemVoucher(string voucher)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated.RedeemVoucher(new RedeemVoucher
            {
                Voucher = voucher
            })
                .Select(response =>
                {
                    response.EnsureSuccessAndValidStatusCode();

                    // Yields the server's alert text after the status check; the local cache is
                    // left as it was, so lists change only after the next Get call.
                    return response.Alert.Message;
                });
        }

        /// <summary>
        /// Same flow as RedeemVoucher, but sends the code in a RedeemVoucherCode body to
        /// RedeemMyVoucher.
        /// </summary>
        public IObservable<string> RedeemMyVoucher(string voucherCode)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoInternetException();
            }

            return _ApiService.UserInitiated.RedeemMyVoucher(new RedeemVoucherCode
            {
                VoucherCode = voucherCode
            })
                .Select(response =>
                {
                    response.EnsureSuccessAndValidStatusCode();

                    return response.Alert.Message;
                });
        }

        #region Dispose
        /// <summary>
        /// Standard dispose pattern: the managed cache is released and finalization is suppressed,
        /// since no finalizer work remains.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the source cache ends the Loyalties stream for its subscribers, so the
                // service should not be used afterwards.
                _InternalSourceCache?.Dispose();
            }
        }
        #endregion
    }
}

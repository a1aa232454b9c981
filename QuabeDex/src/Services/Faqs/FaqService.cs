/*
 * Loads the FAQ list, serving any copy cached under the fixed key "getfaq" in Akavache's
 * local-machine store and then refreshing it from the FAQ API.
 */
using Akavache;
using QuabeDex.Commons;
using QuabeDex.Data.Models.Faqs;
using Lorvobex.Common;
using Lorvobex.Common.Models;
using Lorvobex.ServiceBaseModule;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Xamarin.Essentials;

namespace QuabeDex.Services.Faqs
{
    public class FaqService : IFaqService
    {
        private readonly IApiService<IFaqApi> _ApiService;

        public FaqService(IApiService<IFaqApi> apiService = null)
        {
            _ApiService = apiService ?? Splat.Locator.Current.GetService<IApiService<IFaqApi>>();
        }

        public IObservable<IEnumerable<Faq>> GetFaq()
        {
            // Only the page's Items are cached and returned. If EnsureSuccessAndValidStatusCode
            // yields null, null is emitted instead of a list.
            return BlobCache.LocalMachine.GetAndFetchLatest("getfaq",
                () => _ApiService.UserInitiated
                .GetFaq().Select(v => v.EnsureSuccessAndValidStatusCode()?.Items));
        }
    }
}

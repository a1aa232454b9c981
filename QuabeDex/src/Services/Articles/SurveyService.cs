/*
 * Loads survey details from the articles API, either directly or through Akavache's local-machine
 * cache, following the same flow as the promo service with its own key prefix.
 */
using QuabeDex.Commons;
using QuabeDex.Data.Models.Articles;
using System;
using Akavache;
using Lorvobex.Common;
using Lorvobex.Common.Models;
using System.Reactive.Linq;
using Splat;
using Lorvobex.ServiceBaseModule;
using Xamarin.Essentials;
using Lorvobex.AuthenticationService;

namespace QuabeDex.Services.Articles
{
    public class SurveyService : ISurveyService
    {
        private readonly IApiService<IArticlesAPI> _ApiService;
        /// <summary>
        /// Cache keys take the form "survey/7" for survey 7.
        /// </summary>
        private const string Key = "survey";

        public SurveyService(IApiService<IArticlesAPI> apiService = null)
        {
            // Use passed api or default resolved
            _ApiService = apiService ?? Locator.Current.GetService<IApiService<IArticlesAPI>>();
        }

        /// <summary>
        /// Function to fetch detail of survey
        /// </summary>
        IObservable<Survey> FetchDetailSurvey(long surveyId)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                // Without network access this throws immediately, so an uncached GetDetailSurvey
                // call fails before any observable exists.
                throw new NoInternetException();
            }
            return _ApiService.UserInitiated.GetDetailSurvey(surveyId)
                .Select(x => ValidationHelper.EnsureSuccessAndValidStatusCode(x));
        }

        /// <summary>
        /// Function to fetch detail of survey
        /// </summary>
        public IObservable<Survey> GetDetailSurvey(long surveyId, bool withCache = true)
        {
            if (withCache)
            {
                // Subscribers should expect up to two values, the cached survey and then the fresh
                // one.
                return BlobCache.LocalMachine.GetAndFetchLatest($"{Key}/{surveyId}", () => FetchDetailSurvey(surveyId));
            }

            // This path skips the cache entirely, so nothing is read or stored.
            return FetchDetailSurvey(surveyId);

        }

    }
}

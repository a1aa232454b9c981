/*
 * Refit declarations for the information calls: contact form, about page, service categories,
 * terms, insurance and the service form. Each result is wrapped in BaseResponse.
 */
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.Data.Models.Informations;
using Lorvobex.Common.Models;
using Refit;
using System;

namespace QuabeDex.Services.Informations
{
    public interface IInformationApi
    {
        /// <summary>
        /// None of these fields appear in the route, so Refit sends them as query values, with
        /// fullName renamed to full_name.
        /// </summary>
        [Post("/contact-us")]
        IObservable<BaseResponse<object>> SendMessage([AliasAs("full_name")]string fullName, string email, string message, string phone, string address);
        
        [Get("/about-us")]
        IObservable<BaseResponse<WhyBelbelor>> GetAboutUs();

        /// <summary>
        /// show_mode=full is fixed in the route, so callers cannot change it.
        /// </summary>
        [Get("/service_category?show_mode=full")]
        IObservable<BaseResponse<BasePaginationResponse<Data.Models.Hospitals.Service>>> GetServiceCategory();

        /// <summary>
        /// The terms come back as a News item.
        /// </summary>
        [Get("/page/terms-and-conditions")]
        IObservable<BaseResponse<News>> GetTermsAndConditions();

        [Get("/insurance")]
        IObservable<BaseResponse<BasePaginationResponse<News>>> GetInsurance(int? page, [AliasAs("per_page")]int? perPage);

        /// <summary>
        /// id is a string here and fills the path.
        /// </summary>
        [Get("/insurance/detail/{id}")]
        IObservable<BaseResponse<News>> GetInscuranceDetail(string id);

        /// <summary>
        /// userId defaults to null and is then left out; serviceId is sent as id.
        /// </summary>
        [Post("/post-survey/service")]
        IObservable<BaseResponse<object>> SendFormService([AliasAs("id")]long serviceId,
            [AliasAs("full_name")]string fullName, string email, string mobile, [AliasAs("user_id")]string userId = null);
    }
}

/*
 * Refit declarations of the HTTP endpoints for news, blog posts, promos, events, surveys and
 * related content. Each method maps to one route and returns an observable of the server's wrapped
 * response. List endpoints take a page number and an optional per_page and return a pagination
 * wrapper. Detail endpoints fill a path segment with an id.
 */
using QuabeDex.Data.Models.Articles;
using Lorvobex.Common.Models;
using Refit;
using System;

namespace QuabeDex.Services.Articles
{
    public interface IArticlesAPI
    {
        /// <summary>
        /// A null perPage is skipped by Refit when it builds the query string, so no page size is
        /// sent.
        /// </summary>
        [Get("/news")]
        IObservable<BaseResponse<BasePaginationResponse<News>>> GetNews(int page, [AliasAs("per_page")]int? perPage);

        /// <summary>
        /// categoryId is sent under the category query key, and passing null leaves that filter
        /// out.
        /// </summary>
        [Get("/post")]
        IObservable<BaseResponse<BasePaginationResponse<News>>> GetBlog(int page, [AliasAs("per_page")]int? perPage, [AliasAs("category")]long? categoryId);

        [Get("/testimony")]
        IObservable<BaseResponse<BasePaginationResponse<Testimony>>> GetTestimonies(int page, [AliasAs("per_page")] int? perPage);

        [Get("/knowledge_base")]
        IObservable<BaseResponse<BasePaginationResponse<News>>> GetKnowledgeBase(int page, [AliasAs("per_page")] int? perPage);

        /// <summary>
        /// Unless the caller overrides it, parent is sent as the literal text (null). The default
        /// is a string, not a null value, so it is not dropped from the query.
        /// </summary>
        [Get("/matapedia")]
        IObservable<BaseResponse<BasePaginationResponse<Magazine>>> GetMatapedia(int page, [AliasAs("per_page")] int? perPage, string parent = "(null)");

        [Get("/healthy_tips")]
        IObservable<BaseResponse<BasePaginationResponse<News>>> GetHealthyTips(int page, [AliasAs("per_page")] int? perPage, string parent = "(null)");

        [Get("/magazine")]
        IObservable<BaseResponse<BasePaginationResponse<Magazine>>> GetMagazines(int page, [AliasAs("per_page")] int? perPage, string parent = "(null)");

        [Get("/banner")]
        IObservable<BaseResponse<BasePaginationResponse<Banner>>> GetBanners(int page, [AliasAs("per_page")] int? perPage);

        [Get("/promo")]
        IObservable<BaseResponse<BasePaginationResponse<News>>> GetPromos(int page, [AliasAs("per_page")] int? perPage);

        /// <summary>
        /// The promo_id placeholder in the route is filled from promoId through the alias.
        /// </summary>
        [Get("/promo/detail/{promo_id}")]
        IObservable<BaseResponse<News>> GetDetailPromo([AliasAs("promo_id")]long promoId);

        /// <summary>
        /// The parameters are sent under the names full_name and user_id, and userId defaults to
        /// null.
        /// </summary>
        [Post("/post-survey/promo")]
        IObservable<BaseResponse<object>> SendFormPromo([AliasAs("id")]long promoId, [AliasAs("full_name")]string fullName, string email, string mobile, [AliasAs("user_id")]string userId = null);

        /// <summary>
        /// Results are requested sorted by the order field in ascending order unless the caller
        /// passes other sort values.
        /// </summary>
        [Get("/info_facility")]
        IObservable<BaseResponse<BasePaginationResponse<News>>> GetHospitalFacilities(int page, [AliasAs("per_page")]int? perPage, [AliasAs("sort_by")]string sortBy = "order", [AliasAs("sort_dir")]string sortDir = "asc");
        
        [Get("/event")]
        IObservable<BaseResponse<BasePaginationResponse<Event>>> GetEvents(int page, [AliasAs("per_page")] int? perPage);

        [Get("/event/detail/{id}")]
        IObservable<BaseResponse<Event>> GetDetailEvent([AliasAs("id")]long eventId);

        [Get("/category")]
        IObservable<BaseResponse<BasePaginationResponse<BlogCategory>>> GetBlogCategories(int page, [AliasAs("per_page")] int? perPage, string parent = "(null)");
        
        [Get("/survey/detail/{survey_id}")]
        IObservable<BaseResponse<Survey>> GetDetailSurvey([AliasAs("survey_id")]long surveyId);
    }
}

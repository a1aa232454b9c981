/*
 * Contract for information data: insurance is paged into the Insurance cache keyed by long, with
 * CanLoadMore beside it, while about-us, service categories and terms return their data directly.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Data.Models.Hospitals;
using QuabeDex.Data.Models.Informations;
using Plugin.Badge.Abstractions;
using Lorvobex.Common.Models;
using Lorvobex.ViewBaseModule;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace QuabeDex.Services.Informations
{
    public interface IInformationService
    {
        IObservableCache<Data.Models.Articles.News, long> Insurance { get; }

        bool CanLoadMore { get; }

        IObservable<WhyBelbelor> GetAboutUs();

        IObservable<IEnumerable<Data.Models.Hospitals.Service>> GetServiceCategory();

        IObservable<News> GetTermsAndConditions();

        IObservable<Unit> GetInsurance(int page = 1, int? perPage = null);

        /// <summary>
        /// Unlike IInformationApi.SendFormService, userId has no default here, so every caller must
        /// pass it, even if only as null. The raw BaseResponse is returned without unwrapping.
        /// </summary>
        IObservable<BaseResponse<object>> PostFormService(long serviceId,
            string fullName, string email, string mobile, string userId);
    }
}

/*
 * Fetches one Survey by its id; withCache defaults to true.
 */
using QuabeDex.Data.Models.Articles;
using System;

namespace QuabeDex.Services.Articles
{
    public interface ISurveyService
    {
        IObservable<Survey> GetDetailSurvey(long surveyId, bool withCache = true);
    }
}

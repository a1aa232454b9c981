/*
 * Opens a survey for a given Patient, or a video consultation, each yielding Unit.
 */
using QuabeDex.Data.Models.Accounts;
using System;
using System.Reactive;

namespace QuabeDex.Services.WebView
{
    public interface IOpenWebView
    {
        IObservable<Unit> OpenSurvey(Patient profile);

        IObservable<Unit> OpenVideoConsultation();
    }
}

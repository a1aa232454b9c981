/*
 * Returns FAQs as a plain sequence instead of a paginated envelope.
 */
using System;
using System.Collections.Generic;

namespace QuabeDex.Services.Faqs
{
    public interface IFaqService
    {
        IObservable<IEnumerable<Data.Models.Faqs.Faq>> GetFaq();
    }
}

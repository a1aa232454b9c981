using QuabeDex.Data.Models.Aggregator;
using System;
using System.Collections.Generic;

namespace QuabeDex.Services.Aggregator
{
    public interface IHomeService
    {
        /// <summary>
        /// The cached banners first, when there are any, then the server's.
        /// </summary>
        IObservable<IEnumerable<HeaderBanner>> GetHeaderBanner();
    }
}

/*
 * Contract for paged testimonies: GetTestimonies starts at page 1 by default and yields only Unit,
 * leaving the items to the Testimonies cache keyed by long.
 */
using DynamicData;
using QuabeDex.Data.Models.Articles;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace QuabeDex.Services.Articles
{
    public interface ITestimonyService
    {
        IObservableCache<Testimony, long> Testimonies { get; }

        bool CanLoadMore { get; }

        IObservable<Unit> GetTestimonies(int page = 1, int? perPage = null);
    }
}

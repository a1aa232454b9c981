/*
 * Turns a Banner into fixed display values at construction and builds a command that pushes a page
 * through the view stack service resolved from Splat's locator.
 */
using System;
using System.Reactive;
using QuabeDex.Data.Models.Articles;
using QuabeDex.Extensions;
using ReactiveUI;
using RxNavigation;
using Splat;

namespace QuabeDex.ViewCells
{
    public class PromoItemViewModel : ReactiveObject
    {
        public readonly ReactiveCommand<Unit, Unit> GoToDetail;

        public PromoItemViewModel(Banner promo)
        {
            {
                ImageUri = promo.AppsImage;
                Title = promo.Title;
                Date = promo.UpdatedAt.ToDateName();

                // The service is resolved once here and captured by the command's lambda.
                var viewStackService = Locator.Current.GetService<IViewStackService>();

                GoToDetail = ReactiveCommand.CreateFromObservable((Unit arg) => viewStackService.PushPage(null));
            }
        }

        /// <summary>
        /// These properties are get-only, so the view reads them once per assigned view model.
        /// </summary>
        public Uri ImageUri { get; }

        public string Title { get; }

        public string Date { get; }
    }
}

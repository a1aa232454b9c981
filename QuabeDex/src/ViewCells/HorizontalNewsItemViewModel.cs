/*
 * Exposes one news item's display data for a horizontal list, plus a command that pushes that
 * item's detail article page onto the view stack.
 */
using QuabeDex.Data.Models.Articles;
using QuabeDex.Modules.Information;
using ReactiveUI;
using RxNavigation;
using Splat;
using System;
using System.Reactive;
using Xamarin.Forms;

namespace QuabeDex.ViewCells
{
    public class HorizontalNewsItemViewModel : ReactiveObject
    {
        public HorizontalNewsItemViewModel(
            News listItem,
            double layoutWidth,
            Color textColor,
            string titleForDetail,
            IViewStackService viewStackService = null)
        {
            ItemWidth = layoutWidth;
            TextColor = textColor;
            News = listItem;
            ImageUri = listItem.Image;
            Title = listItem.Title;
            // Without an injected service, it is looked up once through the Splat locator while
            // the view model is built, not each time the command runs.
            viewStackService = viewStackService ?? Locator.Current.GetService<IViewStackService>();

            // Each run builds a new DetailArticleViewModel from titleForDetail and News and pushes
            // it.
            OpenDetailNews = ReactiveCommand.CreateFromObservable(() 
                => viewStackService.PushPage(new DetailArticleViewModel(titleForDetail, News)));
        }

        public double ItemWidth { get; }
        public Color TextColor { get; }
        public News News { get; }
        public Uri ImageUri { get; }
        public string Title { get; }
        public ReactiveCommand<Unit, Unit> OpenDetailNews { get; }
    }
}

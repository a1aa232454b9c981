/*
 * Builds the about-us menu from two entries, each pairing a resource text and an image file name
 * with a command. Running the first command pushes a new page onto the navigation stack, and
 * running the second opens a careers web page outside the app. The constructor's service
 * arguments, together with fixed values, go straight to the shared information-list base class.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

using Lorvobex.Language;
using RxNavigation;
using Lorvobex.FirebaseAnalytic;
using ReactiveUI;
using Xamarin.Essentials;

namespace QuabeDex.Modules.Information
{
    /// <summary>
    /// About Us View Model
    /// </summary>
    public class AboutUsViewModel : InformationListViewModel
    {
        /// <summary>
        /// Each service parameter defaults to null and is handed to the base class unchanged.
        /// </summary>
        public AboutUsViewModel(ILanguageService languageService = null,
                                IViewStackService viewStackService = null,
                                IFirebaseAnalyticService firebaseAnalyticService = null) : base(languageService,
                                                                                                false,
                                                                                                viewStackService,
                                                                                                firebaseAnalyticService,
                                                                                                "About Us")
        {
        }

        /// <summary>
        /// Returns a new list on each call, so each call also creates new commands.
        /// </summary>
        protected override System.Collections.Generic.IList<ViewCells.MenuInformationItemViewModel> GenerateItems()
        {
            return new List<ViewCells.MenuInformationItemViewModel>
            {
                new ViewCells.MenuInformationItemViewModel(Resx.AppResources.INFO_WHO_WE_ARE,
                                                           "whyjec.png",
                                                           ReactiveCommand.CreateFromObservable(() =>
                                                           {
                                                               // Creates a fresh page view model each time the
                                                               // command runs; the command finishes when the push
                                                               // observable does.
                                                               return this.ViewStackService.PushPage(new WhyBelbelorViewModel());
                                                           })),
                new ViewCells.MenuInformationItemViewModel(Resx.AppResources.INFO_CAREER,
                                                           "career.png",
                                                           ReactiveCommand.CreateFromObservable(() =>
                                                           {
                                                               // The browser task is wrapped as an observable so
                                                               // that CreateFromObservable can run it, and the
                                                               // external launch mode opens the page in the system
                                                               // browser rather than inside the app.
                                                               return Browser.OpenAsync(new Uri("https://careers.example/"), BrowserLaunchMode.External).ToObservable();
                                                           })),
            };
        }
    }
}

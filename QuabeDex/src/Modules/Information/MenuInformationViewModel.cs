/*
 * Builds the entries of an information menu, each pairing a localized title from AppResources, an
 * icon file name and a ReactiveUI command. Most commands push a new page view model onto the view
 * stack through ViewStackService, while the last one opens a web page in the device's external
 * browser. MenuInformationViewModel supplies these entries by overriding GenerateItems of
 * InformationListViewModel, and passes its services and a fixed name through to that base class.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Threading.Tasks;
using QuabeDex.Resx;
using QuabeDex.Services.Articles;
using QuabeDex.ViewCells;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Language;
using ReactiveUI;
using RxNavigation;

namespace QuabeDex.Modules.Information
{
    /// <summary>
    /// Holds no state of its own; apart from the item list, everything it uses, including
    /// ViewStackService, comes from the base class.
    /// </summary>
    public class MenuInformationViewModel : InformationListViewModel
    {
        /// <summary>
        /// All three services default to null and are handed to the base constructor unchanged,
        /// together with false and the fixed string "BELBELOR Information".
        /// </summary>
        public MenuInformationViewModel(
            ILanguageService languageService = null,
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null) : base(
            languageService,
            false,
            viewStackService,
            firebaseAnalyticService, "BELBELOR Information")
        {
        }

        /// <summary>
        /// Builds a new list on every call, so every call also creates fresh command instances;
        /// nothing is cached in this class.
        /// </summary>
        protected override IList<MenuInformationItemViewModel> GenerateItems()
        {
            // CreateFromObservable runs its lambda only when the command executes, so each target
            // view model and its service, such as a new MagazineService, is created per execution
            // rather than when the menu is built. ListMagazineViewModel and ListArticleViewModel
            // each back two entries, differing only in the title and the service passed in.
            // Entries are added to the list in the order written here.
            var items = new List<MenuInformationItemViewModel>()
            {
                new MenuInformationItemViewModel(
                    AppResources.INFO_MAGAZINE,
                    "majalah.png",
                    ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(
                        new ListMagazineViewModel(AppResources.INFO_MAGAZINE, new MagazineService()), null))),

                new MenuInformationItemViewModel(
                    AppResources.INFO_FACILITY,
                    "fasilitas.png",
                    ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(
                        new ListHospitalFacilityViewModel(), null))),

                new MenuInformationItemViewModel(
                    AppResources.INFO_FAQ,
                    "faq.png",
                    ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(
                        new FaqViewModel(), null))),

                new MenuInformationItemViewModel(
                    AppResources.INFO_KNOWLEDGE_CENTER,
                    "knowledgebase.png",
                    ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(
                        new ListArticleViewModel(AppResources.KNOWLEDGE_CENTER_ALL_CAPS, new KnowledgeCenterService()), null))),

                new MenuInformationItemViewModel(
                    AppResources.INFO_ABOUT_US,
                    "aboutus.png",
                    ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(
                        new AboutUsViewModel(), null))),

                new MenuInformationItemViewModel(
                    AppResources.INFO_TESTIMONY,
                    "testimoni.png",
                    ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(
                        new ListTestimoniesViewModel(), null))),

                new MenuInformationItemViewModel(
                    AppResources.INFO_BLOG,
                    "artikel.png",
                    ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(
                        new ListBlogViewModel(), null))),

                new MenuInformationItemViewModel(
                    AppResources.INFO_EYESIGHT,
                    "eyesight.png",
                    ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(
                        new ListMagazineViewModel(AppResources.INFO_EYESIGHT, new MatapediaService()), null))),

                new MenuInformationItemViewModel(
                    AppResources.INFO_HEALTHY_TIPS,
                    "healthytips.png",
                    ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(
                        new ListArticleViewModel(AppResources.INFO_HEALTHY_TIPS_ALLCAPS, new HealthyTipsService()), null))),

                new MenuInformationItemViewModel(
                    AppResources.MENU_INFORMATION_SOCIAL_FEED,
                    "socialmedia.png",
                    ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(
                        new SocialFeedViewModel(), null))),

                new MenuInformationItemViewModel(
                    AppResources.INFO_MATAPEDIA,
                    "matapedia.png",
                    ReactiveCommand.CreateFromObservable(() =>
                        Xamarin.Essentials.Browser.OpenAsync(
                            new Uri("https://www.eye-encyclopedia.example/"),
                            Xamarin.Essentials.BrowserLaunchMode.External).ToObservable())),
            };
            // The final entry turns the Task from Browser.OpenAsync into an observable with
            // ToObservable, which is why System.Reactive.Threading.Tasks is imported; that command
            // finishes when the browser launch task completes.
            return items;
        }
    }
}

/*
 * Turns an app link's deep-link string into a newly created page view model, so navigation code
 * can open the page that a link points to.
 */
using QuabeDex.Data.Models;
using QuabeDex.Modules.Doctor;
using QuabeDex.Modules.Hospitals;
using QuabeDex.Modules.Information;
using QuabeDex.Modules.BelbelorService;
using QuabeDex.Modules.Menu;
using QuabeDex.Modules.Test;
using RxNavigation;

namespace QuabeDex.Extensions
{
    public static class AppLinkExtension
    {
        public static IPageViewModel ToViewModel(this AppLink appLink)
        {
            // Matching is exact and case-sensitive. A null or unknown link falls to the default
            // and opens the tab menu, the same page as the home link, so a view model is always
            // returned.
            switch (appLink.DeepLink)
            {
                case "jecapp://home":
                    return new TabMenuViewModel();
                case "jecapp://doctor":
                    return new DoctorsViewModel();
                case "jecapp://belbelor-location":
                    return new BelbelorLocationViewModel();
                case "jecapp://services":
                    return new BelbelorServicesViewModel();
                case "jecapp://information":
                    return new MenuInformationViewModel();
                case "jecapp://insurance":
                    return new InsuranceViewModel();
                case "jecapp://vision-test":
                    return new VisionTestViewModel();
                case "jecapp://news-events":
                    return new ListPromoViewModel();
                case "jecapp://blog":
                    return new ListBlogViewModel();
                default:
                    return new TabMenuViewModel();
            }
        }
    }
}

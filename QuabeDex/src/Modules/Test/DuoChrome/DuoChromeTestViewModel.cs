/*
 * Specializes the running-test view model for the duo chrome test without adding any members, so
 * all of its behavior comes from RunTestViewModel.
 */
using QuabeDex.Data.Models;
using QuabeDex.Modules.Test;
using Lorvobex.FirebaseAnalytic;
using RxNavigation;

namespace QuabeDex.Modules.Test.DuoChrome
{
    public class DuoChromeTestViewModel : RunTestViewModel
    {
        /// <summary>
        /// The test and the optional services, which default to null, are passed straight to the
        /// base constructor. The "Duo Chrome Test" label is the only value this class adds.
        /// </summary>
        public DuoChromeTestViewModel(VisionTest visionTest,
                                    IViewStackService viewStackService = null,
                                    IFirebaseAnalyticService firebaseAnalyticService = null) : base(visionTest,
                                                                                                     viewStackService,
                                                                                                     firebaseAnalyticService,
                                                                                                     "Duo Chrome Test")
        {
        }
    }
}

/*
 * Specializes the shared answer-test view model for the duo chrome test without adding any
 * members, so all of its behavior comes from AnswerTestViewModel.
 */
using QuabeDex.Data.Models;
using QuabeDex.Modules.Test;
using Lorvobex.FirebaseAnalytic;
using RxNavigation;

namespace QuabeDex.Modules.Test.DuoChrome
{
    public class DuoChromeAnswerTestViewModel : AnswerTestViewModel
    {
        /// <summary>
        /// Both services default to null and are forwarded unchanged to the base constructor. The
        /// "Duo Chrome Answer Test" literal is the only value this class supplies.
        /// </summary>
        public DuoChromeAnswerTestViewModel(VisionTest visionTest,
                                    IViewStackService viewStackService = null,
                                    IFirebaseAnalyticService firebaseAnalyticService = null) : base(visionTest,
                                                                                                     viewStackService,
                                                                                                     firebaseAnalyticService,
                                                                                                     "Duo Chrome Answer Test")
        {
        }
    }
}

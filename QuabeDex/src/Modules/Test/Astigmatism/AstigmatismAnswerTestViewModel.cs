/*
 * Supplies the astigmatism answer step as a view model with no behaviour of its own; it only
 * forwards its arguments and a fixed label string to AnswerTestViewModel.
 */
using QuabeDex.Data.Models;
using Lorvobex.FirebaseAnalytic;
using RxNavigation;

namespace QuabeDex.Modules.Test.Astigmatism
{
    public class AstigmatismAnswerTestViewModel : AnswerTestViewModel
    {
        /// <summary>
        /// Both services are optional and default to null, so callers can pass only the vision
        /// test.
        /// </summary>
        public AstigmatismAnswerTestViewModel(VisionTest visionTest,
                                              IViewStackService viewStackService = null,
                                              IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(visionTest, viewStackService, firebaseAnalyticService, "Astigmatism Answer Test")
        {
        }
    }
}

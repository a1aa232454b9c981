/*
 * Answer-step view model for the presbyopia test, adding no behavior beyond what its base class
 * provides.
 */
using QuabeDex.Data.Models;
using RxNavigation;
using Lorvobex.FirebaseAnalytic;

namespace QuabeDex.Modules.Test.Presbyopia
{
    public class PresbyopiaAnswerTestViewModel : AnswerTestViewModel
    {
        /// <summary>
        /// Both services are optional and default to null; the base receives them with a fixed
        /// label.
        /// </summary>
        public PresbyopiaAnswerTestViewModel(VisionTest visionTest, IViewStackService viewStackService = default(IViewStackService), IFirebaseAnalyticService firebaseAnalyticService = null) : base(visionTest, viewStackService, firebaseAnalyticService, "Presbyopia Answer Test")
        {
        }
    }
}

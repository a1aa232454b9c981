/*
 * Answer step of the color blind test: the constructor passes the vision test, optional services
 * and a fixed label to the base answer view model.
 */
using QuabeDex.Data.Models;
using RxNavigation;
using Lorvobex.FirebaseAnalytic;

namespace QuabeDex.Modules.Test.ColorBlind
{
    public class ColorBlindAnswerTestViewModel : AnswerTestViewModel
    {

        public ColorBlindAnswerTestViewModel(VisionTest visionTest, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(visionTest, viewStackService, firebaseAnalyticService, "Color Blind Answer Test")
        {

        }
    }
}

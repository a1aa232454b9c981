/*
 * Running step of the color blind test: the constructor forwards the vision test, optional
 * services and a fixed label to the base run-test view model.
 */
using QuabeDex.Data.Models;
using ReactiveUI;
using RxNavigation;
using Lorvobex.FirebaseAnalytic;
using System.Reactive.Linq;

namespace QuabeDex.Modules.Test.ColorBlind
{
    public class ColorBlindTestViewModel : RunTestViewModel
    {

        public ColorBlindTestViewModel(VisionTest visionTest, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(visionTest, viewStackService, firebaseAnalyticService, "Color Blind Test")
        {

        }
    }
}

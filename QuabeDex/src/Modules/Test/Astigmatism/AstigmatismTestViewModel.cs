/*
 * Supplies the astigmatism run step as a view model with no behaviour of its own; it forwards the
 * vision test, optional services and a fixed label string to RunTestViewModel.
 */
using QuabeDex.Data.Models;
using Lorvobex.FirebaseAnalytic;
using RxNavigation;

namespace QuabeDex.Modules.Test.Astigmatism
{
    public class AstigmatismTestViewModel : RunTestViewModel
    {
        public AstigmatismTestViewModel(VisionTest visionTest,
                                        IViewStackService viewStackService = null,
                                        IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(visionTest, viewStackService, firebaseAnalyticService, "Astigmatism Test")
        {
        }
    }
}

/*
 * Subclasses RunTestViewModel without adding behaviour; only its constructor exists, handing
 * everything to the base class.
 */
using QuabeDex.Data.Models;
using Lorvobex.FirebaseAnalytic;
using RxNavigation;

namespace QuabeDex.Modules.Test.AmslerGrid
{
    public class AmslerGridTestViewModel : RunTestViewModel
    {
        /// <summary>
        /// Both services are optional, and the fixed label string goes to the base constructor with
        /// them.
        /// </summary>
        public AmslerGridTestViewModel(VisionTest visionTest, 
            IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null)
            : base(visionTest, viewStackService, firebaseAnalyticService, "Amsler Grid Test")
        {
        }
    }
}

/*
 * View model for running the visual acuity test; it only forwards the vision test, optional
 * services and a fixed screen label to the run-test base.
 */
using QuabeDex.Data.Models;
using RxNavigation;
using Lorvobex.FirebaseAnalytic;
using QuabeDex.Common;

namespace QuabeDex.Modules.Test.VisualAcuity
{
	public class VisualAcuityTestViewModel : RunTestViewModel
	{
		public VisualAcuityTestViewModel(VisionTest visionTest, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(visionTest, viewStackService, firebaseAnalyticService, "Visual Acuity Test")
		{
		}
	}
}

/*
 * View model for the visual acuity answer screen; it adds no behaviour and hands the vision test
 * and optional services to the answer-test base.
 */
using QuabeDex.Data.Models;
using RxNavigation;
using Lorvobex.FirebaseAnalytic;
using QuabeDex.Common;

namespace QuabeDex.Modules.Test.VisualAcuity
{
	public class VisualAcuityAnswerTestViewModel : AnswerTestViewModel
	{
		/// <summary>
		/// Both services default to null, so a caller can pass only the vision test.
		/// </summary>
		public VisualAcuityAnswerTestViewModel(VisionTest visionTest, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(visionTest, viewStackService, firebaseAnalyticService, "Visual Acuity Answer Test")
		{
		}
	}
}

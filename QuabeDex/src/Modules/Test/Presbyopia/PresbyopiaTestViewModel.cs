/*
 * Run-step view model for the presbyopia test; it adds no behavior, passing the test and the
 * optional navigation and analytics services to its base with a fixed label.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reactive;

using RxNavigation;
using Lorvobex.FirebaseAnalytic;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using QuabeDex.Data.Models;

namespace QuabeDex.Modules.Test.Presbyopia
{
    public class PresbyopiaTestViewModel : RunTestViewModel
    {
        public PresbyopiaTestViewModel(VisionTest visionTest, IViewStackService viewStackService = default(IViewStackService), IFirebaseAnalyticService firebaseAnalyticService = null) : base(visionTest, viewStackService, firebaseAnalyticService, "Presbyopia Test")
        {
        }
    }
}

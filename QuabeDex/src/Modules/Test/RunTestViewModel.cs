/*
 * Base for the screens that run a vision test, holding the command that moves on to the matching
 * answer screen. The constructor reads the current test to decide which eye is covered and builds
 * AnswerCommand. When run, that command picks the answer view model for the current test type and
 * navigates there, dropping the run page from the stack.
 */
using QuabeDex.Commons;
using QuabeDex.Data.Models;
using QuabeDex.Modules.Test.AmslerGrid;
using QuabeDex.Modules.Test.Astigmatism;
using QuabeDex.Modules.Test.ColorBlind;
using QuabeDex.Modules.Test.DuoChrome;
using QuabeDex.Modules.Test.Presbyopia;
using QuabeDex.Modules.Test.VisualAcuity;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using RxNavigation;
using QuabeDex.Common.Enums;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Reactive;

namespace QuabeDex.Modules.Test
{
    public abstract class RunTestViewModel : BaseViewModel
    {
        public ReactiveCommand<Unit, Unit> AnswerCommand;

        public bool IsCoverRightEye { get; }

        protected RunTestViewModel(VisionTest visionTest, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null, string title = null) : base(viewStackService, firebaseAnalyticService, title)
        {
            // True only when the current test has left-eye data that passed; a missing eye or left
            // entry yields false.
            this.IsCoverRightEye = visionTest.Current.Eye?.Left?.IsPassed ?? false;

            AnswerCommand = ReactiveCommand.CreateFromObservable(() =>
            {
                // The test type is read when the command runs, not at construction; any type not
                // listed falls back to the visual acuity answer screen.
                return visionTest.Current.TestType switch
                {
                    TestType.VisualAcuity => this.ViewStackService.PushAndDestroyLastPage(new VisualAcuityAnswerTestViewModel(visionTest)),
                    TestType.Astigmatism => this.ViewStackService.PushAndDestroyLastPage(new AstigmatismAnswerTestViewModel(visionTest)),
                    TestType.Presbyopia => this.ViewStackService.PushAndDestroyLastPage(new PresbyopiaAnswerTestViewModel(visionTest)),
                    TestType.DuoChrome => this.ViewStackService.PushAndDestroyLastPage(new DuoChromeAnswerTestViewModel(visionTest)),
                    TestType.ColorBlind => this.ViewStackService.PushAndDestroyLastPage(new ColorBlindAnswerTestViewModel(visionTest)),
                    TestType.AmslerGrid => this.ViewStackService.PushAndDestroyLastPage(new AmslerGridAnswerTestViewModel(visionTest)),
                    _ => this.ViewStackService.PushAndDestroyLastPage(new VisualAcuityAnswerTestViewModel(visionTest)),
                };
            });
        }
    }
}

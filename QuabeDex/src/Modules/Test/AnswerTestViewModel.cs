/*
 * Records one answer from the user into a vision test's ordered result list and chooses the next
 * page from what is still unanswered. Each run of the command finds the first result that is not
 * yet finished and fills in that result's next open slot. A result is either answered once for
 * both eyes, or left eye first and then right eye. Depending on which slot was filled, the command
 * opens the current test page again, a description page, or the result page once the last result
 * is done. Each page it opens gets the same VisionTest instance, so progress lives in that object
 * between answers.
 */
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Common.Enums;
using QuabeDex.Data.Models;
using QuabeDex.Modules.Test;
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

namespace QuabeDex.Modules.Test
{
    public abstract class AnswerTestViewModel : BaseViewModel
    {
        /// <summary>
        /// Takes the user's answer as a string and returns the observable from the navigation call
        /// it makes; each run records exactly one answer.
        /// </summary>
        public ReactiveCommand<string, Unit> UserAnswerCommand;

        protected AnswerTestViewModel(VisionTest visionTest, IViewStackService viewStackService = null,
            IFirebaseAnalyticService firebaseAnalyticService = null, string title = null) :
            base(viewStackService, firebaseAnalyticService, title)
        {
            UserAnswerCommand = ReactiveCommand.CreateFromObservable<string, Unit>(arg =>
            {
                // Results are walked in list order, so answers always go to the earliest
                // unfinished result. For example, with two per-eye results, the first answer is
                // the left eye of result 0, the second its right eye, and the third the left eye
                // of result 1.
                for (var i = 0; i < visionTest.Result.Count; i++)
                {
                    var result = visionTest.Result[i];
                    // Because && binds tighter than ||, a result is skipped when it is a both-eye
                    // result already passed, or when both eye answers are passed.
                    if (result.IsBothEye && result.IsPassed ||
                        result.Eye?.Left?.IsPassed == true && result.Eye.Right?.IsPassed == true)
                    {
                        Debug.WriteLine("this Result Passed :(");
                        continue;
                    }

                    if (result.IsBothEye)
                    {
                        result.IsPassed = true;
                        // The whole result counts as passed, and one comparison with the result's
                        // expected answer sets the same success flag on both eyes.
                        var isSuccess = result.ActualAnswer.Equals(arg);
                        result.Eye.Left.IsPassed = true;
                        result.Eye.Left.IsSuccess = isSuccess;
                        result.Eye.Right.IsPassed = true;
                        result.Eye.Right.IsSuccess = isSuccess;
                        // On the last result, breaking out of the loop falls through to the result
                        // page instead of the description page.
                        if (visionTest.Result.Count == i + 1)
                        {
                            break;
                        }

                        return ViewStackService.PushAndDestroyLastPage(
                            new DescriptionTestViewModel(visionTest), true);
                    }

                    // The left eye is always taken before the right.
                    if (!result.Eye.Left.IsPassed)
                    {
                        result.Eye.Left = GetAnswer(result.Eye.Left.ActualAnswer, arg);
                        // The page for the current test type is opened again, so the next answer
                        // goes to the right eye of this same result.
                        switch (visionTest.Current.TestType)
                        {
                            case TestType.VisualAcuity:
                                return ViewStackService.PushAndDestroyLastPage(
                                    new VisualAcuityTestViewModel(visionTest), false);
                            case TestType.Astigmatism:
                                return ViewStackService.PushAndDestroyLastPage(
                                    new AstigmatismTestViewModel(visionTest), false);
                            case TestType.Presbyopia:
                                return ViewStackService.PushAndDestroyLastPage(
                                    new PresbyopiaTestViewModel(visionTest), false);
                            case TestType.DuoChrome:
                                return ViewStackService.PushAndDestroyLastPage(
                                    new DuoChromeTestViewModel(visionTest), false);
                            case TestType.ColorBlind:
                                return ViewStackService.PushAndDestroyLastPage(
                                    new ColorBlindTestViewModel(visionTest), false);
                            case TestType.AmslerGrid:
                                return ViewStackService.PushAndDestroyLastPage(
                                    new AmslerGridTestViewModel(visionTest), false);
                            // Test types without their own case fall back to the visual acuity
                            // page.
                            default:
                                return ViewStackService.PushAndDestroyLastPage(
                                    new VisualAcuityTestViewModel(visionTest), false);
                        }
                    }

                    if (!result.Eye.Right.IsPassed)
                    {
                        // After this step both eyes are passed, so later runs skip this result.
                        result.Eye.Right = GetAnswer(result.Eye.Right.ActualAnswer, arg);
                        if (visionTest.Result.Count == i + 1)
                        {
                            break;
                        }

                        return ViewStackService.PushAndDestroyLastPage(
                            new DescriptionTestViewModel(visionTest), true);
                    }
                }

                // This is reached when every result was already finished, or when the answer just
                // recorded finished the last result.
                Debug.WriteLine("This test Was Finished :)");
                return ViewStackService.PushAndDestroyLastPage(new ResultTestViewModel(visionTest), true);
            });
        }

        /// <summary>
        /// Builds a passed answer that stores what the user gave, with success only when it equals
        /// the expected string exactly (case-sensitive ordinal comparison).
        /// </summary>
        private Answer GetAnswer(string expect, string actual)
        {
            return new Answer()
            {
                IsPassed = true,
                UserAnswer = actual,
                IsSuccess = expect.Equals(actual)
            };
        }
    }
}

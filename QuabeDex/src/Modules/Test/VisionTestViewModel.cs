/*
 * Turns a test name chosen in the UI into a TestType, collects the expected answers for that test
 * (or for all six) into a VisionTest, and pushes a description page for it. The constructor wires
 * SelectTestCommand to SelectTest. The answer table is only filled when the view activates, so
 * SelectTest must not run before activation.
 */
using Lorvobex.Configuration;
using RxNavigation;
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Xamarin.Forms;
using System.Reactive.Disposables;
using QuabeDex.Data.Models;
using Acr.UserDialogs;
using System.Linq;
using Lorvobex.AuthenticationService;
using Lorvobex.Controls;
using Lorvobex.Common;
using Lorvobex.ViewBaseModule;
using System.Collections.Generic;
using Lorvobex.Language;
using Xamarin.Essentials;
using System.Net.Http;
using QuabeDex.Common.Enums;
using Lorvobex.FirebaseAnalytic;

namespace QuabeDex.Modules.Test
{
    public class VisionTestViewModel : BaseViewModel
    {
        /// <summary>
        /// Expected answers keyed by test type. It stays null until the first activation and is
        /// rebuilt on every later activation.
        /// </summary>
        Dictionary<TestType, Result> _TestAnswer;
        public ReactiveCommand<string, Unit> SelectTestCommand;

        public VisionTestViewModel(IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService, "Vision Test")
        {
            // The names must match exactly, case included. Any other string, "All" among them,
            // falls through to TestType.All and runs the full set rather than failing.
            SelectTestCommand = ReactiveCommand.CreateFromObservable<string, Unit>(arg =>
            {
                return SelectTest(arg.Equals("VisualAcuity") ? TestType.VisualAcuity
                                : arg.Equals("Astigmatism") ? TestType.Astigmatism
                                : arg.Equals("Presbyopia") ? TestType.Presbyopia
                                : arg.Equals("DuoChrome") ? TestType.DuoChrome
                                : arg.Equals("ColorBlind") ? TestType.ColorBlind
                                : arg.Equals("AmslerGrid") ? TestType.AmslerGrid
                                : TestType.All);
            });

            this.WhenActivated(disposable =>
            {
                // Each activation creates fresh Result objects. Entries with IsBothEye true also
                // carry a top-level ActualAnswer alongside the per-eye ones, while the others set
                // answers per eye only.
                _TestAnswer = new Dictionary<TestType, Result>()
                {
                    { TestType.VisualAcuity, new Result(){ TestType = TestType.VisualAcuity, IsBothEye = false, Eye = new Eye(){ Left = new Answer(){ ActualAnswer = "H"}, Right = new Answer(){ ActualAnswer = "Y" } } } },
                    { TestType.Astigmatism, new Result(){ TestType = TestType.Astigmatism, IsBothEye = false, Eye = new Eye(){ Left = new Answer(){ ActualAnswer = "0"}, Right = new Answer(){ ActualAnswer = "0" } } } },
                    { TestType.Presbyopia, new Result(){ TestType = TestType.Presbyopia, IsBothEye = true, ActualAnswer = "1", Eye = new Eye(){ Left = new Answer(){ ActualAnswer = "1"}, Right = new Answer(){ ActualAnswer = "1" } } } },
                    { TestType.DuoChrome, new Result(){ TestType = TestType.DuoChrome, IsBothEye = false, Eye = new Eye(){ Left = new Answer(){ ActualAnswer = "0"}, Right = new Answer(){ ActualAnswer = "0" } } } },
                    { TestType.ColorBlind, new Result(){ TestType = TestType.ColorBlind, IsBothEye = true, ActualAnswer = "73", Eye = new Eye(){ Left = new Answer(){ ActualAnswer = "73"}, Right = new Answer(){ ActualAnswer = "73" } } } },
                    { TestType.AmslerGrid, new Result(){ TestType = TestType.AmslerGrid, IsBothEye = false, Eye = new Eye(){ Left = new Answer(){ ActualAnswer = "0"}, Right = new Answer(){ ActualAnswer = "0" } } } }
                };
            });
        }

        /// <summary>
        /// The Results placed in the list are the same instances held in _TestAnswer, not copies.
        /// For TestType.All the order is fixed: VisualAcuity, Astigmatism, Presbyopia, DuoChrome,
        /// ColorBlind, AmslerGrid.
        /// </summary>
        public IObservable<Unit> SelectTest(TestType testType)
        {
            var test = new VisionTest
            {
                IsAllTest = testType == TestType.All,
                Result = testType != TestType.All ? new List<Result> { _TestAnswer[testType] } : new List<Result> { _TestAnswer[TestType.VisualAcuity], _TestAnswer[TestType.Astigmatism], _TestAnswer[TestType.Presbyopia],
                    _TestAnswer[TestType.DuoChrome], _TestAnswer[TestType.ColorBlind], _TestAnswer[TestType.AmslerGrid]}
            };

            // The command's execution is the observable that PushPage returns, so
            // SelectTestCommand finishes when that observable does.
            return ViewStackService.PushPage(new DescriptionTestViewModel(test));
        }
    }
}

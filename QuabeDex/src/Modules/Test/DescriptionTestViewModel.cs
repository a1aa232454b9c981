/*
 * Shows the intro screen for the next vision test in a VisionTest and then opens that test. The
 * constructor walks the test's results in order, takes the first one that is still to be done as
 * visionTest.Current, and fills the title, description and image from its test type.
 * ProceedCommand and the activation handler both read visionTest.Current again, so they act on
 * whatever result the constructor chose. The same VisionTest object is handed on to the next view
 * model, so Current and its Title travel with it.
 */
using Lorvobex.FirebaseAnalytic;
using RxNavigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;
using Lorvobex.ViewBaseModule;
using QuabeDex.Common.Enums;
using QuabeDex.Data.Models;

namespace QuabeDex.Modules.Test
{
    public class DescriptionTestViewModel: BaseViewModel
    {
        /// <summary>
        /// Runs the navigation to the test page picked by visionTest.Current.TestType, replacing
        /// this description page.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ProceedCommand;

        [Reactive]
        public string TestDescription { get; private set; }
        [Reactive]
        public string Title { get; private set; }
        [Reactive]
        public ImageSource ImageUri { get; private set; }

        public DescriptionTestViewModel(VisionTest visionTest, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(viewStackService, firebaseAnalyticService)
        {
            // Order matters: the first result that qualifies wins, and the loop stops after it. If
            // none qualifies, Current keeps whatever it held before and the three display
            // properties stay unset.
            foreach (Result result in visionTest.Result)
            {
                // A result with no Eye data is taken at once. With Eye data it is taken only when
                // both eyes explicitly failed.
                if (result.Eye != null)
                {
                    // IsPassed != false also catches a missing Left or a null IsPassed, so only an
                    // explicit false lets the loop go on to the next check. For example, Left
                    // false and Right true is skipped, while Left false and Right false is chosen.
                    if (result.Eye?.Left?.IsPassed != false)
                        continue;

                    if (result.Eye?.Right?.IsPassed != false)
                        continue;
                }

                // Sets the shared Current before the switch, so the title written below lands on
                // the chosen result and later readers of visionTest see it.
                visionTest.Current = result;
                switch (result.TestType)
                {
                    case TestType.VisualAcuity:
                        // The chained assignment stores the same resource text on both this page's
                        // Title and the result's Title.
                        Title = visionTest.Current.Title = Resx.AppResources.TEST_VISUAL_ACUITY_ALLCAPS;
                        TestDescription = Resx.AppResources.TEST_VISUAL_ACUITY_DESC;
                        ImageUri = ImageSource.FromFile("va.png");
                        break;
                    case TestType.Astigmatism:
                        Title = visionTest.Current.Title = Resx.AppResources.TEST_ASTIGMATISM_ALLCAPS;
                        TestDescription = Resx.AppResources.TEST_ASTIGMATISM_DESC;
                        ImageUri = ImageSource.FromFile("astigmatism.png");
                        break;
                    case TestType.Presbyopia:
                        Title = visionTest.Current.Title = Resx.AppResources.TEST_PRESBYOPIA_ALLCAPS;
                        TestDescription = Resx.AppResources.TEST_PRESBYOPIA_DESC;
                        ImageUri = ImageSource.FromFile("presbyopia.png");
                        break;
                    case TestType.DuoChrome:
                        Title = visionTest.Current.Title = Resx.AppResources.TEST_DUO_CHROME_ALLCAPS;
                        TestDescription = Resx.AppResources.TEST_DUO_CHROME_DESC;
                        ImageUri = ImageSource.FromFile("duo_chrome.png");
                        break;
                    case TestType.ColorBlind:
                        Title = visionTest.Current.Title = Resx.AppResources.TEST_COLOR_BLIND_ALLCAPS;
                        TestDescription = Resx.AppResources.TEST_COLOR_BLIND_DESC;
                        ImageUri = ImageSource.FromFile("cbt.png");
                        break;
                    case TestType.AmslerGrid:
                        Title = visionTest.Current.Title = Resx.AppResources.TEST_AMSLER_GRID_ALLCAPS;
                        TestDescription = Resx.AppResources.TEST_AMSLER_GRID_DESC;
                        ImageUri = ImageSource.FromFile("agt.png");
                        break;
                }

                // Ends the loop after the first chosen result, even when its TestType matches no
                // case above.
                break;
            }

            // Reads visionTest.Current when the command runs, not when it is created, so it
            // follows any change made to Current in between.
            ProceedCommand = ReactiveCommand.CreateFromObservable(
                                () => {

                                    switch (visionTest.Current.TestType)
                                    {
                                        case TestType.VisualAcuity:
                                            return ViewStackService
                                            .PushAndDestroyLastPage(new Test.VisualAcuity.VisualAcuityTestViewModel(visionTest));
                                        case TestType.Astigmatism:
                                            return ViewStackService
                                            .PushAndDestroyLastPage(new Test.Astigmatism.AstigmatismTestViewModel(visionTest));
                                        case TestType.Presbyopia:
                                            return ViewStackService
                                            .PushAndDestroyLastPage(new Test.Presbyopia.PresbyopiaTestViewModel(visionTest));
                                        case TestType.DuoChrome:
                                            return ViewStackService
                                            .PushAndDestroyLastPage(new Test.DuoChrome.DuoChromeTestViewModel(visionTest));
                                        case TestType.ColorBlind:
                                            return ViewStackService
                                            .PushAndDestroyLastPage(new Test.ColorBlind.ColorBlindTestViewModel(visionTest));
                                        case TestType.AmslerGrid:
                                            return ViewStackService
                                            .PushAndDestroyLastPage(new Test.AmslerGrid.AmslerGridTestViewModel(visionTest));
                                        // Any TestType not listed opens the visual acuity test.
                                        default:
                                            return ViewStackService
                                            .PushAndDestroyLastPage(new Test.VisualAcuity.VisualAcuityTestViewModel(visionTest));
                                    }

                                });

            // Runs on each activation of the view, so the page event is sent every time the page
            // is shown, not just once.
            this.WhenActivated(disposable =>
            {
                // Stays empty when the TestType matches none of the cases, and that empty name is
                // what gets sent.
                var eventName = string.Empty;

                switch (visionTest.Current.TestType)
                {
                    case TestType.VisualAcuity: { eventName = "Description Vision Test Visual Acuity"; break; }
                    case TestType.Astigmatism: { eventName = "Description Vision Test Astigmatism"; break; }
                    case TestType.Presbyopia: { eventName = "Description Vision Test Presbyopia"; break; }
                    case TestType.DuoChrome: { eventName = "Description Vision Test Duo Chrome"; break; }
                    case TestType.ColorBlind: { eventName = "Description Vision Test Color Blind"; break; }
                    case TestType.AmslerGrid: { eventName = "Description Vision Test Amsler Grid"; break; }
                }

                // Sends the chosen name together with this view model as the page to the analytics
                // service.
                FirebaseAnalyticService.SendPage(eventName, this);
            });
        }
    }
}

/*
 * Shows the outcome of a VisionTest and saves a picture of it. The constructor reads the test once
 * and fixes every display value. A single test gets a colour, image and second message chosen by
 * success, plus one eye-status entry from its first result. A full run gets one left and one right
 * entry per eye result. The Save command takes the page view, finds its layout by name, stamps it
 * with a test-time label, captures it through IScreenShot after storage permission, then undoes
 * the stamp, with SavingState and SavedState letting the view react before and after.
 */
using QuabeDex.Common.Enums;
using QuabeDex.Commons;
using QuabeDex.Controls;
using QuabeDex.Data.Models;
using QuabeDex.Extensions;
using QuabeDex.NativeFeatures;
using QuabeDex.Resx;
using QuabeDex.Services.Profiles;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Language;
using ReactiveUI;
using RxNavigation;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Test
{
    public class ResultTestViewModel : AddAppointmentValidationViewModel
    {
        #region Attributes
        private readonly IScreenShot _ScreenShot;
        private readonly ILanguageService _LanguageService;
        #endregion

        /// <summary>
        /// Raised at the start of Save so the view can react; no value is exchanged.
        /// </summary>
        public readonly Interaction<Unit, Unit> SavingState;
        /// <summary>
        /// Raised when Save ends, carrying the flag and message from CaptureAndSave, or false with
        /// the exception message when Save faults.
        /// </summary>
        public readonly Interaction<(bool, string), Unit> SavedState;
        #region Read Only Properties
        public bool IsSingleTest { get; }
        public bool IsTestSuccess { get; }
        public bool ShowMessageResultP3 { get; }
        #region String Properties
        public string TestName { get; }
        public string MessageResultP1 { get; }
        public string MessageResultP2 { get; }
        #endregion
        #region Color and Image Properties
        public ImageSource ImageEmotion { get; }
        public Color FrameColor { get; }
        #endregion
        #region List Motion Property
        public List<FormattedString> LeftEyeStatus { get; }
        public List<FormattedString> RightEyeStatus { get; }
        #endregion
        #endregion
        #region Commands
        public ReactiveCommand<View, string> Save { get; }
        #endregion

        public ResultTestViewModel(VisionTest visionTest, IScreenShot screenShot = null, ILanguageService languageService = null, IProfileService profileService = null, ISettings settings = null, IViewStackService viewStackService = null, IFirebaseAnalyticService firebaseAnalyticService = null) : base(profileService, settings, viewStackService, firebaseAnalyticService, "Result Vision Test")
        {
            TestName = visionTest.Current.Title;
            IsSingleTest = !visionTest.IsAllTest;
            IsTestSuccess = visionTest.IsSuccess();

            _LanguageService = languageService ?? Locator.Current.GetService<ILanguageService>();
            var currentLanguage = _LanguageService.GetCurrentLanguage();

            // The third message is hidden only for a single test that failed; a full run always
            // shows it.
            ShowMessageResultP3 = IsTestSuccess || !IsSingleTest;
            LeftEyeStatus = new List<FormattedString>();
            RightEyeStatus = new List<FormattedString>();

            MessageResultP1 = IsTestSuccess ? AppResources.TEST_RESULT_SUCCESS_P1 : AppResources.TEST_RESULT_FAILED_P1;
            if (IsSingleTest)
            {
                FrameColor = IsTestSuccess ? (Color)Xamarin.Forms.Application.Current.Resources["Blue"] : (Color)Xamarin.Forms.Application.Current.Resources["RedChoco"];
                ImageEmotion = IsTestSuccess ? "hasilbagus.png" : "hasiljelek.png";
                MessageResultP2 = IsTestSuccess ? AppResources.TEST_RESULT_SUCCESS_P2 : AppResources.TEST_RESULT_FAILED_P2;

                // Only the first result of a single test is read, so Result must hold at least one
                // entry here.
                LeftEyeStatus.Add(visionTest.Result[0].Eye.Left.IsSuccess.ToFaCheck());
                RightEyeStatus.Add(visionTest.Result[0].Eye.Right.IsSuccess.ToFaCheck());
            }
            else
            {
                foreach (var data in visionTest.ToEyeResults())
                {
                    // The flags are inverted because ToEyeResults reports problems while ToFaCheck
                    // takes success; LeftEyeHasProblem true gives the same mark as IsSuccess
                    // false.
                    LeftEyeStatus.Add((!data.LeftEyeHasProblem).ToFaCheck());
                    RightEyeStatus.Add((!data.RightEyeHasProblem).ToFaCheck());
                }
            }

            _ScreenShot = screenShot ?? Locator.Current.GetService<IScreenShot>();

            SavingState = new Interaction<Unit, Unit>();
            SavedState = new Interaction<(bool, string), Unit>();
            Save = ReactiveCommand.CreateFromTask<View, string>(async (arg) =>
            {
                // Handle is subscribed but not awaited, so the capture goes on without waiting for
                // the view's handler.
                SavingState.Handle(Unit.Default).Subscribe();

                // Names are looked up in the passed view; a missing layout or button leaves a null
                // that throws before the try and reaches ThrownExceptions.
                var layoutTest = arg.FindByName<StackLayout>(IsSingleTest ? "SlSingleTest" : "SlAllTest");
                var frame = layoutTest.FindByName<Frame>("FrameSingleTest");
                var appointmentBtn = layoutTest.FindByName<Button>(IsSingleTest ? "BtnMakeAppointmentST" : "BtnMakeAppointmentAT");

                // The button is hidden and a timestamp label is added, so the picture shows the
                // test time but not the button. The language was read at construction, so the
                // Indonesian or English text follows the language at that point, not at save time.
                appointmentBtn.IsVisible = false;
                var testTimeLbl = new Label
                {
                    Text = string.Format(currentLanguage == Lorvobex.Language.Language.Indonesian ? "Waktu tes: {0}" : "Test time: {0}", DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm", currentLanguage.ToCultureInfo())),
                    Margin = new Thickness(0, 30, 0, 10),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 12
                };
                layoutTest.Children.Add(testTimeLbl);
                layoutTest.BackgroundColor = Color.White;
                // Forces a layout pass so the added label and the white background are in place
                // before the capture.
                layoutTest.ForceLayout();

                (bool, string) result = default;
                // Permission is checked first and requested only when missing; if it is still not
                // granted, result stays default, (false, null), and nothing is captured.
                try
                {
                    var permission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                    if (permission != PermissionStatus.Granted)
                    {
                        permission = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage))[Permission.Storage];
                    }

                    if (permission == PermissionStatus.Granted) result = await _ScreenShot.CaptureAndSave(layoutTest);
                }
                catch (Exception ex)
                {
                    // Errors from permissions or capture are logged and swallowed so the button
                    // and label are still restored below.
                    this.Log().Write(ex, $"{VmName}/SaveCommand", Splat.LogLevel.Error);
                }

                appointmentBtn.IsVisible = true;
                layoutTest.Children.Remove(testTimeLbl);
                layoutTest.Padding = 0;
                SavedState.Handle(result).Subscribe();

                // Returns the message part of the result, null when nothing was captured.
                return result.Item2;
            });
            // Faults escaping the task body are turned into a failed SavedState so the view still
            // hears that the save ended.
            this.Save.ThrownExceptions.Subscribe((exc) =>
            {
                SavedState.Handle((false, exc.Message)).Subscribe();
            });
        }
    }
}

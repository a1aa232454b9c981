/*
 * Drives the host app with scripted tap and type commands against the shared API server fixture,
 * then checks the text screen it prints after each command. Run turns a command list into one
 * screen per command. OneEyeEach and BothEyes build the tap sequence for a single test.
 * RightThenWrong chains a passing run, DONE and a failing run, so one host session covers both
 * result pages. The appointment tests first register a fresh account over HTTP, then fail a colour
 * test and follow the result page's appointment shortcut through login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace QuabeDex.Tests
{
    /// <summary>
    /// The vision self-tests from Home's vision test shortcut, typed on the host: each test with its
    /// right answers (as VisionTestViewModel holds them) and once with a wrong one, then the result page.
    /// </summary>
    [Collection(ApiServerFixture.Collection)]
    public class JobsVisionTestsTests
    {
        /// <summary>
        /// The status label text expected for a passing eye (Check) and for a failing one (Cross),
        /// matched as raw characters in the printed screen.
        /// </summary>
        private const string Check = "\uF058", Cross = "\uF057";
        private readonly ApiServerFixture _Server;

        public JobsVisionTestsTests(ApiServerFixture server) => _Server = server;

        /// <summary>The screen printed after each command: [0] at start, [i] after the i-th command (the closing quit left out).</summary>
        private string[] Run(string dataDir, params string[] commands) =>
            HostRunner.Run(_Server, dataDir, commands).Split(Environment.NewLine + "> ").Take(commands.Length + 1).ToArray();

        /// <summary>A test taken with one eye and then the other: test screen, answer page, per eye.</summary>
        private static string[] OneEyeEach(string testButton, string answerButton, string left, string right) => new[]
        {
            "tap VisionTestButton", "tap " + testButton, "tap BtnProceed",
            "tap BtnNext", "tap " + answerButton, "tap " + left,
            "tap BtnNext", "tap " + answerButton, "tap " + right,
        };

        /// <summary>
        /// For tests answered once with both eyes: the two BtnNext taps after BtnProceed lead on to
        /// the answer, and the single answer tap ends the test, six commands in all.
        /// </summary>
        private static string[] BothEyes(string testButton, string answer) => new[]
        {
            "tap VisionTestButton", "tap " + testButton, "tap BtnProceed", "tap BtnNext", "tap BtnNext", "tap " + answer,
        };

        /// <summary>
        /// Each eye's label follows its own flag. The summary text, the image and which done
        /// control is hidden depend on both eyes passing together, so one failing eye is enough for
        /// the problem wording.
        /// </summary>
        private static void AssertSingleResult(string screen, string title, bool left, bool right)
        {
            Assert.Contains("[ResultTestView]", screen);
            Assert.Contains("LblTestName Label: " + title, screen);
            Assert.Contains("LblLeftEyeStatus Label: " + (left ? Check : Cross), screen);
            Assert.Contains("LblRightEyeStatus Label: " + (right ? Check : Cross), screen);
            Assert.Contains(left && right ? "LblResultP1 Label: Your eyes look healthy." : "LblResultP1 Label: Your eyes may have a problem.", screen);
            Assert.Contains(left && right ? "ImgResult Image: <hasilbagus.png>" : "ImgResult Image: <hasiljelek.png>", screen);
            // On a full pass the done-and-save grid is hidden; on any failure the plain DONE
            // button is hidden.
            Assert.Contains(left && right ? "GridDoneAndSave Grid (hidden)" : "BtnDonePassed Button: DONE (hidden)", screen);
        }

        /// <summary>A right run, DONE back to Home, then a run with the given wrong answers.</summary>
        private string[] RightThenWrong(string title, string[] right, string[] wrong, bool wrongLeft, bool wrongRight)
        {
            // One host session runs the right commands, then DONE, then the wrong ones. With a
            // nine-command OneEyeEach run, screens[9] is the first result, screens[10] is Home and
            // screens[19], the last, is the second result.
            var screens = Run(null, right.Append("tap DONE").Concat(wrong).ToArray());

            AssertSingleResult(screens[right.Length], title, true, true);
            Assert.Contains("[HomeView]", screens[right.Length + 1]);
            // The flags name the eye that was answered wrongly, so they are negated into the pass
            // flags that AssertSingleResult expects.
            AssertSingleResult(screens.Last(), title, !wrongLeft, !wrongRight);
            return screens;
        }

        [Fact]
        public void VisualAcuityShowsOneLetterPerEyeAndItsResultFollowsTheAnswers()
        {
            // The left eye is answered 00 in both runs and the right eye 01, then 11, so only the
            // right eye fails the second run (wrongLeft false, wrongRight true).
            var screens = RightThenWrong("VISUAL ACUITY TEST", OneEyeEach("BtnVisualAcuity", "BtnAnswer", "BtnVisualAcuity00", "BtnVisualAcuity01"),
                OneEyeEach("BtnVisualAcuity", "BtnAnswer", "BtnVisualAcuity00", "BtnVisualAcuity11"), false, true);

            // Indices count commands: [2] follows the test button (its description), [3] follows
            // BtnProceed (the cover-eye prompt) and [4] follows BtnNext (the letter for the left
            // eye).
            Assert.Contains("LblDescription Label: The visual acuity test checks how sharp your vision is.", screens[2]);
            Assert.Contains("LblCoverEye Label: Cover your left eye", screens[3]);
            // The trailing newline makes the label exactly H, which rules out "H (hidden)". The
            // other letter label must be hidden at the same moment.
            Assert.Contains("TestVisualAcuity1 Label: H" + Environment.NewLine, screens[4]);
            Assert.Contains("TestVisualAcuity2 Label: Y (hidden)", screens[4]);
            // [6] follows the left eye's answer and asks for the right eye. At [7] the left eye's
            // letter is hidden, so each eye gets its own letter.
            Assert.Contains("LblCoverEye Label: Cover your right eye", screens[6]);
            Assert.Contains("TestVisualAcuity1 Label: H (hidden)", screens[7]);
        }

        /// <summary>
        /// Answering Yes for the left eye fails that eye; No on both eyes passes.
        /// </summary>
        [Fact]
        public void AstigmatismResultFollowsTheAnswers() =>
            RightThenWrong("ASTIGMATISM TEST", OneEyeEach("BtnAstigmatism", "BtnNext", "NoButton", "NoButton"),
                OneEyeEach("BtnAstigmatism", "BtnNext", "YesButton", "NoButton"), true, false);

        [Fact]
        public void PresbyopiaIsAnsweredOnceWithBothEyes()
        {
            // One answer counts for both eyes, so the wrong run fails both eyes and the right run
            // passes both.
            var screens = RightThenWrong("PRESBYOPIA TEST", BothEyes("BtnPresbyopia", "YesButton"), BothEyes("BtnPresbyopia", "NoButton"), true, true);

            // [3] follows BtnProceed: the cover-eye prompt asks for both eyes instead of one.
            Assert.Contains("LblCoverEye Label: Please use both eyes", screens[3]);
        }

        /// <summary>
        /// Answering Yes for the right eye fails only the right eye.
        /// </summary>
        [Fact]
        public void DuoChromeResultFollowsTheAnswers() =>
            RightThenWrong("DUOCHROME TEST", OneEyeEach("BtnDuoChrome", "BtnNext", "NoButton", "NoButton"),
                OneEyeEach("BtnDuoChrome", "BtnNext", "NoButton", "YesButton"), false, true);

        /// <summary>
        /// BtnColorBlind01 is the answer that passes, and BtnColorBlind00 fails both eyes.
        /// </summary>
        [Fact]
        public void ColourBlindnessIsAnsweredOnceWithBothEyes() =>
            RightThenWrong("COLOUR BLINDNESS TEST", BothEyes("BtnColorBlind", "BtnColorBlind01"),
                BothEyes("BtnColorBlind", "BtnColorBlind00"), true, true);

        [Fact]
        public void AmslerGridResultFollowsTheAnswers() =>
            RightThenWrong("AMSLER GRID TEST", OneEyeEach("BtnAmslerGrid", "BtnNext", "NoButton", "NoButton"),
                OneEyeEach("BtnAmslerGrid", "BtnNext", "YesButton", "NoButton"), true, false);

        /// <summary>All six in turn; the answers per test as in VisionTestViewModel's table.</summary>
        private static IEnumerable<string> AllTests(string vaRight, string colourBlind) => new[]
            {
                "tap VisionTestButton", "tap BtnSelectAllTest",
                "tap BtnProceed", "tap BtnNext", "tap BtnAnswer", "tap BtnVisualAcuity00", "tap BtnNext", "tap BtnAnswer", "tap " + vaRight,
            }
            .Concat(new[] { "BtnProceed", "BtnNext", "BtnNext", "NoButton", "BtnNext", "BtnNext", "NoButton" }.Select(x => "tap " + x))
            .Concat(new[] { "BtnProceed", "BtnNext", "BtnNext", "YesButton" }.Select(x => "tap " + x))
            .Concat(new[] { "BtnProceed", "BtnNext", "BtnNext", "NoButton", "BtnNext", "BtnNext", "NoButton" }.Select(x => "tap " + x))
            .Concat(new[] { "BtnProceed", "BtnNext", "BtnNext", colourBlind }.Select(x => "tap " + x))
            .Concat(new[] { "BtnProceed", "BtnNext", "BtnNext", "NoButton", "BtnNext", "BtnNext", "NoButton" }.Select(x => "tap " + x));

        [Fact]
        public void AllTestsInTurnShowEachTestPerEyeAndTheResultCanBeSaved()
        {
            // vaRight and colourBlind are set to the passing answers here. AllTests yields 38
            // commands: two to open the select-all flow, seven for each per-eye test and four for
            // each both-eyes test.
            var right = AllTests("BtnVisualAcuity01", "BtnColorBlind01").ToArray();
            // The second run fails visual acuity on the right eye (10) and colour blindness on
            // both eyes (11). SAVE is the last command, so the failing result page is the
            // next-to-last screen.
            var screens = Run(null, right.Append("tap DONE").Concat(AllTests("BtnVisualAcuity10", "BtnColorBlind11")).Append("tap SAVE").ToArray());

            // [right.Length] is the screen after the passing run's last answer, which is the
            // combined result page.
            var passed = screens[right.Length];
            Assert.Contains("LblResultAT Label: Your eyes look healthy.", passed);
            foreach (var test in new[] { "VisualAcuity", "Astigmatism", "Presbyopia", "DuoChrome", "ColorBlind", "AmslerGrid" })
                Assert.Contains($"Lbl{test}Left Label: {Check}{Environment.NewLine}{new string(' ', 10)}Lbl{test}Right Label: {Check}", passed);
            Assert.Contains("GridDoneAndSave Grid (hidden)", passed);

            var failed = screens[screens.Length - 2];
            Assert.Contains("LblResultAT Label: Your eyes may have a problem.", failed);
            Assert.Contains("LblVisualAcuityLeft Label: " + Check, failed);
            Assert.Contains("LblVisualAcuityRight Label: " + Cross, failed);
            Assert.Contains("LblColorBlindLeft Label: " + Cross, failed);
            Assert.Contains("LblColorBlindRight Label: " + Cross, failed);
            Assert.Contains("LblAmslerGridRight Label: " + Check, failed);
            // The trailing newline requires this exact wording as the whole label.
            Assert.Contains("LblResultP3 Label: Have your eyes checked regularly by an eye doctor." + Environment.NewLine, failed);
            // After SAVE, a toast confirms that the result was saved.
            Assert.Contains("[dialog] [Toast] The result has been saved to the Gallery", screens.Last());
        }

        /// <summary>
        /// Creates a fresh account through the API's /register form and returns its email; the
        /// random Guid keeps emails apart across runs on the shared server. Without
        /// completeProfile, only name, email and password are sent.
        /// </summary>
        private string Register(bool completeProfile)
        {
            var email = $"vision-{Guid.NewGuid():N}@example.com";
            var form = new Dictionary<string, string> { ["full_name"] = "Vision Tester", ["email"] = email, ["password"] = "secret1", ["password_confirmation"] = "secret1" };
            if (completeProfile)
                foreach (var (key, value) in new[] { ("phone", "081299990000"), ("gender", "male"), ("address", "Jl. Kenari 3, Bandung"), ("dob", "1990-03-07") })
                    form[key] = value;
            // The helper is synchronous, so it blocks on .Result. A response without success true
            // fails the test before any host command runs.
            using (var client = new HttpClient())
                Assert.Contains("\"success\":true", client.PostAsync(_Server.ApiUrl + "/register", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
            return email;
        }

        /// <summary>
        /// Twelve commands: six for a colour test failed with BtnColorBlind10, then the appointment
        /// shortcut, login with the new account, a confirm tap and the shortcut again.
        /// </summary>
        private static string[] FailedColourTestThenLogIn(string email) => BothEyes("BtnColorBlind", "BtnColorBlind10")
            .Concat(new[] { "tap BtnMakeAppointmentST", "type EntryMail " + email, "type EntryPassword secret1", "tap BtnLogin", "tap ConfirmButton", "tap BtnMakeAppointmentST" })
            .ToArray();

        [Fact]
        public void ResultAppointmentShortcutAsksToLogInThenOpensTheBooking()
        {
            var screens = Run(null, FailedColourTestThenLogIn(Register(true)));

            // [7] follows the first shortcut tap; with no one logged in, it opens login.
            Assert.Contains("[LoginView]", screens[7]);
            // After login, the second tap pushes the booking page on top of the result page inside
            // the tab menu.
            Assert.Contains("== TabMenuView > ResultTestView > AddAppointmentView", screens.Last());
        }

        [Fact]
        public void ResultAppointmentShortcutSendsAnIncompleteProfileToBeCompleted()
        {
            // The extra ConfirmButton answers the profile-not-complete dialog on the next-to-last
            // screen, which leads on to profile editing.
            var screens = Run(null, FailedColourTestThenLogIn(Register(false)).Append("tap ConfirmButton").ToArray());

            Assert.Contains("TitleLabel Label: Profile Not Complete", screens[screens.Length - 2]);
            Assert.Contains("[EditProfileView]", screens.Last());
        }
    }
}

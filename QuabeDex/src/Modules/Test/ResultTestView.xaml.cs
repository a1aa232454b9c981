/*
 * Builds the test-result page and wires it to its view model once the view is activated. On
 * activation it reads IsSingleTest to choose between a single-test layout and an all-tests layout,
 * binds the chosen labels, frame and image, and drops the other layout from the grid. It shows
 * either the passed or the failed button area depending on IsTestSuccess. It answers the view
 * model's SavingState and SavedState interactions by toggling a loading indicator and the visible
 * layout, then reports the save outcome. It also binds the save, back and appointment commands.
 */
using Acr.UserDialogs;
using QuabeDex.Resx;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Test
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultTestView : AddAppointmentValidationView<ResultTestViewModel>
    {
        public ResultTestView()
        {
            InitializeComponent();
            // The loading indicator starts before activation and is hidden further down, once the
            // layout and bindings are set.
            UserDialogs.Instance.ShowLoading();
            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, vm => vm.ShowMessageResultP3, v => v.LblResultP3.IsVisible);
                // IsSingleTest is read once per activation, so it must already be set on the
                // ViewModel when the view activates.
                if (ViewModel.IsSingleTest)
                {
                    this.OneWayBind(ViewModel, vm => vm.TestName, v => v.LblTestName.Text);
                    this.OneWayBind(ViewModel, vm => vm.LeftEyeStatus[0], v => v.LblLeftEyeStatus.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.RightEyeStatus[0], v => v.LblRightEyeStatus.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.ImageEmotion, v => v.ImgResult.Source);
                    this.OneWayBind(ViewModel, vm => vm.FrameColor, v => v.FrameSingleTest.BackgroundColor);
                    this.OneWayBind(ViewModel, vm => vm.MessageResultP1, v => v.LblResultP1.Text);
                    this.OneWayBind(ViewModel, vm => vm.MessageResultP2, v => v.LblResultP2.Text);

                    LayoutSingleTest.IsVisible = true;
                    // Removing the unused layout leaves only the chosen one in GridParent.
                    GridParent.Children.Remove(LayoutAllTest);
                }
                else
                {
                    this.OneWayBind(ViewModel, vm => vm.MessageResultP1, v => v.LblResultAT.Text);
                    // In this mode each status list is read at indices 0 to 5, one per test row,
                    // in the same order for both eyes.
                    this.OneWayBind(ViewModel, vm => vm.LeftEyeStatus[0], v => v.LblVisualAcuityLeft.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.LeftEyeStatus[1], v => v.LblAstigmatismLeft.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.LeftEyeStatus[2], v => v.LblPresbyopiaLeft.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.LeftEyeStatus[3], v => v.LblDuoChromeLeft.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.LeftEyeStatus[4], v => v.LblColorBlindLeft.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.LeftEyeStatus[5], v => v.LblAmslerGridLeft.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.RightEyeStatus[0], v => v.LblVisualAcuityRight.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.RightEyeStatus[1], v => v.LblAstigmatismRight.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.RightEyeStatus[2], v => v.LblPresbyopiaRight.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.RightEyeStatus[3], v => v.LblDuoChromeRight.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.RightEyeStatus[4], v => v.LblColorBlindRight.FormattedText);
                    this.OneWayBind(ViewModel, vm => vm.RightEyeStatus[5], v => v.LblAmslerGridRight.FormattedText);

                    LayoutAllTest.IsVisible = true;
                    GridParent.Children.Remove(LayoutSingleTest);
                }
                // The two button areas are mutually exclusive: a passed test shows only the done
                // button, and a failed one shows the done-and-save grid.
                BtnDonePassed.IsVisible = ViewModel.IsTestSuccess;
                GridDoneAndSave.IsVisible = !ViewModel.IsTestSuccess;
                UserDialogs.Instance.HideLoading();
                ViewModel.SavingState.RegisterHandler(context =>
                {
                    // The loading text is chosen by whether the culture name is exactly "id".
                    UserDialogs.Instance.ShowLoading(AppResources.Culture.Name.Equals("id") ? "Meyimpan..." : "Saving");
                    context.SetOutput(Unit.Default);

                    // The layout is looked up by its x:Name, matching the one kept above. It is
                    // hidden while saving and restored in the SavedState handler.
                    GridParent.FindByName<ScrollView>(ViewModel.IsSingleTest
                        ? "LayoutSingleTest"
                        : "LayoutAllTest").IsVisible = false;
                });
                ViewModel.SavedState.RegisterHandler(context =>
                {
                    GridParent.FindByName<ScrollView>(ViewModel.IsSingleTest
                        ? "LayoutSingleTest"
                        : "LayoutAllTest").IsVisible = true;

                    UserDialogs.Instance.HideLoading();

                    // When Item1 is true, a five-second success toast is shown. Off Android,
                    // "Galeri"/"Gallery" in that text becomes "Foto"/"Photos". When Item1 is
                    // false, Item2 is shown in an alert titled "Error".
                    if (context.Input.Item1)
                        UserDialogs.Instance.Toast(
                            context.Input.Item1
                                ? Device.RuntimePlatform.Equals("Android")
                                    ? AppResources.SAVE_SUCCESS
                                    : AppResources.SAVE_SUCCESS.Replace(
                                        AppResources.Culture.Name.Equals("id") ? "Galeri" : "Gallery", 
                                        AppResources.Culture.Name.Equals("id") ? "Foto" : "Photos")
                                : AppResources.SAVE_FAILED, 
                            TimeSpan.FromSeconds(5));
                    else
                        UserDialogs.Instance.Alert(context.Input.Item2, "Error");

                    // Setting the output completes the interaction, so the view model's awaiting
                    // call can continue.
                    context.SetOutput(Unit.Default);
                });

                this.BindCommand(ViewModel, vm => vm.Save, v => v.BtnSave);
                // Both done buttons run the same GoBack command.
                this.BindCommand(ViewModel, vm => vm.GoBack, v => v.BtnDonePassed);
                this.BindCommand(ViewModel, vm => vm.GoBack, v => v.BtnDoneFailed);

                // The appointment buttons get the command assigned directly rather than through
                // BindCommand, so they keep that instance until reassigned.
                BtnMakeAppointmentAT.Command = ViewModel.MakeAppointment;
                BtnMakeAppointmentST.Command = ViewModel.MakeAppointment;
            });
        }
    }
}

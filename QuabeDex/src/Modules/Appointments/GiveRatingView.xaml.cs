/*
 * Rating form: when the view activates, two star bars and a comment editor are two-way bound to
 * the view model, the send button runs its send command, and the close button uses its modal back
 * command. Handlers for three shared interactions show a loading indicator, an error popup or a
 * confirmation popup, and are disposed when the view deactivates.
 */
using Acr.UserDialogs;
using QuabeDex.Modules.Popup;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Appointments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GiveRatingView : BaseContentView<GiveRatingViewModel>
    {
        public GiveRatingView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.Bind(ViewModel, vm => vm.RatingDoctor, v => v.DoctorRatingBar.SelectedStarValue);

                this.Bind(ViewModel, vm => vm.RatingHospital, v => v.HospitalRatingBar.SelectedStarValue);

                this.Bind(ViewModel, vm => vm.Comment, v => v.CommentEditor.Text);

                this.BindCommand(ViewModel, vm => vm.SendRating, v => v.SendButton);

                CloseButton.Command = ViewModel.GoBackModal;

                Interactions.LoadingDataStarted
                            .RegisterHandler(interaction =>
                            {
                                // The output is set before the loading indicator appears, so the
                                // view model awaiting this interaction resumes at once.
                                interaction.SetOutput(Unit.Default);
                                UserDialogs.Instance.ShowLoading();
                            })
                            .DisposeWith(disposable);

                Interactions.LoadingDataFailed
                            .RegisterHandler(async interaction =>
                            {
                                // The loading indicator is hidden first so it does not stay over
                                // the error popup.
                                UserDialogs.Instance.HideLoading();
                                var result = await AlertPopup.Instance.ShowErrorAsync(interaction.Input);
                                // The popup's result goes back to the view model as the
                                // interaction output.
                                interaction.SetOutput(result);
                            }).DisposeWith(disposable);

                Interactions.ShowMessage
                           .RegisterHandler(async interaction =>
                           {
                               UserDialogs.Instance.HideLoading();
                               // Title comes from resources; message and image come from the
                               // interaction input.
                               var result = await AlertPopup.Instance.ShowAlertAsync(AppResources.RATING_SENT_TITLE_CAPS, interaction.Input.Message, "OK", false, interaction.Input.Image);
                               interaction.SetOutput(result);
                           })
                           .DisposeWith(disposable);
            });
        }

        /// <summary>
        /// Returns false; these interactions are instead handled by the handlers registered above.
        /// </summary>
        protected override bool IsBaseViewHandlingInteractions => false;
    }
}

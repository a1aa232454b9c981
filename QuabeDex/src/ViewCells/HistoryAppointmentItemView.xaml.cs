/*
 * A list cell that shows one past appointment. Each time it is activated, it copies the name,
 * description and id from its view model into labels and wires two tap gestures to view-model
 * commands, both given the same appointment object. It then styles a status badge (icon, text,
 * colours) and chooses which action icon shows, based on the appointment status. The values are
 * assigned directly rather than bound, so later view-model changes appear only when the block runs
 * again.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    public partial class HistoryAppointmentItemView : Controls.ExtViewCell<HistoryAppointmentItemViewModel>
    {
        public HistoryAppointmentItemView()
        {
            InitializeComponent();

            // The block runs on each activation and reads ViewModel right away, so ViewModel must
            // already be set by then.
            this.WhenActivated(disposable =>
            {
                this.NameLabel.Text = this.ViewModel.Name;
                this.DescriptionLabel.Text = this.ViewModel.Description;
                this.IdLabel.Text = this.ViewModel.AppointmentId;
                // Each gesture's parameter is the Appointment itself, not the item view model, so
                // the commands receive the domain object.
                this.GoImageTapGestureRecognizer.CommandParameter = this.ViewModel.Appointment;
                this.GoImageTapGestureRecognizer.Command = this.ViewModel.OpenDetailAppointment;
                this.GiveRatingTapGestureRecognizer.CommandParameter = this.ViewModel.Appointment;
                this.GiveRatingTapGestureRecognizer.Command = this.ViewModel.GiveRating;

                // A status that no case matches leaves the badge and both icons as they were,
                // whether from the XAML or from an earlier activation.
                switch (this.ViewModel.AppointmentStatus)
                {
                    case HistoryAppointmentItemViewModel.HistoryAppointmentStatus.Open:
                        this.StatusImage.Source = ImageSource.FromFile("opensmall");
                        this.StatusLabel.Text = Resx.AppResources.OPEN_ENG;
                        // Each colour comes from application resources by key and is cast
                        // directly, so a missing key or a non-Color value throws here.
                        this.StatusLabel.TextColor = (Color)Application.Current.Resources["Yellow"];
                        this.StatusFrame.BackgroundColor = (Color)Application.Current.Resources["YellowBg"];
                        this.GoImage.IsVisible = true;
                        this.GiveRatingImage.IsVisible = false;
                        break;
                    case HistoryAppointmentItemViewModel.HistoryAppointmentStatus.Confirm:
                        this.StatusImage.Source = ImageSource.FromFile("confirmsmall");
                        this.StatusLabel.Text = Resx.AppResources.CONFIRM_STATUS_DETAIL_ENG;
                        this.StatusLabel.TextColor = (Color)Application.Current.Resources["Blue"];
                        this.StatusFrame.BackgroundColor = (Color)Application.Current.Resources["BlueBg"];
                        this.GoImage.IsVisible = true;
                        this.GiveRatingImage.IsVisible = false;
                        break;
                    case HistoryAppointmentItemViewModel.HistoryAppointmentStatus.Cancelled:
                        this.StatusImage.Source = ImageSource.FromFile("cancelsmall");
                        this.StatusLabel.Text = Resx.AppResources.CANCEL_ENG;
                        this.StatusLabel.TextColor = (Color)Application.Current.Resources["RedChoco"];
                        this.StatusFrame.BackgroundColor = (Color)Application.Current.Resources["RedBg"];
                        this.GoImage.IsVisible = true;
                        this.GiveRatingImage.IsVisible = false;
                        break;
                    case HistoryAppointmentItemViewModel.HistoryAppointmentStatus.DoneWithRating:
                        this.StatusImage.Source = ImageSource.FromFile("selesaismall");
                        this.StatusLabel.Text = Resx.AppResources.DONE_ENG;
                        this.StatusLabel.TextColor = (Color)Application.Current.Resources["Green"];
                        this.StatusFrame.BackgroundColor = (Color)Application.Current.Resources["GreenBg"];
                        this.GoImage.IsVisible = true;
                        this.GiveRatingImage.IsVisible = false;
                        break;
                    // This is the only status that hides the go icon and shows the rating icon.
                    // Its badge is the same as DoneWithRating, so the two differ only in which
                    // action is offered.
                    case HistoryAppointmentItemViewModel.HistoryAppointmentStatus.DoneWithoutRating:
                        this.StatusImage.Source = ImageSource.FromFile("selesaismall");
                        this.StatusLabel.Text = Resx.AppResources.DONE_ENG;
                        this.StatusLabel.TextColor = (Color)Application.Current.Resources["Green"];
                        this.StatusFrame.BackgroundColor = (Color)Application.Current.Resources["GreenBg"];
                        this.GoImage.IsVisible = false;
                        this.GiveRatingImage.IsVisible = true;
                        break;
                }

                // Visibility changes above can alter the cell's content size, so the frame is
                // asked to lay out its children again.
                this.GridFrame.ForceLayout();
            });
        }
    }
}

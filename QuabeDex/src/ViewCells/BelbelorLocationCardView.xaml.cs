/*
 * Shows a location card: whenever a non-null view model is assigned, it copies the name, address,
 * open or closed status and formatted distance into labels and binds the view model's commands to
 * the tap gestures and buttons. Values are read once per assignment, so later property changes on
 * the same view model don't update the labels.
 */
using System;
using System.Reactive.Linq;
using QuabeDex.Commons;
using QuabeDex.Resx;
using ReactiveUI;
using ReactiveUI.XamForms;

namespace QuabeDex.ViewCells
{
    public partial class BelbelorLocationCardView : ReactiveContentView<BelbelorLocationCardViewModel>
    {
        public BelbelorLocationCardView()
        {
            InitializeComponent();

            // WhenAnyValue emits the current value at once, which is null at construction, so the
            // filter skips it until a view model is bound.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    CardTapGestureRecognizer.Command = ViewModel.ItemSelected;
                    NameLabel.Text = ViewModel.Name;
                    AddressLabel.Text = ViewModel.Address;
                    if (ViewModel.IsActive)
                        StatusLabel.Text = AppResources.OPEN;
                    else
                        StatusLabel.Text = AppResources.CLOSED;

                    DistanceLabel.Text = ViewHelper.ToFormattedDistance(ViewModel.Distance);
                    SeeDetailGestureRecognizer.Command = ViewModel.OpenDetail;
                    DirectionButton.Command = ViewModel.OpenDirection;
                    MakeAppointmentButton.Command = ViewModel.CreateAppointment;
                });
        }
    }
}

/*
 * Turns one Hospital into a read-only card view model: display fields, a distance from the user's
 * position and an open flag are computed once in the constructor. Four commands expose tap,
 * detail, directions and appointment actions. Nothing changes after construction, so a card must
 * be rebuilt to reflect a new location or opening state.
 */
using System.IO;
using System.Reactive;

using QuabeDex.Commons;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Data.Models.Hospitals;
using static QuabeDex.Modules.AddAppointmentValidationViewModel;
using QuabeDex.Modules.Hospitals;

using Lorvobex.FirebaseAnalytic;
using Lorvobex.ViewBaseModule;

using ReactiveUI;

using RxNavigation;

using Xamarin.Essentials;

namespace QuabeDex.ViewCells
{
    public class BelbelorLocationCardViewModel : BaseViewModel
    {
        public BelbelorLocationCardViewModel(
            Hospital hospital,
            Location currentLocation,
            ReactiveCommand<AppointmentDoctor, ProfileState> makeAppointment)
            : base(null, null, null)
        {
            Hospital = hospital;
            Name = hospital.Title;
            Address = hospital.Alamat;

            // Built once and reused both for the distance below and as the map destination in
            // OpenDirection.
            var hospitalLocation = new Location(Hospital.Latitude, hospital.Longitude);

            // Without a current position Distance is -1, which a kilometre distance can never be,
            // so views can tell an unknown distance from a real one such as 2.5.
            if (currentLocation == null)
                Distance = -1;
            else
                Distance = Location.CalculateDistance(currentLocation, hospitalLocation, DistanceUnits.Kilometers);

            IsActive = ViewHelper.IsHospitalOpened(hospital);

            ItemSelected = ReactiveCommand.Create(() =>
            {
                // Published on the global MessageBus, so whichever listener subscribes to
                // BelbelorLocationItemTappedEventArgs handles the tap.
                MessageBus.Current.SendMessage(new BelbelorLocationItemTappedEventArgs(hospital));
            });

            OpenDetail = ReactiveCommand.CreateFromObservable(() => ViewStackService.PushPage(new DetailBelbelorLocationViewModel(hospital, null, null, null, null, null)));

            OpenDirection = ReactiveCommand.CreateFromTask(() => Map.OpenAsync(hospitalLocation, new MapLaunchOptions { NavigationMode = NavigationMode.Driving }));

            // Not created here: the caller's command is exposed as is, so any cards given the same
            // instance share its execution state.
            CreateAppointment = makeAppointment;
        }

        public Hospital Hospital { get; }

        public string Name { get; }

        public string Address { get; }

        public double Distance { get; }

        public bool IsActive { get; }

        public ReactiveCommand<Unit, Unit> ItemSelected { get; }

        public ReactiveCommand<Unit, Unit> OpenDetail { get; }

        public ReactiveCommand<Unit, Unit> OpenDirection { get; }

        public ReactiveCommand<AppointmentDoctor, ProfileState> CreateAppointment { get; }
    }
}

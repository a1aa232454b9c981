/*
 * Shows one nearby facility in a list cell and lets the user open it in the device's map app for
 * driving directions. The view model is built from a facility and the user's current location; it
 * computes the distance once and holds a command that launches navigation. When a view model is
 * assigned to the view, the view copies its title, distance, image and command into the named
 * controls.
 */
using Xamarin.Forms.Xaml;
using ReactiveUI.XamForms;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Commons;
using Splat;
using ReactiveUI;
using System.Reactive.Concurrency;
using QuabeDex.Data.Models.Hospitals;
using Xamarin.Essentials;
using Map = Xamarin.Essentials.Map;
using Acr.UserDialogs;
using static Xamarin.Forms.PancakeView.PancakeView;
using QuabeDex.Data.Models;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NearbyFacilityItemView : ReactiveContentView<NearbyFacilityItemViewModel>
    {

        public NearbyFacilityItemView()
        {
            InitializeComponent();

            // Fires on each assignment of ViewModel; null is skipped, and because the view model's
            // properties are read-only, one copy per assignment is enough.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    TitleLabel.Text = ViewModel.Title;
                    DistanceLabel.Text = ViewHelper.ToFormattedDistance(ViewModel.Distance);
                    FacilityImage.Source = Xamarin.Forms.ImageSource.FromUri(ViewModel.ImageUri);
                    OpenFacilityGestureRecognizer.Command = ViewModel.OpenFacility;
                });
        }
    }

    public class NearbyFacilityItemViewModel : ReactiveObject, IEnableLogger
    {
        public NearbyFacilityItemViewModel(NearbyFacility nearbyFacility, Location currentLocation)
        {
            NearbyFacility = nearbyFacility;
            Title = nearbyFacility.Title;
            ImageUri = nearbyFacility.Image;


            // Captured by the command below, so it stays null whenever the distance could not be
            // computed.
            Location facilityLocation = null;
            // A latitude or longitude of exactly 0 counts as missing, and so does an unknown
            // current location; either case sets Distance to -1.
            if (currentLocation == null || nearbyFacility.Latitude == 0 || nearbyFacility.Longitude == 0)
            {
                Distance = -1;
            }
            else
            {
                facilityLocation = new Location(nearbyFacility.Latitude, nearbyFacility.Longitude);
                Distance = Location.CalculateDistance(currentLocation, facilityLocation, DistanceUnits.Kilometers);
            }

            OpenFacility = ReactiveCommand.CreateFromTask(() => {
                if (facilityLocation == null)
                {
                    // Throwing inside the command sends the error to ThrownExceptions below
                    // instead of letting it escape.
                    throw new NullReferenceException("facility location should not null");
                }
                return Map.OpenAsync(facilityLocation, new MapLaunchOptions
                {
                    Name = nearbyFacility.Title,
                    NavigationMode = NavigationMode.Driving
                });
            });

            // Any error from opening the map, including the missing-location case, is logged and
            // shown to the user as a toast message.
            OpenFacility.ThrownExceptions.Subscribe(ex => {
                this.Log().Write(ex, "FacilityItemViewModel/OpenFacility", LogLevel.Error);
                UserDialogs.Instance.Toast(ex.Message);
            });
        }


        public NearbyFacility NearbyFacility { get; }

        public string Title { get; }

        public double Distance { get; }
        public Uri ImageUri { get; }
        public ReactiveCommand<Unit, Unit> OpenFacility { get; }
    }
}

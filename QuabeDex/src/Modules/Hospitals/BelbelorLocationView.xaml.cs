/*
 * Shows hospital locations as pins on a map next to a horizontal list and a search box, and keeps
 * the pins in step with the view model's location list. On activation it binds the list and the
 * search text. It moves the user's own pin whenever the current location changes and diffs the
 * hospital pins on each collection change. When a list-item tap arrives over the message bus, it
 * centres the map on that hospital's pin. Hospital pins are tracked by hospital Id, so each
 * refresh only adds new Ids and removes dropped ones, while the user's location pin is held apart.
 */
using DynamicData;
using DynamicData.Binding;
using QuabeDex.Resx;
using QuabeDex.ViewCells;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace QuabeDex.Modules.Hospitals
{
    public partial class BelbelorLocationView : AddAppointmentValidationView<BelbelorLocationViewModel>
    {
        /// <summary>
        /// Kept separate from the hospital pins so it can be swapped on each location update
        /// without the Id diff touching it.
        /// </summary>
        private Pin _MyLocationPin;
        /// <summary>
        /// Maps a hospital Id to its pin. It is updated on the pool thread as soon as a pin is
        /// queued, before the main thread has actually put it on the map.
        /// </summary>
        private readonly Dictionary<long, Pin> _HospitalsPin = new Dictionary<long, Pin>();

        public BelbelorLocationView()
        {
            InitializeComponent();

            // Initial camera at a fixed centre with a 5 km radius, shown until a current location
            // arrives.
            CurrentMap.MoveToRegion(
                MapSpan.FromCenterAndRadius(
                    new Position(-6.198616664444444, 106.83680313491823),
                    Distance.FromKilometers(5)
                )
            );

            this.WhenActivated(disposable =>
            {
                this.OneWayBind(
                        ViewModel,
                        vm => vm.BelbelorLocations,
                        v => v.LocationHorizontalListView.ItemsSource
                    );

                this.Bind(
                    ViewModel,
                    vm => vm.SearchQuery,
                    v => v.SearchLocationsEntry.Text
                );

                // Null locations are filtered out, and the handler moves to the main thread
                // because it edits the map's pins and camera directly.
                this.WhenAnyValue(x => x.ViewModel.CurrentLocation)
                    .Where(x => x is object)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(UpdateMapLocation)
                    .Subscribe()
                    .DisposeWith(disposable);

                // Pins are diffed whenever the list changes, so a search that swaps branches
                // while keeping the same count still refreshes the pins. The work runs on
                // the task pool, and pin-collection edits are posted back to the main thread.
                this.ViewModel.BelbelorLocations
                    .ObserveCollectionChanges()
                    .ObserveOn(RxApp.TaskpoolScheduler)
                    .DistinctUntilChanged()
                    .Do(x =>
                    {
                        UpdateHospitalLocations();
                    })
                    .Subscribe()
                    .DisposeWith(disposable);

                MessageBus.Current
                    .Listen<BelbelorLocationItemTappedEventArgs>()
                    .Do(UpdateSelectedPin)
                    .Subscribe()
                    .DisposeWith(disposable);

                // Starts the hospital load once per activation; its results come back through the
                // collection-change subscription above.
                Observable.Return(Unit.Default)
                    .InvokeCommand(ViewModel.GetHospitals);
            });
        }

        private void UpdateSelectedPin(BelbelorLocationItemTappedEventArgs belbelorLocation)
        {
            // A null event or hospital falls back to key -1, which matches nothing unless a
            // hospital has that Id, so the tap is ignored.
            if (_HospitalsPin.TryGetValue(belbelorLocation?.Hospital?.Id ?? -1, out var pin))
            {
                CurrentMap.MoveToRegion(MapSpan.FromCenterAndRadius(pin.Position, Distance.FromKilometers(5)));

                CurrentMap.SelectedPin = pin;
            }
        }

        private void UpdateHospitalLocations()
        {
            // The whole current list is read here rather than the change event, so the diff always
            // compares against the full set.
            var hospitals = ViewModel.BelbelorLocations;
            if (hospitals is null)
            {
                return;
            }

            AddNewHospitalsPins(hospitals);
        }

        /// <summary>
        /// Removes hospital pin (hospital location that has been solved as per my location)
        /// </summary>
        private void RemoveOldHospitalsPins()
        {
            // Remove all pins, no need to put it to dictionary
            foreach (var pin in CurrentMap.Pins.ToList())
            {
                // This equality check leaves the user's location pin on the map.
                if (!pin.Equals(_MyLocationPin))
                {
                    CurrentMap.Pins.Remove(pin);
                }
            }
        }

        private void AddNewHospitalsPins(IEnumerable<BelbelorLocationCardViewModel> newHospitals)
        {
            // Only the keys matter and the values stay null. A repeated Id within one list makes
            // Add throw.
            var newHospitalsPins = new Dictionary<long, Pin>();

            var icon = BitmapDescriptorFactory.FromBundle("pin.png");

            foreach (var hospital in newHospitals)
            {
                // tandai id sebagai hospital dalam list baru
                newHospitalsPins.Add(hospital.Hospital.Id, null);

                // tambahkan pin yang belum ada
                if (!_HospitalsPin.TryGetValue(hospital.Hospital.Id, out var existingPin))
                {
                    var position = new Position(hospital.Hospital.Latitude, hospital.Hospital.Longitude);

                    var hospitalPin = new Pin
                    {
                        Label = hospital.Name ?? "-",
                        Address = hospital.Address,
                        Type = PinType.Generic,
                        Position = position,
                        Icon = icon,
                        // simpan data yang dibutuhkan
                        Tag = hospital.Hospital.Id
                    };

                    // terpaksa dijalankan di main thread begini karena msh bertele2:
                    // https://github.com/xamarin/Xamarin.Forms.GoogleMaps/issues/686
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        CurrentMap.Pins.Add(hospitalPin)
                    );

                    // Recorded at once so a later refresh neither re-adds this Id nor misses it
                    // when pruning.
                    _HospitalsPin.Add(hospital.Hospital.Id, hospitalPin);
                }
            }

            // check jika ada pin hospital yg dlm list lama tapi tidak dalam list yang baru, berarti block tsb hrs diremove
            var dictionaryOfPinsToBeRemoved = _HospitalsPin
                .Where(kvp => !newHospitalsPins.ContainsKey(kvp.Key))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // If no Id was dropped from the list, nothing needs removing.
            if (dictionaryOfPinsToBeRemoved.Any() != true)
            {
                return;
            }

            // The query is deferred over the snapshot dictionary, so it still yields the right
            // pins when it runs later on the main thread, after _HospitalsPin has been pruned
            // below. For example, with old Ids {1,2,3} and new Ids {2,3,4}, 4 is added and 1 lands
            // in the snapshot, so its pin leaves both the map and the dictionary.
            var pinsToBeRemoved = dictionaryOfPinsToBeRemoved.Select(x => x.Value);

            // terpaksa dijalankan di main thread begini karena msh bertele2:
            // https://github.com/xamarin/Xamarin.Forms.GoogleMaps/issues/686
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CurrentMap.Pins.RemoveMany(pinsToBeRemoved);
            });

            foreach (var pin in dictionaryOfPinsToBeRemoved)
            {
                _HospitalsPin.Remove(pin.Key);
            }
        }

        private void UpdateMapLocation(Location location)
        {
            // The old pin is removed first so the map never shows two location pins.
            if (_MyLocationPin != null)
            {
                CurrentMap.Pins.Remove(_MyLocationPin);
            }

            var positionMyLocation = new Position(location.Latitude, location.Longitude);

            _MyLocationPin = new Pin
            {
                Label = AppResources.MY_LOCATION_TITLE_CAPS,
                Type = PinType.Generic,
                Position = positionMyLocation
            };

            CurrentMap.Pins.Add(_MyLocationPin);

            // Recentres on the user with the same 5 km radius used for the initial view and for
            // selected pins.
            CurrentMap.MoveToRegion(MapSpan.FromCenterAndRadius(positionMyLocation, Distance.FromKilometers(5)));
        }
    }
}

// Stand-in for Xamarin.Essentials Geolocation and Location (the phone's GPS): the host gives the position.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Great-circle distance by the haversine formula on a 6371 km sphere.
        /// </summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            const double earthRadiusKm = 6371.0;
            double ToRadians(double degrees) => degrees * Math.PI / 180.0;
            var dLat = ToRadians(locationEnd.Latitude - locationStart.Latitude);
            var dLon = ToRadians(locationEnd.Longitude - locationStart.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(ToRadians(locationStart.Latitude)) * Math.Cos(ToRadians(locationEnd.Latitude)) *
                    Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var km = earthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }
    }

    public enum GeolocationAccuracy
    {
        Default
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    /// <summary>
    /// Gives the position the host set in Current; null while none is known, as on a phone without a fix.
    /// </summary>
    public static class Geolocation
    {
        public static Location Current { get; set; }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Current);

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Current);
    }
}

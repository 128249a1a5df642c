// Stand-in for Xamarin.Essentials Geolocation: the phone's position. It is the phone's state, not
// an answer the person gives, so it is a file of the phone: "location" in the phone's data folder
// (the launcher's --data, $HOME) holding "latitude longitude", e.g. "37.9922 -1.1307". Without the
// file the phone has no fix and, as the real one then does, GetLocationAsync gives null.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "location");
            if (!File.Exists(file))
            {
                return Task.FromResult<Location>(null);
            }
            string[] parts = File.ReadAllText(file).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }
}

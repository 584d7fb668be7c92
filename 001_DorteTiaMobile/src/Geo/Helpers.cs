/*
 * Static geographic helpers over Xamarin.Forms.Maps positions. Distance gives the great-circle
 * distance between two points. CalculateCenterAndRadius averages a set of points into a center and
 * uses Distance to find how far the farthest point is from it. Two thin wrappers make a new Maps
 * Geocoder for each call to look up addresses and positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace DorteTia.Mobile.Geo
{
    public class Helpers
    {
        public static double Deg2Rad(double deg)
        {
            return deg * Math.PI / 180.0;
        }

        public static double Rad2Deg(double rad)
        {
            return rad / Math.PI * 180.0;
        }

        public enum Unit
        {
            Miles,
            Kilometers,
            NauticalMiles
        }

        public static double Distance(Xamarin.Forms.Maps.Position pos1, Xamarin.Forms.Maps.Position pos2, Unit unit = Unit.Miles)
        {
            var lat1 = pos1.Latitude;
            var lon1 = pos1.Longitude;
            var lat2 = pos2.Latitude;
            var lon2 = pos2.Longitude;
            var theta = lon1 - lon2;
            // This is the spherical law of cosines: the dot product of the two points as unit
            // vectors, which Acos then turns into the central angle.
            var dist = Math.Sin(Deg2Rad(lat1)) * Math.Sin(Deg2Rad(lat2)) + Math.Cos(Deg2Rad(lat1)) * Math.Cos(Deg2Rad(lat2)) * Math.Cos(Deg2Rad(theta));
            dist = Math.Acos(dist);
            dist = Rad2Deg(dist);
            // One degree of arc is 60 nautical miles, and 1.1515 converts that to statute miles.
            // For example, a 1° latitude difference gives 69.09 miles, or 111.19 km after the
            // Kilometers factor.
            dist = dist * 60 * 1.1515;
            // Miles needs no case because dist is already in miles, and any other unit value falls
            // through unchanged.
            switch (unit)
            {
                case Unit.Kilometers:
                    dist = dist * 1.609344;
                    break;
                case Unit.NauticalMiles:
                    dist = dist * 0.8684;
                    break;
            }

            return dist;
        }

        public static async Task<IEnumerable<string>> GetAddressesForPositionAsync(Xamarin.Forms.Maps.Position position)
        {
            return await new Xamarin.Forms.Maps.Geocoder().GetAddressesForPositionAsync(position);
        }

        public static async Task<IEnumerable<Xamarin.Forms.Maps.Position>> GetPositionsForAddressAsync(string address)
        {
            return await new Xamarin.Forms.Maps.Geocoder().GetPositionsForAddressAsync(address);
        }

        /// <summary>
        /// Returns the spherical centroid of the positions. The out radius is the distance in miles
        /// from that centroid to the farthest position.
        /// </summary>
        public static Xamarin.Forms.Maps.Position CalculateCenterAndRadius(List<Xamarin.Forms.Maps.Position> positions, out double radius)
        {
            Xamarin.Forms.Maps.Position center;
            double x = 0;
            double y = 0;
            double z = 0;
            // An empty list cannot be averaged, so a fixed fallback center and a radius of 350 are
            // returned.
            if (positions.Count == 0)
            {
                radius = 350.0;
                center = new Xamarin.Forms.Maps.Position(41.933777, 12.511597);
            }
            else
            {
                // Each position is turned into a 3D unit vector and the vectors are summed.
                // Averaging vectors rather than raw degrees keeps the result correct across the
                // ±180° longitude seam.
                foreach (var pos in positions)
                {
                    var lat = pos.Latitude * Math.PI / 180.0;
                    var lon = pos.Longitude * Math.PI / 180.0;
                    var cosLat = Math.Cos(lat);
                    var sinLon = Math.Sin(lon);
                    x += cosLat * Math.Cos(lon);
                    y += cosLat * sinLon;
                    z += Math.Sin(lat);
                }
                int total = positions.Count;
                x /= total;
                y /= total;
                z /= total;
                // Atan2 converts the mean vector back to longitude and latitude. The vector's
                // length does not matter, so it needs no normalizing.
                var centralLon = Math.Atan2(y, x);
                var hyp = Math.Sqrt(x * x + y * y);
                var centralLat = Math.Atan2(z, hyp);
                center = new Xamarin.Forms.Maps.Position(centralLat * 180.0 / Math.PI, centralLon * 180.0 / Math.PI);
                radius = positions.Max(p => Math.Abs(Distance(center, p)));
                // When every position is identical, the radius is 0. Rounding can also push the
                // Acos input above 1, which gives NaN. Both cases become a small nonzero radius of
                // 0.1.
                if (radius == 0.0 || Double.IsNaN(radius)) radius = 0.1;
            }
            return center;
        }
    }
}

// Stand-in for Xamarin.Forms.GoogleMaps' Geocoder (Google's geocoding service): addresses are
// looked up in a small list of world cities shipped here. Each query word (2+ letters) scores 2 when
// it is a word of the place's name, 1 when it starts one (3+ letters); places scoring above zero
// are returned best first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public class Geocoder
    {
        static readonly (string Name, double Lat, double Lng)[] Places =
        {
            ("Paris, France", 48.8566, 2.3522),
            ("Lyon, France", 45.7640, 4.8357),
            ("Marseille, France", 43.2965, 5.3698),
            ("London, United Kingdom", 51.5074, -0.1278),
            ("Manchester, United Kingdom", 53.4808, -2.2426),
            ("Berlin, Germany", 52.5200, 13.4050),
            ("Munich, Germany", 48.1351, 11.5820),
            ("Madrid, Spain", 40.4168, -3.7038),
            ("Rome, Italy", 41.9028, 12.4964),
            ("Bucharest, Romania", 44.4268, 26.1025),
            ("New York, USA", 40.7128, -74.0060),
            ("Los Angeles, USA", 34.0522, -118.2437),
            ("San Francisco, USA", 37.7749, -122.4194),
            ("Toronto, Canada", 43.6532, -79.3832),
            ("Tokyo, Japan", 35.6762, 139.6503),
            ("Sydney, Australia", -33.8688, 151.2093),
        };

        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            var query = Words(address).Where(w => w.Length >= 2).ToList();
            var found = Places
                .Select(p => (Place: p, Score: query.Sum(q => Words(p.Name).Contains(q) ? 2
                    : q.Length >= 3 && Words(p.Name).Any(w => w.StartsWith(q, StringComparison.Ordinal)) ? 1 : 0)))
                .Where(p => p.Score > 0)
                .OrderByDescending(p => p.Score)
                .Select(p => new Position(p.Place.Lat, p.Place.Lng))
                .ToList();
            return Task.FromResult<IEnumerable<Position>>(found);
        }

        static string[] Words(string text) =>
            new string((text ?? "").ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray())
                .Split(' ', StringSplitOptions.RemoveEmptyEntries);
    }
}

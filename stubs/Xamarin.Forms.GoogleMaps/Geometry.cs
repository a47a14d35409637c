// Stand-in for Xamarin.Forms.GoogleMaps' value types and pins: Position, Distance, MapSpan,
// CameraPosition, Pin, PinType, BitmapDescriptor(Factory).
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public readonly record struct Position(double Latitude, double Longitude);

    public readonly struct Distance
    {
        Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Kilometers => Meters / 1000;

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }
        public double Zoom { get; }
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor() { }
    }

    public static class BitmapDescriptorFactory
    {
        /// <summary>
        /// The color is dropped here, whereas the library's descriptor keeps it to tint the marker.
        /// </summary>
        public static BitmapDescriptor DefaultMarker(Color color) => new BitmapDescriptor();
    }

    public class Pin
    {
        public string Label { get; set; }
        public string Address { get; set; }
        public Position Position { get; set; }
        public PinType Type { get; set; }
        public BitmapDescriptor Icon { get; set; }
    }
}

// Stand-in for Xamarin.Forms.GoogleMaps' Map control: pins, camera (MoveToRegion sets CameraPosition
// and raises CameraIdled), SelectedPin, UiSettings and the XAML's settings. A renderer lists Pins
// and calls SendInfoWindowClicked(pin) when the user taps a pin's info window.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
        None
    }

    public class UiSettings
    {
        public bool MyLocationButtonEnabled { get; set; }
        public bool CompassEnabled { get; set; } = true;
    }

    public class CameraIdledEventArgs : EventArgs
    {
        public CameraIdledEventArgs(CameraPosition position) => Position = position;

        public CameraPosition Position { get; }
    }

    public class InfoWindowClickedEventArgs : EventArgs
    {
        public InfoWindowClickedEventArgs(Pin pin) => Pin = pin;

        public Pin Pin { get; }
    }

    public class Map : View
    {
        public static readonly BindableProperty SelectedPinProperty = Create(nameof(SelectedPin), typeof(Pin), null);
        public static readonly BindableProperty IsShowingUserProperty = Create(nameof(IsShowingUser), typeof(bool), false);
        public static readonly BindableProperty MyLocationEnabledProperty = Create(nameof(MyLocationEnabled), typeof(bool), false);
        public static readonly BindableProperty IsTrafficEnabledProperty = Create(nameof(IsTrafficEnabled), typeof(bool), false);
        public static readonly BindableProperty MapTypeProperty = Create(nameof(MapType), typeof(MapType), MapType.Street);
        public static readonly BindableProperty HasZoomEnabledProperty = Create(nameof(HasZoomEnabled), typeof(bool), true);

        static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(Map), defaultValue);

        public Pin SelectedPin { get => (Pin)GetValue(SelectedPinProperty); set => SetValue(SelectedPinProperty, value); }
        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
        public bool MyLocationEnabled { get => (bool)GetValue(MyLocationEnabledProperty); set => SetValue(MyLocationEnabledProperty, value); }
        public bool IsTrafficEnabled { get => (bool)GetValue(IsTrafficEnabledProperty); set => SetValue(IsTrafficEnabledProperty, value); }
        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public bool HasZoomEnabled { get => (bool)GetValue(HasZoomEnabledProperty); set => SetValue(HasZoomEnabledProperty, value); }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public UiSettings UiSettings { get; } = new UiSettings();
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new Position(0, 0), 2);

        public event EventHandler<CameraIdledEventArgs> CameraIdled;
        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;

        /// <summary>
        /// Unlike the library, which hands the move to the native map and raises CameraIdled once
        /// that map settles, this stub sets CameraPosition at once, ignores animate and raises
        /// CameraIdled before returning.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            // Zoom at which the span's diameter fills a 256-dot-wide world tile.
            var zoom = Math.Log(40075.0 / Math.Max(0.001, 2 * mapSpan.Radius.Kilometers), 2);
            CameraPosition = new CameraPosition(mapSpan.Center, Math.Clamp(zoom, 0, 21));
            OnPropertyChanged(nameof(CameraPosition));
            CameraIdled?.Invoke(this, new CameraIdledEventArgs(CameraPosition));
        }

        public void SendInfoWindowClicked(Pin pin)
        {
            SelectedPin = pin;
            InfoWindowClicked?.Invoke(this, new InfoWindowClickedEventArgs(pin));
        }
    }
}

/*
 * Shows a Google map whose pins and camera are driven by the page's view model through
 * MessagingCenter, and feeds the map's camera position back into that view model. "Map-Update"
 * replaces every pin and centres within 15 km of the first one, while "Map-Location-Update"
 * centres within 10 km of a given position. Tapping a pin's info window stores that pin in the
 * view model and runs its navigation command. The first time any instance appears, the page
 * centres on the device's last known location and checks tutorials.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TelraRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstagramSearchPage : ContentPage
    {
        /// <summary>
        /// Static, so the first-appearance setup runs once per process, not once per page instance.
        /// </summary>
        static bool IsSetup = false;
        public InstagramSearchPage()
        {
            InitializeComponent();
            
            
            MyMap.UiSettings.MyLocationButtonEnabled = true;
            MyMap.UiSettings.CompassEnabled = false;
            MessagingCenter.Subscribe<InstagramSearchPageVm, System.Collections.Generic.List<Pin>>(this, "Map-Update", (sender, pins) =>
            {
                // A null or empty list leaves the current pins and camera unchanged.
                if (pins != null && pins.Any())
                {
                    MyMap.Pins.Clear();
                    foreach (var pin in pins)
                    {
                        MyMap.Pins.Add(pin);
                    }

                    MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(pins.FirstOrDefault().Position, Distance.FromKilometers(15)), true);
                }
            });
            
            MessagingCenter.Subscribe<InstagramSearchPageVm, Position>(this, "Map-Location-Update", (sender, position) =>
            {
                if (!position.Equals(null))
                {
                    MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(10)), true);
                }
            });

            MyMap.InfoWindowClicked += (sender, args) =>
            {
                (BindingContext as InstagramSearchPageVm).SelectedPin = args.Pin;
                (BindingContext as InstagramSearchPageVm).NavigateToPostsPage.Execute(null);
            };
        }
        async Task SetMap()
        {
            try
            {
                // SetMap is started from Task.Run, so the map work is posted back to the UI
                // thread, and SetMap finishes once the work is queued, not once the map has moved.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var pos = await GetLocation();
                    MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(pos.Latitude, pos.Longitude), Distance.FromKilometers(10)), true);
                    UpdatePosition(MyMap?.CameraPosition);
                });
            }
            catch
			{
            }
        }

        private void HtmlLabel_OnNavigated(object sender, WebNavigatingEventArgs e)
        {
            MessagingCenter.Send(this, "WordTapped", e.Url);
        }

        /// <summary>
        /// Each time the camera settles, the view model receives its new position.
        /// </summary>
        private void MyMap_OnCameraIdled(object sender, CameraIdledEventArgs e)
        {
            UpdatePosition(e.Position);
        }

        void UpdatePosition(Xamarin.Forms.GoogleMaps.CameraPosition cameraPosition)
        {
            try
            {
                (BindingContext as InstagramSearchPageVm).MapPosition = cameraPosition;
            }
            catch
            {
            }
        }
        
        static async Task<Xamarin.Essentials.Location> GetLocation()
		{
            Xamarin.Essentials.Location pos = null;
            try
            {
                pos = await Geolocation.GetLastKnownLocationAsync();
            }
            catch
            {
            }

            // When no last known location exists or the lookup throws, a fixed fallback position
            // is returned, so callers never get null.
            return pos ?? new Location(37.336003, -120.500654);
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
            if (!IsSetup)
			{
                IsSetup = true;
                
                Task.Run(async () => 
                     await SetMap()
                );
                // This runs right after SetMap is scheduled, so it reports the camera from before
                // the location move; that move is reported later by SetMap and by the camera-idle
                // handler.
                UpdatePosition(MyMap?.CameraPosition);
                (BindingContext as InstagramSearchPageVm).CheckTutorials();
            }
        }
    }
}

/*
 * Drives a map search in which a text query and an address text become location results around a
 * point, published as map pins. Commands from the view call LoadData or SearchLocationByAddress.
 * SearchPins normalizes the query and picks a center: the geocoded address, or the camera target
 * when the address is empty, the default text or not found. It then asks the engine for locations
 * there and keeps only pins within 40 km of that center. Map changes go out as "Map-Update" and
 * "Map-Location-Update" messages, and PinsTemp keeps the last result so a tapped pin can be
 * matched back to its item.
 */
using Datacollector.Insta;
using Instagram.Api.Private.Client.Comments;
using Instagram.Api.Private.Client.Foundation;
using Instagram.Api.Private.Client.Locations;
using Instagram.Api.Private.Client.Locations.Items;
using Instagram.Api.Private.Client.TimeLine;
using Instagram.Api.Private.Client.TimeLine.UserStories;
using Newtonsoft.Json;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Location = Xamarin.Essentials.Location;
using Pin = Xamarin.Forms.GoogleMaps.Pin;

namespace TelraRo.ViewModels
{
    public class InstagramSearchPageVm : Pinn2ViewModel
    {
        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                _searchQuery = value;
                RaisePropertyChanged(() => SearchQuery);
            }
        }
        public string SearchAddressQuery
        {
            get => _searchAddressQuery;
            set
            {
                _searchAddressQuery = value;
                RaisePropertyChanged(() => SearchAddressQuery);
            }
        }
        public CameraPosition MapPosition { get; set; }
        public NotifyTaskCompletion<FLocation> Pins { get; set; }
        public FLocation PinsTemp { get; set; }
        /// <summary>
        /// Setting null clears IsPinSelected but leaves LastActivePin on the previous pin, so the
        /// posts command still acts on the last pin tapped; this setter raises no change
        /// notification of its own.
        /// </summary>
        public Pin SelectedPin
        {
            get => _selectedPin;
            set
            {
                _selectedPin = value;
                if (value != null)
                {
                    LastActivePin = value;
                }
                IsPinSelected = value != null;
            }
        }
        public Pin LastActivePin
        {
            get => _lastActivePin; set
            {
                _lastActivePin = value;
                RaisePropertyChanged(() => LastActivePin);
            }
        }
        public bool IsPinSelected
        {
            get => _isPinSelected;
            set
            {
                _isPinSelected = value;
                RaisePropertyChanged(() => IsPinSelected);
            }
        }
        /// <summary>
        /// LoadData replaces Pins with a new task wrapper on each run, so the view binds to the
        /// latest search.
        /// </summary>
        public ICommand Search => _search ?? (_search = new Command(() =>
                        {
                            LoadData(true);
                        }));
        public ICommand ClearSearch => _clearSearch ?? (_clearSearch = new Command(() =>
        {
            SearchQuery = "";
        }));
        public ICommand ClearLocation => _clearLocation ?? (_clearLocation = new Command(() =>
        {
            SearchAddressQuery = "";
        }));
        /// <summary>
        /// Geocodes first so the map moves even with no query; a pin search follows only when there
        /// is query text, and SearchPins geocodes again unless the address is the default text.
        /// </summary>
        public ICommand SearchLocation => _searchLocation ?? (_searchLocation = new Command(async () =>
        {
            await SearchLocationByAddress();
            if (!string.IsNullOrEmpty(SearchQuery))
            {
                await SearchPins();
            }
        }));
        public ICommand NavigateToPostsPage => _navigateToPostsPage ?? (_navigateToPostsPage = new Command(() =>
                        {
                            OpenPostsPage(LastActivePin);
                        }));
        /// <summary>
        /// The address box starts on the default text, which SearchPins treats as "use the camera
        /// target" rather than an address to geocode.
        /// </summary>
        public InstagramSearchPageVm(IEngine instaApi)
        {
            SearchQuery = "";
            InstaApi = instaApi;
            SearchAddressQuery = CurrentLocationText;
        }

        const string CurrentLocationText = "Around Current Location";
        private string _searchQuery;
        private string _searchAddressQuery;
        private bool _isPinSelected;
        private Pin _selectedPin;
        private Pin _lastActivePin;
        private ICommand _search;
        private ICommand _navigateToPostsPage;
        private ICommand _searchLocation;
        private ICommand _clearLocation;
        private ICommand _clearSearch;
        private IEngine InstaApi;
        /// <summary>
        /// Pins keep only label, address and position, so the result item is found by matching its
        /// Title to the pin's Label; with no stored results or no pin nothing happens.
        /// </summary>
        async void OpenPostsPage(Pin pin)
        {
            if (PinsTemp != null && pin != null && PinsTemp.Items != null && PinsTemp.Items.Any())
            {
                await NavigationService.NavigateToAsync<InstagramLocationPostsPageVm>(
                    PinsTemp.Items.First(a => a.Title != null && a.Title.Equals(pin?.Label)));
            }
        }
        /// <summary>
        /// The tip is delayed two seconds and run on the UI thread; the timer callback returns
        /// false so it fires once.
        /// </summary>
        public async void CheckTutorials()
        {
            if (VersionTracking.IsFirstLaunchEver)
            {
                Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (VersionTracking.IsFirstLaunchEver)
                        {
                            await DialogService.ShowAlertAsync("Search insta accounts for businesses and services in a specific geolocation. get direction, see shared photos, read reviews on Yelp, book tables, book rooms and airlines, buy items, etc ... directly from the insta post", "Tips", "Ok");
                        }
                    });
                    return false;
                });
            }
        }
        /// <summary>
        /// Wraps a fresh SearchPins task so bindings can observe its completion and result.
        /// </summary>
        void LoadData(bool reset = false)
        {
            Pins = new NotifyTaskCompletion<FLocation>(SearchPins());
        }
        /// <summary>
        /// Returns the raw engine result and stores it in PinsTemp, but only when the search does
        /// not throw; on failure analytics and PinsTemp are skipped while the finally block still
        /// clears IsBusy.
        /// </summary>
        private async Task<FLocation> SearchPins()
        {
            NormalizeSearchQuery();
            IsBusy = true;
            // Clears the earlier selection, since its pin belongs to the previous results.
            SelectedPin = null;
            LastActivePin = null;
            IsPinSelected = false;
            List<Pin> pins;
            FLocation res = new FLocation();

            RaisePropertyChanged(() => Pins);
            try
            {
                Position? mapSearch = null;
                // The text is trimmed before comparing, so the default text with surrounding
                // spaces still means the camera target.
                if (!string.IsNullOrEmpty(SearchAddressQuery) && !SearchAddressQuery.Trim().Equals(CurrentLocationText))
                {
                    mapSearch = await SearchLocationByAddress();
                }
                // Falls back to the camera target and sets mapSearch to it, so the distance filter
                // below always has a center. Coordinates use the invariant culture so the decimal
                // separator is a dot on every device locale, e.g. "44.43" rather than "44,43".
                if (!mapSearch.HasValue)
                {
                    res = await InstaApi.SearchLocations(SearchQuery, MapPosition.Target.Latitude.ToString(CultureInfo.InvariantCulture), MapPosition.Target.Longitude.ToString(CultureInfo.InvariantCulture));
                    mapSearch = new Position(MapPosition.Target.Latitude, MapPosition.Target.Longitude);
                }
                else
                {
                    res = await InstaApi.SearchLocations(SearchQuery, mapSearch.Value.Latitude.ToString(CultureInfo.InvariantCulture), mapSearch.Value.Longitude.ToString(CultureInfo.InvariantCulture));
                }
                
                // Items without coordinates are dropped; each remaining item becomes a blue pin
                // labelled with its Title, which OpenPostsPage later matches on.
                pins = res.Items.Where(a => a.Location != null).Select(a => new Pin
                {
                    Position = new Position(
                        (double)a.Location.Lat,
                        (double)a.Location.Lng
                    ),
                    Type = PinType.SearchResult,
                    Label = a.Title,
                    Address = a.Subtitle,
                    Icon = BitmapDescriptorFactory.DefaultMarker(Color.Blue)
                })
                    .ToList();
                //To set circle radius
                pins = pins.Where(a => new Location(a.Position.Latitude, a.Position.Longitude)
                .CalculateDistance(mapSearch.Value.Latitude, mapSearch.Value.Longitude, DistanceUnits.Kilometers) <= 40).ToList();
                // Only pins within 40 km of the center are sent; a result 55 km away stays in res
                // and PinsTemp but is never drawn.
                MessagingCenter.Send(this, "Map-Update", pins);
            }
            finally
            {
                IsBusy = false;
            }
            // Logged after a successful search, with the normalized query and the address text as
            // entered.
            DependencyService.Get<IAnalyticsService>().LogEvent("search_map", new Dictionary<string, string>(){{
                "query",SearchQuery
            },
            {
                    "location",SearchAddressQuery
            }
            });
            PinsTemp = res;
            return res;
        }
        /// <summary>
        /// Returns the first geocoded position and moves the map there; with no match it returns
        /// null and sends no message.
        /// </summary>
        private async Task<Position?> SearchLocationByAddress()
        {
            var location = (await new Geocoder().GetPositionsForAddressAsync(SearchAddressQuery));
            // An address the geocoder cannot resolve gives no position, not 0,0.
            if (!location.Any()) return null;
            var loc = location.FirstOrDefault();
            MessagingCenter.Send(this, "Map-Location-Update", loc);
            return loc;
        }
        /// <summary>
        /// Blank queries are left unchanged. The plural check runs before symbols are stripped, so
        /// "Restaurants" becomes "restaurant" while "#Restaurants" only becomes "Restaurants".
        /// </summary>
        private void NormalizeSearchQuery()
        {
            if (string.IsNullOrWhiteSpace(SearchQuery))
            {
                return;
            }
            if (SearchQuery.ToLower().Equals("restaurants"))
            {
                SearchQuery = "restaurant";
            }
            SearchQuery = SearchQuery.Replace("@", "").Replace("#", "");
        }
    }
}

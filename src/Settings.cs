/*
 * Holds app-wide static settings: ad unit ids and store links chosen by platform, brand and
 * caption text for Instagram reposts, fixed web links, base urls read from environment variables
 * with fallbacks, an in-memory id-to-name map, and the login response kept as JSON in secure
 * storage. SetAuth, GetAuth and DeleteAuth all share the "auth" key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelraRo.Models.Backend;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo
{
    public abstract class Settings
    {
        public static string AdMobUnitId()
        {
            var adUnitId = "YOUR_IOS_ADMOB_UNIT_ID";
            if (Device.RuntimePlatform == ("Android"))
            {
                adUnitId = "YOUR_ANDROID_ADMOB_UNIT_ID";
            }
            return adUnitId;
        }
        /// <summary>
        /// Shared by every caller for the life of the process and keyed by id; entries are only
        /// added through AddToCollections.
        /// </summary>
        public static Dictionary<string, string> Collections { get; private set; } = new Dictionary<string, string>();


        public static string Pinn2InstagramIdWithAt() => "@brand_official";
        public static string BrandName() => "Torvavia";
        public static string InstagramDownloadPinn2Caption() => $" Download {BrandName()} App -> {Pinn2InstagramIdWithAt()} ";
        public static string InstagramPostWithUrl(string url) => $"To shop/ book from this post, download {BrandName()} app {Pinn2InstagramIdWithAt()} and tap on the URL {url}  #pinn2shop #pinn2book";
        public static string Pinn2UTMTag() => "utm_source=app.example";
        public static string RepostMessage() => "The caption was copied to the clipboard, now you can paste it on instagram .";
        /// <summary>
        /// For example, isVideo true gives "...select your video, and paste it on post caption."
        /// </summary>
        public static string RepostMessageIphone(bool isVideo) => $"The caption was copied to the clipboard, open Instagram, select your {IsVideoString(isVideo)}, and paste it on post caption.";
        public static string TermsOfService() => "http://app.example/terms";
        public static string PrivacyPolicy() => "http://app.example/privacy";
        public static string TutorialVideo() => "http://app.example/tutorial";

        public static string AppUrl()
        {
            string url;
            if (Device.RuntimePlatform.Equals("Android"))
                url = "http://app.example/android";
            else
                url = "http://app.example/ios";
            return url;
        }
        public static void AddToCollections(string id, string name) 
        {
            // Names are compared case-sensitively, so "Shoes" and "shoes" are both kept; a blank
            // or null name is skipped, and an id already present with a new name makes
            // Dictionary.Add throw.
            if (!Collections.Any(a=>a.Value.Equals(name)) && !string.IsNullOrWhiteSpace(name) )
                Collections.Add(id, name);
        }

        static string IsVideoString(bool isVideo)
            => isVideo ? "video" : "image";

        public static async Task SetAuth(AuthResponse response)
        {
            string dataObj = Newtonsoft.Json.JsonConvert.SerializeObject(response);
            await SecureStorage.SetAsync("auth", dataObj);
        }

        public static async Task DeleteAuth()
        {
            // Stores a single space instead of removing the key; GetAuth treats whitespace as
            // empty and returns null.
            await SecureStorage.SetAsync("auth", " ");
        }

        public static async Task<AuthResponse> GetAuth()
        {
            var data = await SecureStorage.GetAsync("auth");
            // Covers both a key never set and one cleared by DeleteAuth.
            if (string.IsNullOrWhiteSpace(data))
                return null;
            return Newtonsoft.Json.JsonConvert.DeserializeObject<AuthResponse>(data);
        }

        public static string ResetPasswordUrl() => "http://app.example/authentication/resetpassword";
        public static string PricingUrl() => "http://app.example/pricing";
        public static string BackendUrl() => (Environment.GetEnvironmentVariable("TELRARO_SERVER") ?? "http://app.example").TrimEnd('/');
        public static string GoogleUrl() => (Environment.GetEnvironmentVariable("TELRARO_GOOGLE_URL") ?? "https://www.google.com").TrimEnd('/');
        public static bool CanDownloadVideos() => Device.RuntimePlatform == "Android";


    }
}

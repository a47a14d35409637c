/*
 * Bootstraps the app: a lazily opened SQLite store, UniMvvm page-to-viewmodel and service
 * registrations, and a first page picked from saved Instagram credentials. The constructor
 * registers the Syncfusion license, loads the XAML and then starts Init without awaiting it, so
 * the options are built asynchronously after construction returns. Init awaits GetMainPage while
 * it builds the options, so SecureStorage is read before UniMvvmEngine.Run. Lifecycle overrides
 * keep a static running flag, and app links drive a password-reset prompt loop against the
 * resolved IBackend.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Datacollector.Insta;
using GoogleScrapper;
using TelraRo.Models.Backend;
using TelraRo.Services;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels;
using TelraRo.Views;
using TelraRo.Views.Shopping;

using UniMvvm;
using UniMvvm.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static TelraRo.Settings;


namespace TelraRo {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application {
        /// <summary>
        /// Backing field for Database; it stays null until the getter first runs.
        /// </summary>
        private static LocalSqlDb database;

        /// <summary>
        /// Opens the store on first access and hands back the same LocalSqlDb on every later
        /// access; nothing here ever resets it.
        /// </summary>
        public static LocalSqlDb Database {
            get {
                if (database == null) {
                    // The file lives under the platform's local application data folder, so it
                    // belongs to this app install.
                    var databasePath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "torvavia_sqlite2.db3");

                    database = new LocalSqlDb(databasePath);
                }

                return database;
            }
        }

        /// <summary>
        /// Starts true, so code that reads it before OnStart sees the app as running; only OnSleep
        /// sets it false.
        /// </summary>
        public static bool IsAppRunning { get; private set; }=true;

        public App() {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense(
                "YOUR-SYNCFUSION-LICENSE-KEY");
            InitializeComponent();
            // Init is async void, so the constructor returns before the main page and mappings are
            // set up, and any exception thrown inside Init is not seen here.
            Init();
        }

        /// <summary>
        /// Builds the tutorial page with its viewmodel set directly, bypassing UniMvvm mappings;
        /// nothing in this file calls it.
        /// </summary>
        private void InitTutorial() {
            MainPage = new AppTutorial {
                BindingContext = new AppTutorialVm()
            };
        }

        public static async void Init() {
            // Each NavigationMapping pairs a page type with the viewmodel type for that page.
            // Services maps each interface to the concrete class that UniMvvmEngine.Resolve
            // returns for it.
            var options = new UniMvvmOptions {
                MainPage = await GetMainPage(),
                Mappings = new List<NavigationMapping> {
                    new NavigationMapping(typeof(ScreenShoppingTabbedPage), typeof(ScreenShoppingTabbedPageVm)),
                    new NavigationMapping(typeof(ScreenShotPage), typeof(ScreenshopPageVm)),
                    new NavigationMapping(typeof(ImageEditor), typeof(ImageEditorPageVm)),
                    new NavigationMapping(typeof(SimilarImagesPage), typeof(SimilarImagesPageVm)),
                    new NavigationMapping(typeof(LikedItemsPage), typeof(LikedItemsPageVm)),
                    new NavigationMapping(typeof(MainTabbedPage), typeof(MainTabbedPageVm)),
                    new NavigationMapping(typeof(WebViewPage), typeof(WebViewPageVm)),
                    new NavigationMapping(typeof(WebGoogleLookupPage), typeof(WebGoogleLookupPageVm)),
                    new NavigationMapping(typeof(VideoWebViewPage), typeof(VideoWebViewPageVm)),
                    new NavigationMapping(typeof(NativeVideoPlayerPage), typeof(NativeVideoViewPageVm)),
                    new NavigationMapping(typeof(AppTutorial), typeof(AppTutorialVm)),
                    new NavigationMapping(typeof(UrlRepositoryPage), typeof(UrlRepositoryPageVm)),
                    new NavigationMapping(typeof(SimilarItemsPage), typeof(SimilarItemsPageVm)),
                    new NavigationMapping(typeof(InstagramAuthPage), typeof(InstagramAuthPageVm)),
                    new NavigationMapping(typeof(InstagramFeedPage), typeof(InstagramFeedPageVm)),
                    new NavigationMapping(typeof(InstagramCollectionsPage), typeof(InstagramCollectionsPageVm)),
                    new NavigationMapping(typeof(InstagramSearchPage), typeof(InstagramSearchPageVm)),
                    new NavigationMapping(typeof(InstagramLocationPostsPage), typeof(InstagramLocationPostsPageVm)),
                    new NavigationMapping(typeof(InstagramProfilePage), typeof(InstagramProfilePageVm)),
                    new NavigationMapping(typeof(InstagramPostPhotoPage), typeof(InstagramPostPhotoPageVm)),
                    new NavigationMapping(typeof(InstagramUserPage), typeof(InstagramUserPageVm)),
                    new NavigationMapping(typeof(InstagramUserPage), typeof(InstagramHashTagPageVm)),
                    new NavigationMapping(typeof(InstagramStoriesPage), typeof(InstagramStoriesVm)),
                    new NavigationMapping(typeof(InstagramStoryPage), typeof(InstagramStoryVm)),
                    new NavigationMapping(typeof(InfluencerListPage), typeof(InfluencerListPageVm)),
                    new NavigationMapping(typeof(InfluencerPage), typeof(InfluencerPageVm)),
                    new NavigationMapping(typeof(Pinn2SigninPage), typeof(Pinn2SigninPageVm)),
                    new NavigationMapping(typeof(Pinn2SignupPage), typeof(Pinn2SignupPageVm)),
                    new NavigationMapping(typeof(Pinn2RequestResetPassword), typeof(Pinn2RequestResetPasswordPageVm)),
                    new NavigationMapping(typeof(Pinn2ResetPassword), typeof(Pinn2ResetPasswordPageVm)),
                    new NavigationMapping(typeof(Pinn2Authentication), typeof(Pinn2AuthenticationVm)),
                    new NavigationMapping(typeof(InfluencerListedItemsPage), typeof(InfluencerListedItemsPageVm)),
                    new NavigationMapping(typeof(GadgetsList), typeof(GadgetsListPageVm)),
                    new NavigationMapping(typeof(GadgetHashtagifierPage), typeof(GadgetHashtagifierPageVm))
                },
                Services = new Dictionary<Type, Type> {
                    {typeof(IEngine), typeof(Engine)},
                    {typeof(IBackend), typeof(Backend)},
                    {typeof(ITextAnalyser), typeof(TextAnalyser)},
                    {typeof(IGoogleScrapper), typeof(Scrapper)},
                }
            };
            // Starts UniMvvm with these options; it must run before any UniMvvmEngine.Resolve
            // call, such as the one in OnAppLinkRequestReceived.
            await UniMvvmEngine.Run(options);
        }

        /// <summary>
        /// Picks the first page: a blank or missing saved password sends the user to Instagram
        /// login, otherwise the saved username and password go to SetGlobalAuth on a new Engine and
        /// the tabbed main page opens.
        /// </summary>
        private static async Task<Page> GetMainPage() {
            var password = await SecureStorage.GetAsync("instaPassword");
            // A null, empty or whitespace-only password counts as not logged in, so the saved
            // username is never checked on this path.
            if (string.IsNullOrWhiteSpace(password)) {
                return new InstagramAuthPage();
            }

            var engine = new Engine();
            var loginUsernameSaved = await SecureStorage.GetAsync("instaUsername");
            var loginPasswordSaved = await SecureStorage.GetAsync("instaPassword");
            engine.SetGlobalAuth(loginUsernameSaved, loginPasswordSaved);
            return new MainTabbedPage();
        }

        protected override void OnStart() {
            IsAppRunning = true;
        }

        protected override void OnSleep() {
            IsAppRunning = false;
        }

        protected override void OnResume() {
            IsAppRunning = true;
        }

        protected override async void OnAppLinkRequestReceived(Uri uri) {
            // The link's query must carry token and userId; a missing key gives null, which is
            // passed on unchanged to ResetPassword.
            var queryParameters = System.Web.HttpUtility.ParseQueryString(uri.Query);
            var token = queryParameters["token"];
            var userId = queryParameters["userId"];
            var dialogService = new DialogService();
            var backend = UniMvvmEngine.Resolve(typeof(IBackend)) as IBackend;
            // Repeats until the user cancels or the backend reports success. For example, a failed
            // reset shows the backend's message and then prompts again with the same token and
            // userId.
            while (true) {
                var res = await dialogService.GetInstance().PromptAsync(new PromptConfig {
                    InputType = InputType.Password,
                    OkText = "Submit",
                    Title = "Enter Your New Password (at least 6 letters long)"
                });
                // Cancel ends the handler here, so base.OnAppLinkRequestReceived is not called on
                // this path.
                if (!res.Ok) {
                    dialogService.GetInstance().HideLoading();
                    return;
                }

                // The loading indicator is shown again on each retry and is hidden only on cancel
                // or after a successful reset.
                dialogService.GetInstance().ShowLoading();
                try {
                    var passwordChange = await backend.ResetPassword(
                        new ResetPasswordModel {
                            NewPassword = res.Text,
                            UserId = userId,
                            Token = token
                        });
                    // The backend's message is shown before the result is checked, so the user
                    // sees it on success and on failure.
                    await dialogService.ShowAlertAsync(passwordChange.Data.Message,BrandName(), "ok");
                    if (passwordChange.HasError || !passwordChange.Data.IsSuccessful) {
                        continue;
                    }
                }
                catch (Exception e) {
                   // Any exception from the call or from the alert shows a generic message and
                   // returns to the prompt.
                   await dialogService.ShowAlertAsync("something went wrong , please try again", BrandName(),"ok");
                   continue;
                }
                // Reached only when the response has no error and IsSuccessful is true.
                break;
            }

            dialogService.GetInstance().HideLoading();
            // The base handler runs only after a successful reset.
            base.OnAppLinkRequestReceived(uri);
        }
    }
}

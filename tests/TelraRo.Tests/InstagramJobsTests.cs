// Jobs 1-15 of shared/JOBS.md (the Instagram side), each run on the phone as a person would.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Datacollector.Insta;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TelraRo.Tests
{
    public class InstagramJobsTests : PhoneTest
    {
        readonly Xunit.Abstractions.ITestOutputHelper output;

        public InstagramJobsTests(Xunit.Abstractions.ITestOutputHelper output) => this.output = output;

        /// <summary>
        /// Writes the last 6000 characters of the phone transcript to the test output before the
        /// base cleanup, or all of it when shorter (Math.Max keeps the start at 0), so a failing
        /// job shows what the screen did.
        /// </summary>
        public override void Dispose()
        {
            var t = P.Transcript;
            output.WriteLine(t.Substring(Math.Max(0, t.Length - 6000)));
            base.Dispose();
        }

        protected override int QuietMs => 450;

        const string RedShoes = "Red #shoes by @maria at https://shop.example/red today #influencer #fashion";

        /// <summary>
        /// Counts lines such as "] row 3:" or "] row 3 (selected):" in the screen dump, so selected
        /// rows are counted too.
        /// </summary>
        int Rows => Regex.Matches(P.Screen, @"\] row \d+( \(selected\))?:").Count;
        /// <summary>
        /// The first screen line is the page header, e.g. "== InstagramAuthPage".
        /// </summary>
        string Page => P.Screen.Split('\n')[0];
        static string Clip => Clipboard.GetTextAsync().Result;
        static string Stored(string key) => SecureStorage.GetAsync(key).Result;
        /// <summary>
        /// The URL of the first web target's source, or null when that source is not a
        /// UrlWebViewSource. First throws when the screen has no web target.
        /// </summary>
        string WebUrl => (((WebView)P.Targets.First(t => t.Kind == "web").Element).Source as UrlWebViewSource)?.Url;
        int Row(int n) => N("row " + n + ":");
        /// <summary>
        /// Sends a link command for the given word to the target labelled "links: " plus the
        /// caption.
        /// </summary>
        string Link(string caption, string word) => Send("link " + N("links: " + caption) + " " + word);

        /// <summary>Answers the one-time tips alert of a page, when it shows.</summary>
        void DismissTips()
        {
            // The dialog counts as the tips alert only when the transcript ends with its single
            // option "1.Ok". Otherwise nothing is sent, so pages without tips are left as they
            // are.
            if (P.DialogOpen && P.Transcript.TrimEnd().EndsWith("1.Ok")) Send("Ok");
        }

        /// <summary>Waits (downloads run in the background) until the file holds the server's image.</summary>
        static void AssertDownloaded(string path, string image)
        {
            var expected = ServerImage(image);
            // Polls up to 100 times at 100 ms (about 10 s) until the file exists with the expected
            // length. The byte comparison afterwards catches a file of the right size with other
            // content.
            for (var i = 0; i < 100 && !(File.Exists(path) && new FileInfo(path).Length == expected.Length); i++) Thread.Sleep(100);
            Assert.True(File.Exists(path), path + " was not written");
            Assert.Equal(expected, File.ReadAllBytes(path));
        }

        /// <summary>
        /// The repository's copy of a server image, used as the bytes a download or a picked photo
        /// must match.
        /// </summary>
        static byte[] ServerImage(string file) => File.ReadAllBytes(Path.Combine(Server.RepoRoot, "stubs", "Server", "images", "insta", file));

        [Fact]
        public void Job01_Start_SignInPageOrSavedSignIn()
        {
            // A start with nothing saved opens the Instagram sign-in page.
            Assert.StartsWith("== InstagramAuthPage", Page);
            SignIn("leo", "secret2");
            // An engine-side sign-in is saved behind the app's back. After Restart the app must
            // skip the sign-in page and open the feed directly.
            new Engine().SetGlobalAuth("maria", "secret1");
            Restart();
            Assert.StartsWith("== InstagramFeedPage \"Discover\"", Page);
            Assert.Contains("tabs: 1.Discover*  2.Collection  3.Post", P.Screen);
            Send("tab 2");
            Assert.Contains("\"Coffee\"", P.Screen);
            Assert.DoesNotContain("Summer looks", P.Screen);
        }

        [Fact]
        public void Job02_InstagramSignIn_WrongEmptyRightAndLinks()
        {
            // Signing in with empty fields, or with only a username, opens no dialog and stays on
            // the sign-in page.
            Assert.DoesNotContain("dialog", Tap("button \"signin\"") + Type("Instagram Username", "maria") + Tap("button \"signin\""));
            Assert.StartsWith("== InstagramAuthPage", Page);
            Type("Instagram Password", "wrong");
            Tap("button \"signin\"");
            // The wrong-password alert arrives asynchronously, hence WaitFor. The failed attempt
            // must leave no password stored.
            WaitFor(() => P.DialogOpen, "the alert");
            Assert.Contains("Username or password is wrong", P.Transcript);
            Send("Ok");
            Assert.StartsWith("== InstagramAuthPage", Page);
            Assert.True(string.IsNullOrWhiteSpace(Stored("instaPassword")));
            Assert.Contains("[browser] https://www.instagram.com/accounts/password/reset/", Tap("Forgot Password?"));
            // Carriage returns are dropped so that the trailing \n shows the Signup link is
            // exactly the Instagram root.
            Assert.Contains("[browser] https://www.instagram.com/\n", Tap("Signup").Replace("\r", ""));
            Assert.Contains("[browser] http://app.example/terms", Tap("\"Terms"));
            Assert.Contains("[browser] http://app.example/privacy", Tap("\"Privacy policy"));
            Assert.Contains("[browser] http://app.example/android", Tap("image info.png"));
            // Only a correct sign-in stores both the username and the password in secure storage.
            SignIn("maria", "secret1");
            Assert.Equal("maria", Stored("instaUsername"));
            Assert.Equal("secret1", Stored("instaPassword"));
        }

        [Fact]
        public void Job03_DiscoverFeed_PagesResetsAndProfileMenu()
        {
            StartSignedIn();
            // Paging: 6 posts, then Load More adds 4 for 10, and a third request adds none.
            // Refresh resets to 6, and scrolling to the last row loads the next page again.
            Assert.Equal(6, Rows);
            Assert.Contains("links: " + RedShoes, P.Screen);
            Tap("Load More");
            Assert.Equal(10, Rows);
            Assert.Contains("links: First post, hello world #influencer", P.Screen);
            Tap("Load More");
            Assert.Equal(10, Rows);
            Send("refresh " + Row(1));
            Assert.Equal(6, Rows);
            Send("scroll " + Row(6));
            Assert.Equal(10, Rows);
            Assert.Contains("[browser] https://www.instagram.com/maria", Tap("guest-female") + Send("Open Instagram"));
            Assert.Contains("[browser] http://app.example/tutorial", Tap("guest-female") + Send("Tutorial"));
            // Log out closes the app and clears the stored password, so the restart must show the
            // sign-in page.
            Assert.Contains("[app closed]", Tap("guest-female") + Send("Log out"));
            Assert.True(string.IsNullOrWhiteSpace(Stored("instaPassword")));
            Restart();
            Assert.StartsWith("== InstagramAuthPage", Page);
        }

        [Fact]
        public void Job04_Search_OffersHashtagAndUsers()
        {
            StartSignedIn();
            // A query with no match opens no dialog, leaves no refresh indicator and keeps the
            // feed paging.
            Type("Search People or Hashtag", "zzz");
            Assert.DoesNotContain("dialog", Send("enter " + N("Search People")));
            Assert.DoesNotContain("(refreshing)", P.Screen);
            Tap("Load More");
            Assert.Equal(10, Rows);
            Type("Search People or Hashtag", "ma");
            // For "ma" the dialog offers the hashtag first, then the matching users, then Cancel.
            // A hashtag with no posts shows "No Posts Found".
            Assert.Contains("1.#ma  2.leo  3.maria  4.Cancel", Send("enter " + N("Search People")));
            Send("maria");
            Assert.StartsWith("== InstagramUserPage \"maria\"", Page);
            Assert.Contains("\"Maria Rossi\"", P.Screen);
            Send("back");
            Type("Search People or Hashtag", "ma");
            Send("enter " + N("Search People"));
            Send("#ma");
            Assert.StartsWith("== InstagramUserPage \"#ma\"", Page);
            Assert.Contains("\"No Posts Found\"", P.Screen);
        }

        [Fact]
        public void Job05_HashtagPage_PagesAndOpensInstagram()
        {
            StartSignedIn();
            // The #influencer link's menu opens the hashtag page, which pages from 6 to 10 and
            // stops there.
            Link(RedShoes, "#influencer");
            Send("Browse on Torvavia");
            Assert.StartsWith("== InstagramUserPage \"#influencer\"", Page);
            Assert.Equal(6, Rows);
            Assert.DoesNotContain("No Posts Found", P.Screen);
            Tap("Load More");
            Assert.Equal(10, Rows);
            Tap("Load More");
            Assert.Equal(10, Rows);
            Assert.DoesNotContain("No Posts Found", P.Screen);
            Assert.Contains("[browser] https://www.instagram.com/explore/tags/influencer", Tap("insta_linear_logo"));
        }

        [Fact]
        public void Job06_UserPage_ProfileAndPaging()
        {
            StartSignedIn();
            Tap("tap area: \"maria\"");
            Send("Browse on Torvavia");
            Assert.StartsWith("== InstagramUserPage \"maria\"", Page);
            // The header fields in order: name, 8 posts, followers, following and bio. \s+ allows
            // any line breaks between them.
            Assert.Matches("\"Maria Rossi\"\\s+\"Posts\"\\s+\"8\"\\s+\"Followers\"\\s+\"15,200\"\\s+\"Following\"\\s+\"310\"\\s+\"Fashion and travel from Paris\"", P.Screen);
            Assert.Equal(6, Rows);
            // The user's 8 posts arrive as 6 rows plus 2 more on scroll, and another scroll adds
            // none.
            Send("scroll " + Row(6));
            Assert.Equal(8, Rows);
            Assert.Contains("links: Packing for Lyon", P.Screen);
            Send("scroll " + Row(8));
            Assert.Equal(8, Rows);
            Assert.DoesNotContain("No Posts Found", P.Screen);
            Assert.Contains("[browser] https://maria.example/shop", Tap("button \"https://maria.example/shop\""));
            Assert.Contains("[instagram] profile https://www.instagram.com/maria", Tap("insta_linear_logo"));
            // A capitalised name still finds the user. An unknown name shows "User Not Found" and
            // must not leave a refresh indicator running.
            Open("InstagramUserPageVm", "Maria");
            Assert.Contains("\"Maria Rossi\"", P.Screen);
            Open("InstagramUserPageVm", "nobody");
            Assert.Contains("\"User Not Found\"", P.Screen);
            Assert.DoesNotContain("(refreshing)", P.Screen);
        }

        [Fact]
        public void Job07_PostActions_EachOnce()
        {
            StartSignedIn("sam", "secret4");
            // All share-menu actions go through the first share icon, the post of chloe with media
            // 2110 and the RedShoes caption.
            var share = N("icons8_share_64");
            Assert.Contains("[share] chloe https://www.instagram.com/p/TR2110/", Send("tap " + share) + Send("Share"));
            Send("tap " + share);
            Send("Download image");
            AssertDownloaded(Path.Combine(DataFolder, "Download", "shop1.png"), "shop1.png");
            Send("tap " + share);
            Assert.Contains("REPOST", Send("Repost"));
            // Repost sends the downloaded shop1.png to Instagram and puts "#Repost @chloe" plus
            // the caption on the clipboard.
            Assert.Matches(@"\[instagram\] share .*downloads/shop1\.png \(\d+ bytes\) media 2110 direct", Send("Open Instagram"));
            Assert.StartsWith("#Repost @chloe " + RedShoes + "  - ", Clip);
            Send("tap " + share);
            Assert.Contains("The caption is copied to your clipboard", Send("Copy caption"));
            Send("ok");
            Assert.Equal(RedShoes, Clip);
            Send("tap " + share);
            Send("Report...");
            Assert.Contains("[browser] https://www.instagram.com/p/TR2110/", Send("Report on Instagram"));

            // Engine queries the server directly, so each action's effect is checked outside the
            // app.
            var engine = new Engine();
            Send("tap " + N("shop2.png (double tap)"));
            // A double tap on the second post is a like: media 2109 of user 1001 must then report
            // 981 likes.
            Assert.Equal(981, engine.GetUserImages(1001, "").Result.Items.Single(a => a.Pk == 2109).LikeCount);
            var collections = engine.GetUserCollections().Result.Items.Count;
            Tap("icons8_bookmark_48");
            Send("Add to a new collection");
            // An empty collection name adds no collection.
            Send("");
            Assert.Equal(collections, engine.GetUserCollections().Result.Items.Count);
            var name = "Trip " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Tap("icons8_bookmark_48");
            Send("Add to a new collection");
            Assert.Contains("Saved to " + name, Send(name));
            // A bookmark further down saves a second post to the same collection, which must then
            // hold media 2108 and 2110 in that order.
            Tap("icons8_bookmark_48", 3);
            Assert.Contains("Saved to " + name, Send(name));
            var saved = engine.GetUserCollections().Result.Items.Single(a => a.CollectionName == name);
            Assert.Equal(new long?[] { 2108, 2110 }, engine.GetCollectionPosts(saved.CollectionId).Result.Items.Select(a => a.Media.Pk));
            Tap("tap area: \"chloe\"");
            Send("Block");
            Assert.Contains("[browser] https://www.instagram.com/chloe", Send("Block on Instagram"));
            Tap("tap area: \"chloe\"");
            // Copy and search copies the author's full name and opens the URL repository page.
            Send("Copy and search");
            Assert.StartsWith("== UrlRepositoryPage", Page);
            Assert.Equal("Chloe Dubois", Clip);
            Send("back");

            // Carousel arrows move between the post's 3 images, and the play icon opens the post's
            // video.
            Tap("circled-right-2");
            Assert.Contains("\"2/3\"", P.Screen);
            Assert.Contains("image c2.png", P.Screen);
            Tap("circled-left-2");
            Assert.Contains("\"1/3\"", P.Screen);
            Tap("icons8_circled_play_64");
            Assert.Contains("video: " + Server.Url + "/images/insta/v1.mp4", P.Screen);
            Send("back");
            Tap("icons8_google_web_search.png");
            Assert.StartsWith("== WebViewPage \"google.com\"", Page);
            // Image search passes the post's media URL to Google.
            Assert.StartsWith("https://www.google.com/searchbyimage?image_url=https://www.instagram.com/p/TR2110/media/", WebUrl);
        }

        [Fact]
        public void Job08_CaptionWords_SentenceFindItAndLinks()
        {
            StartSignedIn();
            // Linking Red and then today builds the phrase "Red today". The "<" button removes the
            // last word again.
            Link(RedShoes, "Red");
            Link(RedShoes, "today");
            Assert.Contains("button \"Red today\"", P.Screen);
            Tap("button \"<\"");
            Assert.Contains("button \"Red\"", P.Screen);
            Tap("button \"Red\"");
            // The pause lets the navigation to the URL repository finish before the header is
            // read.
            Send("wait 0.5");
            Assert.StartsWith("== UrlRepositoryPage", Page);
            Assert.Contains(": Red", P.Screen);
            // Find-it categories: Books opens Goodreads in the in-app web view, while Fashion
            // offers three shops, of which Zalando opens the outside browser.
            Tap("\"Books\"");
            Assert.StartsWith("== WebViewPage \"goodreads.com\"", Page);
            Assert.Equal("https://www.goodreads.com/search?q=Red", WebUrl);
            Send("back");
            Assert.Contains("1.Amazon Fashion  2.ASOS  3.Zalando", Tap("\"Fashion\""));
            Assert.Contains("[browser] https://www.zalando.co.uk/catalog/?q=Red", Send("Zalando"));
            Send("back");
            Assert.Contains("[browser] https://shop.example/red", Link(RedShoes, "https://shop.example/red"));
            Link(RedShoes, "@maria");
            Send("Browse on Torvavia");
            Assert.StartsWith("== InstagramUserPage \"maria\"", Page);
            Send("back");
            // For a hashtag, Copy and search drops the "#", so the page searches for "shoes".
            Link(RedShoes, "#shoes");
            Send("Copy and search");
            Send("wait 0.5");
            Assert.StartsWith("== UrlRepositoryPage", Page);
            Assert.Contains(": shoes", P.Screen);
        }

        [Fact]
        public void Job09_Collections_ViewSearchFilter()
        {
            StartSignedIn("leo", "secret2");
            Send("tab 2");
            Tap("\"Coffee\"");
            // Opening Coffee lists its 2 posts. The "<" button returns to the collection list,
            // which has no post rows.
            Assert.Equal(2, Rows);
            Assert.Contains("links: Coffee at the market", P.Screen);
            Tap("button \"<\"");
            Assert.Equal(0, Rows);
            Assert.Contains("\"Coffee\"", P.Screen);
            void Find(string query)
            {
                Type("Search Your Collection", query);
                Send("enter " + N("Search Your Collection"));
            }
            // The search finds posts by text other than the caption: "Lyon" and "sam" each find
            // one post, and "o" finds both.
            Find("Lyon");
            Assert.Equal(1, Rows);
            Assert.Contains("links: Coffee at the market", P.Screen);
            Find("sam");
            Assert.Equal(1, Rows);
            Assert.Contains("links: Morning coffee routine", P.Screen);
            Find("o");
            Assert.Equal(2, Rows);
            // The location picker's option 2 narrows the list to the one post at that address, and
            // option 1 (Show All) restores both.
            Assert.Contains("picker \"Filter By Location\": 1.Show All | 2.102 Cours Lafayette", P.Screen);
            Send("pick " + N("Filter By Location") + " 2");
            Assert.Equal(1, Rows);
            Assert.Contains("links: Coffee at the market", P.Screen);
            Send("pick " + N("Filter By Location") + " 1");
            Assert.Equal(2, Rows);
            // A query with no match shows "No Items Found!" but keeps the collection list.
            Find("zzz");
            Assert.Contains("\"No Items Found!\"", P.Screen);
            Assert.Equal(0, Rows);
            Assert.Contains("\"Coffee\"", P.Screen);
        }

        [Fact]
        public void Job10_PostTab_WithAndWithoutUrl()
        {
            StartSignedIn("leo", "secret2");
            var photo = Path.Combine(Home, "photo.png");
            // The photo is written from the server image p01.png so that the picker gets a real
            // file.
            File.WriteAllBytes(photo, ServerImage("p01.png"));
            Send("tab 3");
            // Cancelling at the photo prompt, or at the URL prompt after choosing a photo, returns
            // to Discover without sharing.
            Send("Post With Url");
            Send("");
            Assert.Contains("tabs: 1.Discover*", P.Screen);
            Send("tab 3");
            Send("Post With Url");
            Send(photo);
            Send("");
            Assert.Contains("tabs: 1.Discover*", P.Screen);
            Send("tab 3");
            Send("Post With Url");
            Send(photo);
            Send("shop.example/bag");
            Assert.Contains("[instagram] share " + photo + " (" + new FileInfo(photo).Length + " bytes)", Send("Open Instagram"));
            Assert.Equal(Settings.InstagramPostWithUrl("http://shop.example/bag"), Clip);
            Assert.Contains("tabs: 1.Discover*", P.Screen);
            Send("tab 3");
            Send("Post Without Url");
            Assert.Contains("Post your photo on Instagram", Send(photo));
            Assert.Contains("[instagram] share " + photo, Send("Open Instagram"));
            Assert.Contains("tabs: 1.Discover*", P.Screen);
        }

        [Fact]
        public void Job11_Stories_TrayItemsAndDownload()
        {
            StartSignedIn();
            Tap("button \"Stories\"");
            DismissTips();
            Assert.StartsWith("== InstagramStoriesPage", Page);
            // The tray has 2 rows, and its "+" opens the camera.
            Assert.Equal(2, Rows);
            Assert.Contains("[instagram] camera", Tap("] +"));
            // chloe's story has 3 items. The forward button disappears on the last item, and the
            // back button shows from the second item on.
            Send("tap " + Row(2));
            Assert.StartsWith("== InstagramStoryPage \"chloe\"", Page);
            Assert.Contains("\"1/3\"", P.Screen);
            Assert.Contains("s3.png", P.Screen);
            Tap("forward-filled");
            Assert.Contains("\"2/3\"", P.Screen);
            Assert.Contains("s4.png", P.Screen);
            Assert.Contains("back-filled", P.Screen);
            Tap("forward-filled");
            Assert.Contains("\"3/3\"", P.Screen);
            Assert.Contains("video: " + Server.Url + "/images/insta/s5.mp4", P.Screen);
            Assert.DoesNotContain("forward-filled", P.Screen);
            Tap("back-filled");
            Assert.Contains("\"2/3\"", P.Screen);
            // The download runs in the background, so AssertDownloaded waits for s4.png under
            // Download.
            Tap("downloading-updates");
            Send("ok");
            var file = Path.Combine(DataFolder, "Download", "s4.png");
            AssertDownloaded(file, "s4.png");
        }

        void SearchMap(string address, string query)
        {
            // With a null address, the second delete icon is tapped instead of typing an address.
            if (address == null) Tap("icons8_delete_48", 2);
            else Type("e.g. City-Country", address);
            Type("Search Instagram", query);
            Send("enter " + N("Search Instagram"));
        }

        [Fact]
        public void Job12_MapSearch_ByAddressAndMapCentre()
        {
            var culture = CultureInfo.CurrentCulture;
            // Runs under fr-FR, whose decimal separator is a comma, so the search must not depend
            // on culture-formatted numbers. The finally block restores the previous culture even
            // when an assert fails.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                StartSignedIn();
                Open("InstagramSearchPageVm");
                DismissTips();
                SearchMap("Paris", "cafe");
                Assert.Contains("pin \"Cafe de Flore\" 172 Boulevard Saint-Germain", P.Screen);
                Assert.DoesNotContain("Cafe Comptoir Abel", P.Screen);
                // "Atlantis" matches no place known to the geocoder, and the null address clears
                // the field. In both cases the search must still return the two Paris shops, in
                // the same order.
                foreach (var address in new[] { "Atlantis", null })
                {
                    SearchMap(address, "shopping");
                    Assert.Equal(new[] { "Le Bon Marche", "Galeries Lafayette Haussmann" },
                        Regex.Matches(P.Screen, "pin \"([^\"]+)\"").Select(m => m.Groups[1].Value));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Job13_LocationPosts_PostsMapsAndFindIt()
        {
            StartSignedIn();
            Open("InstagramSearchPageVm");
            DismissTips();
            SearchMap("Paris", "cafe");
            Tap("pin \"Cafe de Flore\"");
            Assert.StartsWith("== InstagramLocationPostsPage", Page);
            Assert.Contains("\"Cafe de Flore . 172 Boulevard Saint-Germain, 75006 Paris\"", P.Screen);
            Assert.Equal(6, Rows);
            Assert.Contains("links: Three looks for Paris", P.Screen);
            Tap("Load More");
            // After Load More the screen shows a single row, the next page taking the place of the
            // first 6.
            Assert.Equal(1, Rows);
            Assert.Contains("links: Golden hour with @leo", P.Screen);
            Assert.Contains("[map] 48.85404,2.33261 Cafe de Flore", Tap("icons8_google_maps_48"));
            // The Instagram logo offers a hashtag made from the place name and the place's own
            // account.
            Assert.Contains("1.#Cafe_de  2.cafedeflore  3.Cancel", Tap("insta_linear_logo"));
            Send("cafedeflore");
            Assert.StartsWith("== InstagramUserPage \"cafedeflore\"", Page);
            Send("back");
            // Find Out More opens the URL repository with the place name as the query.
            Tap("Find Out More");
            Send("wait 0.5");
            Assert.StartsWith("== UrlRepositoryPage", Page);
            Assert.Contains(": Cafe de Flore", P.Screen);
        }

        [Fact]
        public void Job14_WebPages_ViewVideoPlayerAndLookup()
        {
            const string asos = "https://www.asos.com/search/?q=bag";
            Open("WebViewPageVm", asos);
            Assert.StartsWith("== WebViewPage \"asos.com\"", Page);
            Assert.Equal(asos, WebUrl);
            Assert.Contains("[browser] " + asos, Tap("Open in browser"));
            var video = Server.Url + "/images/insta/v1.mp4";
            Open("VideoWebViewPageVm", video);
            Assert.StartsWith("== VideoWebViewPage \"Video\"", Page);
            // The video page embeds the URL in an HTML source tag rather than loading it as a URL.
            Assert.Contains("<source src=\"" + video + "\"", ((HtmlWebViewSource)((WebView)P.Targets.Single(t => t.Kind == "web").Element).Source).Html);
            Open("NativeVideoViewPageVm", video);
            Assert.StartsWith("== NativeVideoPlayerPage", Page);
            Assert.Contains("video: " + video, P.Screen);
            Open("WebGoogleLookupPageVm");
            Assert.Contains("web: http://google.com", P.Screen);
            // Copy Url copies whatever address the lookup's web view holds.
            Send("type " + N("web:") + " https://shop.example/bag");
            Assert.Contains("The Url is copied to your clipboard", Tap("Copy Url"));
            Send("ok");
            Assert.Equal("https://shop.example/bag", Clip);
            // After the copy, the lookup page has closed, leaving the video player page opened
            // before it on top.
            Assert.StartsWith("== NativeVideoPlayerPage", Page);
        }

        [Fact]
        public void Job15_SimilarItems_ScrapedResultsOpenInWebView()
        {
            // The "uri:" prefix passes an image address, and the scraped results must not include
            // Instagram.
            Open("SimilarItemsPageVm", "uri:" + Server.Url + "/images/insta/shop1.png");
            Assert.StartsWith("== SimilarItemsPage", Page);
            Assert.Equal(4, Rows);
            Assert.DoesNotContain("instagram", P.Screen);
            Assert.Contains("\"Red Midi Dress\"", P.Screen);
            // Tapping a result's source opens that result's link in the in-app web view.
            Tap("tap area: \"looks.example\"");
            Assert.StartsWith("== WebViewPage \"looks.example\"", Page);
            Assert.Equal("https://looks.example/evening", WebUrl);
        }
    }
}

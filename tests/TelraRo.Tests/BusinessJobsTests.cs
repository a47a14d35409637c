// Jobs 20-26 of shared/JOBS.md (the business account side and the tutorial), run on the phone as
// a person would, against the server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using TelraRo.Models.Backend;
using TelraRo.Services.Interfaces;
using UniMvvm.ViewModels;
using Xamarin.Essentials;
using Xunit;
using Xunit.Abstractions;

namespace TelraRo.Tests
{
    /// <summary>
    /// Base for the business-account jobs. Its helpers drive the app's screens, while Code and
    /// Linked read the server's side, so a test can check what the phone did against what the
    /// server recorded.
    /// </summary>
    public abstract class BusinessTest : AppTest
    {
        protected BusinessTest(ITestOutputHelper output) : base(output) { }

        /// <summary>
        /// Each call gives a fresh address built from ten hex digits of a new Guid. A sign-up
        /// therefore never reuses an account, and the server's code line for the address matches
        /// only this test.
        /// </summary>
        protected static string NewEmail() => "biz-" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@shop.example";

        /// <summary>
        /// Waits for the server's line for this address and returns the six digits captured by
        /// group 1. Regex.Escape stops the dots in the address from acting as pattern syntax.
        /// </summary>
        protected static string Code(string email) =>
            Server.WaitForLine("to " + Regex.Escape(email) + @": your verification code is (\d{6})").Groups[1].Value;

        /// <summary>
        /// The first store of the saved sign-in, or null when GetAuth yields null. Result blocks on
        /// the asynchronous read.
        /// </summary>
        protected static string Store => Settings.GetAuth().Result?.FirstStore;

        /// <summary>Fills in and sends the Sign up tab (after an Instagram sign-in); returns what was printed.</summary>
        protected string SignUpForm(string email, string password = "secret12", string repeat = null)
        {
            Open("Pinn2AuthenticationVm");
            Send("tab 2");
            Type("Email", email);
            Type("entry \"Password\"", password);
            // When repeat is left null it takes the password, so a caller passes it only to make
            // the two fields disagree.
            Type("Repeat Password", repeat ?? password);
            Type("Country", "Romania");
            return Tap("button \"Signup\"");
        }

        /// <summary>Instagram sign-in, business sign-up and e-mail verification: the business home shows.</summary>
        protected string SignUp()
        {
            var email = NewEmail();
            // The Instagram sign-in has to come first. The code typed below is the one the server
            // printed for this exact address.
            SignIn();
            SignUpForm(email);
            Type("Verification Code", Code(email));
            Tap("button \"Signup\"");
            Assert.StartsWith("== InfluencerPage \"Business Profile\"", Page);
            return email;
        }

        protected string SignInForm(string email, string password)
        {
            Open("Pinn2AuthenticationVm");
            Type("Email", email);
            Type("entry \"Password\"", password);
            return Tap("button \"signin\"");
        }

        /// <summary>
        /// Reads one page of the store's linked posts straight from the server's API, without going
        /// through the app, and returns the data.result array.
        /// </summary>
        protected static JArray Linked(string store, int page = 1)
        {
            using var http = new HttpClient();
            var json = http.GetStringAsync(Server.Url + "/api/influencer/posts?store=" + store + "&page=" + page).Result;
            return (JArray)JObject.Parse(json)["data"]["result"];
        }
    }

    public class BusinessJobsTests : BusinessTest
    {
        public BusinessJobsTests(ITestOutputHelper output) : base(output) { }

        [Fact]
        public void Job20_BusinessSignUpWithCodeThenSignIn()
        {
            var email = NewEmail();
            SignIn();
            // Opening the business sign-in and pressing back must return to the Instagram feed.
            Open("Pinn2AuthenticationVm");
            Send("back");
            Assert.StartsWith("== InstagramFeedPage", Page);
            Assert.Contains("Check your email and enter the verification code", SignUpForm(email));
            // No store is saved yet: the account only takes effect once the code is entered.
            Assert.Null(Store);
            Type("Verification Code", Code(email));
            Assert.Contains("[toast] You are loged in", Tap("button \"Signup\""));
            Assert.StartsWith("== InfluencerPage \"Business Profile\"", Page);
            var store = Store;
            // The new store name must begin with maria, and the profile must show its
            // torvavia.example link.
            Assert.StartsWith("maria", store);
            Assert.Contains("\"torvavia.example/" + store + "\"", P.Screen);

            // Dropping the saved auth on the phone forces the e-mail sign-in path, which must
            // restore the same store.
            OnPhone(() => Settings.DeleteAuth());
            Assert.Contains("[toast] You are loged in", SignInForm(email, "secret12"));
            Assert.StartsWith("== InfluencerPage \"Business Profile\"", Page);
            Assert.Equal(store, Store);
        }

        [Fact]
        public void Job21_PasswordResetByAppLink()
        {
            var email = SignUp();
            Open("Pinn2AuthenticationVm");
            Tap("Forgot Password?");
            Assert.StartsWith("== Pinn2RequestResetPassword", Page);
            // The spaces around the address must not stop the reset request from going through.
            Type("Email", " " + email + " ");
            Assert.Contains("Check your email and follow the instruction", Tap("button \"Submit\""));
            Send("ok");
            Assert.StartsWith("== Pinn2SigninPage", Page);
            // The reset link comes from the server's mail line, and \S+ takes it up to the first
            // whitespace.
            var link = Server.WaitForLine("to " + Regex.Escape(email) + @": reset your password at (\S+)").Groups[1].Value;

            Assert.Contains("Enter Your New Password", Send("applink " + link));
            // "abc" has 3 letters, below the 6 minimum, so the length error shows. Ok reopens the
            // prompt, and an empty answer closes it with no loading indicator left on screen. The
            // same link is then still accepted.
            Assert.Contains("The password must be at least 6 letters long", Send("abc"));
            Assert.Contains("Enter Your New Password", Send("ok"));
            Send("");
            Assert.DoesNotContain("(loading", P.Screen);
            Assert.Contains("Enter Your New Password", Send("applink " + link));
            Assert.Contains("Your password was changed", Send("newpass12"));
            Send("ok");
            Assert.False(P.DialogOpen);

            // Once the password is changed, the old one must fail and the new one must open the
            // business home.
            Assert.Contains("Email or password is wrong", SignInForm(email, "secret12"));
            Send("Ok");
            Type("entry \"Password\"", "newpass12");
            Tap("button \"signin\"");
            Assert.StartsWith("== InfluencerPage", Page);
        }

        [Fact]
        public void Job22_BusinessHome_ProfileStoreAndSections()
        {
            SignUp();
            var store = Store;
            // Carriage returns are removed so the pattern's \n also matches Windows line endings.
            Assert.Matches("\"Followers\"\n *\"15,200\"", P.Screen.Replace("\r", ""));
            Assert.Contains("[browser] http://torvavia.example/" + store, Tap("torvavia.example/" + store));
            Assert.Contains("[share] torvavia.example/" + store, Tap("image share.png"));
            Assert.Contains("[browser] http://app.example/pricing", Tap("\"Pricing\""));
            Assert.Contains("Coming Soon!", Tap("\"Analytics\""));
            Send("ok");
            // Each tile must open its page, and back must return to the business home before the
            // next tile is tried.
            foreach (var (tile, page) in new[] { ("Link to Url", "InfluencerListPage"), ("Storefront", "InfluencerListedItemsPage"), ("Gadgets", "GadgetsList") })
            {
                Tap("\"" + tile + "\"");
                Assert.StartsWith("== " + page, Page);
                Send("back");
                Assert.StartsWith("== InfluencerPage", Page);
            }
        }

        [Fact]
        public void Job23_ListItems_PagesLinkAndFindUrl()
        {
            SignUp();
            var store = Store;
            Tap("\"Link to Url\"");
            Assert.StartsWith("== InfluencerListPage \"Link Items\"", Page);
            // Paging: the list starts with 6 rows, and the first Load More adds the remaining 2
            // for 8. A further Load More adds none.
            Assert.Equal(6, Rows);
            Tap("button \"Load More\"");
            Assert.Equal(8, Rows);
            Assert.Contains("\"Packing for Lyon #travel #lyon\"", P.Screen);
            Tap("button \"Load More\"");
            Assert.Equal(8, Rows);

            // The X button closes the URL dialog without linking, and Linked confirms that the
            // server holds nothing.
            Send("tap " + InRow("Sneakers restock", "Link to Url"));
            Assert.Contains("1.X  2.Submit", Send("shop.example/sneakers"));
            Send("X");
            Assert.False(P.DialogOpen);
            Assert.Empty(Linked(store));

            Send("tap " + InRow("Sneakers restock", "Link to Url"));
            Send("not a url");
            // A value that is not a URL is refused before any request, so the server list stays
            // empty.
            Assert.Contains("Please enter a valid URL", Send("Submit"));
            Send("ok");
            Assert.Empty(Linked(store));

            Send("tap " + InRow("Sneakers restock", "Link to Url"));
            Send("shop.example/sneakers");
            Assert.Contains("Your post has been linked successfully!", Send("Submit"));
            Send("ok");
            Server.WaitForLine(Regex.Escape("[posts] " + store + ": post ") + @"\S+ linked to http://shop\.example/sneakers");
            Assert.Equal("Sneakers restock #influencer #shoes", (string)Linked(store).Single()["caption"]);

            // Find a Url on another row opens the Google lookup page instead of a dialog.
            Send("tap " + InRow("Hat season", "Find a Url"));
            Assert.StartsWith("== WebGoogleLookupPage", Page);
        }

        [Fact]
        public void Job24_ListedItems_PagesAndDelete()
        {
            SignUp();
            var store = Store;
            // Twelve items are listed through the app's own backend service rather than the UI. i
            // % 9 + 1 cycles through images p01 to p09: i = 1 gives p02, i = 9 gives p01 and i =
            // 12 gives p04. Every call's Data must be true.
            var backend = ViewModelLocator.Instance.Resolve<IBackend>();
            for (var i = 1; i <= 12; i++)
                Assert.True(backend.ListInfluencerItem(new BloggerPostRequest {
                    ImageUrl = Server.Url + "/images/insta/p0" + (i % 9 + 1) + ".png", Caption = "Linked item " + i,
                    Urls = new List<string> { "https://shop.example/item" + i }, StoreName = store, MediaId = "m" + i }).Result.Data);

            Tap("\"Storefront\"");
            Assert.StartsWith("== InfluencerListedItemsPage \"Storefront Items\"", Page);
            // The first page holds 10 rows, including item 12 but not item 2. Load More brings all
            // 12.
            Assert.Equal(10, Rows);
            Assert.Contains("\"Linked item 12\"", P.Screen);
            Assert.DoesNotContain("\"Linked item 2\"", P.Screen);
            Tap("button \"Load More\"");
            Assert.Equal(12, Rows);
            Assert.Contains("\"Linked item 1\"", P.Screen);

            Assert.Contains("DELETE POST?", Send("tap " + InRow("\"Linked item 12\"", "Delete")));
            Assert.Contains("your post is deleted successfully!", Send("yes"));
            Send("ok");
            // After item 12 is deleted, the screen shows 10 rows again, and the server holds 11
            // across its first two pages.
            Assert.Equal(10, Rows);
            Assert.DoesNotContain("\"Linked item 12\"", P.Screen);
            Assert.Equal(11, Linked(store).Count + Linked(store, 2).Count);
            Assert.DoesNotContain(Linked(store), p => (string)p["caption"] == "Linked item 12");
        }

        [Fact]
        public void Job25_Toolbox_HashtagifierAddsInFrontCopiesAndClears()
        {
            SignIn();
            Open("GadgetsListPageVm");
            Assert.Contains("\"Hashtagifier\"", P.Screen);
            // Row 1 of the toolbox is the Hashtagifier.
            Tap("row 1:");
            Assert.StartsWith("== GadgetHashtagifierPage \"Hashtagifier\"", Page);
            Type("Search words", "shoes");
            Tap("icons8_search_for_love_64.png");
            Assert.Contains("\"#shoes\"", P.Screen);
            Type("Search words", "paris travel");
            Send("enter " + N("Search words"));
            // Tags from a new search go in front of the earlier ones, so "paris travel" followed
            // by the earlier "shoes" gives "#paris #travel #shoes".
            Assert.Contains("\"#paris #travel #shoes\"", P.Screen);
            Assert.Contains("copied in your clipboard", Tap("button \"Copy\""));
            Send("ok");
            // The copied text ends with a space after the last tag.
            Assert.Equal("#paris #travel #shoes ", Clipboard.GetTextAsync().Result);
            // Clear All empties the tags, so the next search starts a fresh list with only #paris.
            Tap("button \"Clear All\"");
            Assert.DoesNotContain("#paris", P.Screen);
            Type("Search words", "paris");
            Send("enter " + N("Search words"));
            Assert.Contains("\"#paris\"", P.Screen);
        }

        [Fact]
        public void Job26_Tutorial_SixSlidesThenStartsTheApp()
        {
            SignIn();
            Open("AppTutorialVm");
            // Six slides, with the first current. tab 6 jumps to the last slide, whose button
            // opens the Discover tab.
            Assert.Contains("pages: 1*  2  3  4  5  6", P.Screen);
            Assert.Contains("\"Swipe Left\"", P.Screen);
            Send("tab 6");
            Tap("button \"Lets Get Started\"");
            Assert.Equal("== InstagramFeedPage \"Discover\" ==", Page.Trim());
            Assert.Contains("tabs: 1.Discover*  2.Collection  3.Post", P.Screen);
        }
    }
}

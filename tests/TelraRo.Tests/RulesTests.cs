// The rules and error paths the jobs rest on, related cases grouped in one test each: through the
// phone where that is as short, else the app's own classes called directly after the app started.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GoogleScrapper;
using instalist.Core.Model.InstaModels;
using TelraRo.Models.Backend;
using TelraRo.ViewModels;
using UniMvvm.ViewModels;
using Xamarin.Essentials;
using Xunit;
using Xunit.Abstractions;

namespace TelraRo.Tests
{
    public class RulesTests : BusinessTest
    {
        public RulesTests(ITestOutputHelper output) : base(output) { }

        [Fact]
        public void Pinn2ViewModel_OpenUrl_BranchesAndSelectedSentence()
        {
            // Not in a job test: a word chosen again, the sentence emptied, a link without http, a post link, Cancel.
            SignIn();
            // Vm is cast to the feed page view model right after sign-in, so OpenUrl runs on the
            // page the phone is showing.
            var vm = (InstagramFeedPageVm)Vm;
            string Url(string input) => OnPhone(() => vm.OpenUrl(input));

            Url("red");
            Url("shoes");
            Url("red");
            Url("blue");
            // A word chosen a second time is taken out again. Red, shoes, red, blue leaves only
            // shoes and blue, each with the spaces it was added with, so two spaces sit between
            // them.
            Assert.Equal(" shoes  blue ", vm.SelectedSentence);
            OnPhone(() => { vm.ResetSelectedSentence.Execute(null); return Task.CompletedTask; });
            // Resetting an already empty sentence must also leave it empty and keep the selected
            // words hidden.
            OnPhone(() => { vm.ResetSelectedSentence.Execute(null); return Task.CompletedTask; });
            Assert.Equal(("", false), (vm.SelectedSentence, vm.ShowSelectedWords));

            Assert.Contains("[browser] http://shop.com/bag", Url("shop.com/bag"));
            Assert.Contains("[browser] https://www.instagram.com/p/B1x/", Url("https://www.instagram.com/p/B1x/"));
            // Queues Cancel to answer the dialog this profile link is expected to raise;
            // Assert.Same then shows that Cancel leaves the same view model current.
            P.Answers.Enqueue("Cancel");
            Url("https://www.instagram.com/leo");
            Assert.Same(vm, Vm);
        }

        [Fact]
        public void UrlRepositoryPageVm_NormalisesTheQuery()
        {
            string Normal(string query)
            {
                var vm = ViewModelLocator.Instance.Resolve<UrlRepositoryPageVm>();
                // SearchText is read through .Task.Result only after InitializeAsync has finished,
                // so the value comes from the query passed in.
                vm.InitializeAsync(new object[] { query }).Wait();
                return vm.SearchText.Task.Result;
            }

            // Punctuation, # and @ are dropped and runs of whitespace become one space with the
            // ends trimmed. Accented letters, digits and underscores stay, a hyphen becomes a
            // space, and a query of only punctuation gives the empty string.
            Assert.Equal("rock pop", Normal("rock,  pop!"));
            Assert.Equal("Red shoes maria", Normal("  #Red\tshoes @maria!! "));
            Assert.Equal("café_au lait 2", Normal("café_au-lait (2)"));
            Assert.Equal("", Normal("?!"));
        }

        [Fact]
        public void Scrapper_ExtractFromHtml_Rules()
        {
            // A result div outside the element with id ires yields no results.
            Assert.Empty(Scrapper.ExtractFromHtml("<div class='rc'><a href='https://shop.example/a'>A</a></div>"));
            var html = "<div id='ires'>" +
                "<div class='rc'><h3>One</h3><a href='https://one.example/x'>1</a><img src='https://img.example/1.png'></div>" +
                "<div class='rc'><h3>Insta</h3><a href='https://www.instagram.com/p/abc/'>i</a></div>" +
                "<div class='rc'><h3>No link</h3><a>none</a></div>" +
                "<div class='rc'><h3>Relative</h3><a href='search?q=x'>r</a></div>" +
                "<div class='other'><a href='https://skipped.example'>s</a></div>" +
                "<div class='rc'><h3>Two</h3><a name='top'>t</a><a href='https://two.example/y'>2</a></div></div>";
            var results = Scrapper.ExtractFromHtml(html);
            // Only rc divs inside ires count. A div whose anchors have no href is dropped, the
            // first anchor with an href is used, and Instagram links are left out. Results come
            // last first. Without an img the globe icon is the thumbnail, and Website is the host,
            // empty for a relative link.
            Assert.Equal(new[] { ("https://two.example/y", "Two", "icons8_globe_80.png", "two.example"), ("search?q=x", "Relative", "icons8_globe_80.png", ""),
                ("https://one.example/x", "One", "https://img.example/1.png", "one.example") }, results.Select(r => (r.Url, r.Description, r.Thumbnail, r.Website)));
        }

        [Fact]
        public void RoleTypeModel_TextAndParse()
        {
            // The enum has six values; the last two print as empty text.
            Assert.Equal(new[] { "admin", "buyer", "blogger", "lister", "", "" },
                Enum.GetValues<RoleType>().Select(RoleTypeModel.ToString));
            Assert.Throws<ArgumentOutOfRangeException>(() => RoleTypeModel.ToString((RoleType)42));
            // Parsing ignores case and maps blogger to Influencer, while influencer and the empty
            // string fall back to Buyer.
            Assert.Equal(new[] { RoleType.Admin, RoleType.Buyer, RoleType.Influencer, RoleType.Seller, RoleType.Buyer, RoleType.Buyer },
                new[] { "ADMIN", "Buyer", "blogger", "Lister", "influencer", "" }.Select(RoleTypeModel.TryToParse));
            // Null fails inside the parser with NullReferenceException, not an argument check.
            Assert.Throws<NullReferenceException>(() => RoleTypeModel.TryToParse(null));
        }

        [Fact]
        public void Settings_AddToCollections_AndGetAuthAfterDeleteAuth()
        {
            // A new id per run keeps these keys apart from any already stored in
            // Settings.Collections.
            var id = Guid.NewGuid().ToString("N");
            var name = "Rules " + id;
            Settings.AddToCollections(id, name);
            Settings.AddToCollections(id + "b", name);
            Settings.AddToCollections(id + "c", " ");
            Assert.Equal(name, Settings.Collections[id]);
            Assert.False(Settings.Collections.ContainsKey(id + "b") || Settings.Collections.ContainsKey(id + "c"));
            // Only the first add is kept: a second id with the same name and a blank name are
            // skipped, and a known id with another name throws.
            Assert.Throws<ArgumentException>(() => Settings.AddToCollections(id, name + " other"));

            Assert.Null(Settings.GetAuth().Result);
            Settings.SetAuth(new AuthResponse { IsSuccessful = true, Stores = new List<string> { "shop1", "shop2" } }).Wait();
            // FirstStore is the first entry of Stores, here shop1.
            Assert.Equal("shop1", Settings.GetAuth().Result.FirstStore);
            Settings.DeleteAuth().Wait();
            // DeleteAuth leaves a single space under "auth" instead of removing the key, and
            // GetAuth reads that back as no auth.
            Assert.Equal(" ", SecureStorage.GetAsync("auth").Result);
            Assert.Null(Settings.GetAuth().Result);
        }

        [Fact]
        public void BusinessForms_TheAppsOwnChecksSendNothing()
        {
            // Not in a job test: the app's own checks, mismatched passwords, empty sign-in, an empty new password.
            SignIn();
            Assert.Contains("Passwords do not match!", SignUpForm(NewEmail(), "secret12", "secret13"));
            Send("Ok");
            Send("tab 1");
            // Empty sign-in fields are caught in the app, so the tap prints no dialog.
            Assert.DoesNotContain("dialog", Tap("button \"signin\""));
            Assert.Contains("Enter Your New Password", Send("applink http://app.example/authentication/resetpassword?token=forged&userId=1"));
            // The empty line answers the new-password prompt with an empty password, and no
            // further dialog follows.
            Send("");
            Assert.False(P.DialogOpen);
        }

        [Fact]
        public void Backend_Unreachable_TheViewModelShowsTheTransportError()
        {
            SignIn();
            // Points the backend at a loopback port with no listener, so the request fails with
            // the transport error; the finally block restores the real server for later tests.
            Environment.SetEnvironmentVariable("TELRARO_SERVER", Server.FreeAddress());
            try
            {
                Assert.Contains("Connection refused", SignInForm(NewEmail(), "secret12"));
                Send("Ok");
                Assert.StartsWith("== Pinn2", Page);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TELRARO_SERVER", Server.Url);
            }
        }
    }
}

// The rules and error paths the jobs rest on, related cases grouped in one test each: through the
// phone where that is as short, else the app's own classes called directly after the app started.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Datacollector.Insta;
using GoogleScrapper;
using instalist.Core.Model.InstaModels;
using TelraRo.Models.Backend;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels;
using TelraRo.ViewModels.Base;
using UniMvvm.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace TelraRo.Tests
{
    /// <summary>A backend that answers every image search with the given results, and records the calls.</summary>
    public class SearchAnswer : DispatchProxy
    {
        public ImageSearchResponseModel Answer;
        public List<string> Calls = new List<string>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add(method.Name + " " + args[0]);
            return Task.FromResult(Answer);
        }
    }

    public class RulesTests : BusinessTest
    {
        public RulesTests(ITestOutputHelper output) : base(output) { }

        [Fact]
        public void Pinn2ViewModel_OpenUrl_BranchesAndSelectedSentence()
        {
            SignIn();
            var vm = (InstagramFeedPageVm)Vm;
            string Url(string input) => OnPhone(() => vm.OpenUrl(input));

            Url("red");
            Url("shoes");
            Assert.Equal((" red  shoes ", true), (vm.SelectedSentence, vm.ShowSelectedWords));
            Assert.Contains("button \"red shoes\"", P.Screen);
            Url("red");
            Url("blue");
            Assert.Equal(" shoes  blue ", vm.SelectedSentence);
            OnPhone(() => { vm.ResetSelectedSentence.Execute(null); return Task.CompletedTask; });
            Assert.Equal(" shoes ", vm.SelectedSentence);
            OnPhone(() => { vm.ResetSelectedSentence.Execute(null); return Task.CompletedTask; });
            Assert.Equal(("", false), (vm.SelectedSentence, vm.ShowSelectedWords));

            Assert.Contains("[browser] https://shop.example/red\n", Url("https://shop.example/red").Replace("\r", ""));
            Assert.Contains("[browser] http://shop.com/bag", Url("shop.com/bag"));
            Assert.Contains("[browser] https://www.instagram.com/p/B1x/", Url("https://www.instagram.com/p/B1x/"));
            Assert.Equal("", vm.SelectedSentence);

            P.Answers.Enqueue("Browse on Torvavia");
            Url("https://www.instagram.com/explore/tags/shoes");
            Assert.IsType<InstagramHashTagPageVm>(Vm);
            Assert.Contains("#shoes", P.Screen);
            Send("back");
            P.Answers.Enqueue("Browse on Torvavia");
            Url("https://www.instagram.com/chloe");
            Assert.IsType<InstagramUserPageVm>(Vm);
            Assert.Contains("Chloe Dubois", P.Screen);
            Send("back");
            P.Answers.Enqueue("Copy and search");
            Url("https://www.instagram.com/leo");
            Assert.Equal("leo", Assert.IsType<UrlRepositoryPageVm>(Vm).SearchText.Task.Result);
            Send("back");
            P.Answers.Enqueue("Cancel");
            Url("https://www.instagram.com/leo");
            Assert.Same(vm, Vm);
        }

        [Fact]
        public void SimilarImagesPageVm_PriceLabelsAndScoreOrder()
        {
            ImageSearchResponseResult R(double score, string price, string currency) =>
                new ImageSearchResponseResult { Score = score, Metadata = new Metadata { Title = "s" + score, Price = price, Currency = currency } };
            var backend = DispatchProxy.Create<IBackend, SearchAnswer>();
            var answer = (SearchAnswer)(object)backend;
            answer.Answer = new ImageSearchResponseModel { Result = new List<ImageSearchResponseResult> {
                R(0.3, "25", ""), R(0.9, "12.50", "usd"), R(0.5, "89.50", "eur"), R(0.7, "120", "usd"),
                R(0.1, "0", "usd"), R(0.2, "abc", null), R(0.6, "7.5", "usd") } };

            var vm = new SimilarImagesPageVm(backend);
            vm.InitializeAsync(new object[] { "http://127.0.0.1/images/x.png", true }).Wait();
            Assert.Equal(new[] { 0.9, 0.7, 0.6, 0.5, 0.3, 0.2, 0.1 }, vm.Items.Select(a => a.Score));
            Assert.Equal(new[] { "$12.50", "Price: 120", "$7.5", "eur89.50", "Price: 25", "Price: abc", "$0" },
                vm.Items.Select(a => a.Metadata.Price));
            Assert.True(vm.ShowGoogle);
            Assert.False(vm.IsBusy);

            vm = new SimilarImagesPageVm(backend);
            vm.InitializeAsync(new object[] { "/tmp/shot.png", true }).Wait();
            Assert.False(vm.ShowGoogle);
            vm = new SimilarImagesPageVm(backend);
            vm.InitializeAsync(new object[] { " " }).Wait();
            Assert.Empty(vm.Items);
            Assert.Equal(new[] { "ImageSearchByUrl http://127.0.0.1/images/x.png", "ImageSearch /tmp/shot.png" }, answer.Calls);
        }

        [Fact]
        public void InstagramCollectionsPageVm_SearchAndLocationDropDown()
        {
            SignIn();
            Send("tab 2");
            var vm = (InstagramCollectionsPageVm)Vm;
            long[] Search(string query)
            {
                Type("Search Your Collection", query);
                Send("enter " + N("Search Your Collection"));
                return vm.Items.Result.Select(a => a.Pk.Value).ToArray();
            }

            var paris = Search("Paris");
            Assert.Contains(2107, paris); // caption
            Assert.Contains(2097, paris); // address only
            Assert.Contains(2110, paris); // address only, other collection
            Assert.DoesNotContain(2105, paris); // Lyon
            var addresses = vm.Items.Result.Select(a => a.Location?.Address).Where(a => !string.IsNullOrWhiteSpace(a)).Distinct().Reverse();
            Assert.Equal(new[] { "Show All" }.Concat(addresses), vm.DropDownItems);
            var picker = (Picker)P.Targets[N("picker") - 1].Element;
            Assert.Equal(vm.DropDownItems, picker.Items);

            Send("pick " + N("picker") + " 24 Rue de Sevres, 75007 Paris");
            Assert.True(vm.Items.Result.Count >= 2);
            Assert.All(vm.Items.Result, a => Assert.Equal("24 Rue de Sevres, 75007 Paris", a.Location.Address));
            Send("pick " + N("picker") + " Show All");
            Assert.Equal(paris, vm.Items.Result.Select(a => a.Pk.Value));

            var lower = Search("paris");
            Assert.Contains(2107, lower);
            Assert.DoesNotContain(2110, lower);
            var chloe = Search("chloe");
            Assert.Contains(2110, chloe);
            Assert.All(vm.Items.Result, a => Assert.Equal("chloe", a.User.Username));

            Search("zzqx");
            Assert.Contains("\"No Items Found!\"", P.Screen);
            Assert.False(vm.ShowDropDown);
            Search(" ");
            Assert.False(vm.ShowSearchResult);
            Assert.Contains("Summer looks", P.Screen);
        }

        [Fact]
        public void GadgetHashtagifierPageVm_MergesNewTagsInFront()
        {
            new Engine().SetGlobalAuth("maria", "secret1");
            Open("GadgetHashtagifierPageVm");
            var vm = (GadgetHashtagifierPageVm)Vm;
            string Search(string words)
            {
                Type("Search words", words);
                Send("enter " + N("Search words"));
                return vm.HashtagsText;
            }

            Assert.Equal("#coffee ", Search("coffee"));
            Assert.Equal("#coffee ", Search("zzqx"));
            Assert.Equal("#lyon #coffee ", Search("lyon zzqx"));
            Tap("button \"Clear All\"");
            Assert.Equal("", vm.HashtagsText);
            Assert.Equal("#hats #lyon #coffee ", Search("hats"));
            Assert.Equal("#coffee #hats #lyon #coffee ", Search("coffee"));
        }

        [Fact]
        public void UrlRepositoryPageVm_NormalisesTheQuery()
        {
            string Normal(string query)
            {
                var vm = ViewModelLocator.Instance.Resolve<UrlRepositoryPageVm>();
                vm.InitializeAsync(new object[] { query }).Wait();
                return vm.SearchText.Task.Result;
            }

            Assert.Equal("rock pop", Normal("rock,  pop!"));
            Assert.Equal("Red shoes maria", Normal("  #Red\tshoes @maria!! "));
            Assert.Equal("café_au lait 2", Normal("café_au-lait (2)"));
            Assert.Equal("", Normal("?!"));
        }

        [Fact]
        public void Scrapper_ExtractFromHtml_Rules()
        {
            Assert.Empty(Scrapper.ExtractFromHtml("<div class='rc'><a href='https://shop.example/a'>A</a></div>"));
            var html = "<div id='ires'>" +
                "<div class='rc'><h3>One</h3><a href='https://one.example/x'>1</a><img src='https://img.example/1.png'></div>" +
                "<div class='rc'><h3>Insta</h3><a href='https://www.instagram.com/p/abc/'>i</a></div>" +
                "<div class='rc'><h3>No link</h3><a>none</a></div>" +
                "<div class='other'><a href='https://skipped.example'>s</a></div>" +
                "<div class='rc'><h3>Two</h3><a name='top'>t</a><a href='https://two.example/y'>2</a></div></div>";
            var results = Scrapper.ExtractFromHtml(html);
            Assert.Equal(new[] { ("https://two.example/y", "Two", "icons8_globe_80.png"), ("https://one.example/x", "One", "https://img.example/1.png") },
                results.Select(r => (r.Url, r.Description, r.Thumbnail)));
        }

        [Fact]
        public void RoleTypeModel_TextAndParse()
        {
            Assert.Equal(new[] { "admin", "buyer", "blogger", "lister", "", "" },
                Enum.GetValues<RoleType>().Select(RoleTypeModel.ToString));
            Assert.Throws<ArgumentOutOfRangeException>(() => RoleTypeModel.ToString((RoleType)42));
            Assert.Equal(new[] { RoleType.Admin, RoleType.Buyer, RoleType.Influencer, RoleType.Seller, RoleType.Buyer, RoleType.Buyer },
                new[] { "ADMIN", "Buyer", "blogger", "Lister", "influencer", "" }.Select(RoleTypeModel.TryToParse));
            Assert.Throws<NullReferenceException>(() => RoleTypeModel.TryToParse(null));
        }

        [Fact]
        public void Settings_AddToCollections_AndGetAuthAfterDeleteAuth()
        {
            var id = Guid.NewGuid().ToString("N");
            var name = "Rules " + id;
            Settings.AddToCollections(id, name);
            Settings.AddToCollections(id + "b", name);
            Settings.AddToCollections(id + "c", " ");
            Assert.Equal(name, Settings.Collections[id]);
            Assert.False(Settings.Collections.ContainsKey(id + "b") || Settings.Collections.ContainsKey(id + "c"));
            Assert.Throws<ArgumentException>(() => Settings.AddToCollections(id, name + " other"));

            Assert.Null(Settings.GetAuth().Result);
            Settings.SetAuth(new AuthResponse { IsSuccessful = true, Stores = new List<string> { "shop1", "shop2" } }).Wait();
            Assert.Equal("shop1", Settings.GetAuth().Result.FirstStore);
            Settings.DeleteAuth().Wait();
            Assert.Equal(" ", SecureStorage.GetAsync("auth").Result);
            Assert.Null(Settings.GetAuth().Result);
        }

        [Fact]
        public void SignInSignUpAndReset_ShowTheBackendsMessage()
        {
            var email = NewEmail();
            SignIn();
            Assert.Contains("Passwords do not match!", SignUpForm(email, "secret12", "secret13"));
            Send("Ok");
            Type("Email", "no-address");
            Type("Repeat Password", "secret12");
            Assert.Contains("Please enter a valid email address", Tap("button \"Signup\""));
            Send("Ok");
            Type("Email", email);
            Type("entry \"Password\"", "abc");
            Type("Repeat Password", "abc");
            Assert.Contains("The password must be at least 6 letters long", Tap("button \"Signup\""));
            Send("Ok");
            Type("entry \"Password\"", "secret12");
            Type("Repeat Password", "secret12");
            Tap("button \"Signup\"");
            var code = Code(email);
            Type("Verification Code", code == "123456" ? "654321" : "123456");
            Assert.Contains("The verification code is wrong", Tap("button \"Signup\""));
            Send("Ok");

            Send("tab 1");
            Assert.DoesNotContain("dialog", Tap("button \"signin\""));
            Type("Email", email);
            Type("entry \"Password\"", "secret12");
            Assert.Contains("Please verify your email first", Tap("button \"signin\""));
            Send("Ok");
            Send("tab 2");
            Type("Verification Code", code);
            Tap("button \"Signup\"");
            Assert.StartsWith("== InfluencerPage", Page);
            Assert.Contains("Email or password is wrong", SignInForm(email, "secret13"));
            Send("Ok");

            Send("applink http://app.example/authentication/resetpassword?token=forged&userId=1");
            Assert.Contains("This reset link is invalid or was already used", Send("newpass12"));
            Assert.Contains("Enter Your New Password", Send("ok"));
            Send("");
            Assert.False(P.DialogOpen);
            Assert.Contains("[toast] You are loged in", SignInForm(email, "secret12"));
        }
    }
}

// Jobs 16-19 of shared/JOBS.md (the shopping side), run on the phone as a person would, and the
// helpers the shopping, business and rules tests share (AppTest).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Phone;
using SkiaSharp;
using TelraRo.ViewModels;
using Xunit;
using Xunit.Abstractions;

namespace TelraRo.Tests
{
    public abstract class AppTest : PhoneTest
    {
        /// <summary>
        /// Keeps the xUnit output so Dispose can log the phone transcript after each test.
        /// </summary>
        readonly ITestOutputHelper output;

        // The phone counts the app settled after a quiet spell; on a 2-core box a starved thread
        // pool can delay the stand-ins' Task.Run work past it.
        static AppTest() => System.Threading.ThreadPool.SetMinThreads(16, 16);

        /// <summary>
        /// GetField returns null for a field that no longer exists, so renaming any of these three
        /// private statics makes every test fail here with a NullReferenceException.
        /// </summary>
        protected AppTest(ITestOutputHelper output)
        {
            this.output = output;
            // A fresh phone is a fresh app process: its own SQLite file and once-per-process flags.
            foreach (var (type, field, value) in new (Type, string, object)[] {
                (typeof(App), "database", null), (typeof(ImageEditorPageVm), "ShowedTutorial", false),
                (typeof(ScreenshopPageVm), "showedTutorial", false) })
                type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>
        /// Logs only the last 6000 characters of the transcript: for a 10000-character transcript
        /// the log starts at index 4000, and Math.Max keeps a shorter transcript whole. This
        /// happens before base.Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            var t = P.Transcript;
            output.WriteLine(t.Substring(Math.Max(0, t.Length - 6000)));
            base.Dispose();
        }

        /// <summary>
        /// Tests compare this header line with StartsWith, for example "== SimilarImagesPage
        /// \"Shop\"".
        /// </summary>
        protected string Page => P.Screen.Split('\n')[0];

        /// <summary>The view model of the page on screen.</summary>
        protected object Vm => ScreenText.VisibleChain(P.App).Last().BindingContext;

        /// <summary>Runs app code on the phone's main thread, then lets the app settle.</summary>
        protected string OnPhone(Func<Task> work)
        {
            // Post only queues the work; the returned task is never awaited here, so results are
            // read from the screen that Send("show") returns.
            MainLoop.Current.Post(_ => work(), null);
            return Send("show");
        }

        /// <summary>Number of the element showing text inside the (outer) list row that shows rowText.</summary>
        protected int InRow(string rowText, string text)
        {
            // The lookahead splits the screen just before each line that starts with "[n] row m",
            // so each piece is one row's block; Skip(1) drops the text above the first row, and
            // the first block that contains rowText wins.
            var row = Regex.Split(P.Screen, @"(?m)^(?=\[\d+\] row \d+)").Skip(1).FirstOrDefault(b => b.Contains(rowText));
            Assert.True(row != null, "no row \"" + rowText + "\":\n" + P.Screen);
            // Takes the first numbered line in that block that contains text anywhere after its
            // bracket, so a text that also appears earlier in the row matches the earlier element.
            var m = Regex.Match(row, @"\[(\d+)\] [^\n]*" + Regex.Escape(text));
            Assert.True(m.Success, "no \"" + text + "\" in row:\n" + row);
            return int.Parse(m.Groups[1].Value);
        }

        /// <summary>
        /// Counts every line of the form "[n] row m" on screen, including rows nested inside other
        /// rows.
        /// </summary>
        protected int Rows => Regex.Matches(P.Screen, @"(?m)^\[\d+\] row \d+").Count;

        /// <summary>The quoted labels on screen that are one of texts, in screen order.</summary>
        protected string[] Shown(params string[] texts) =>
            Regex.Matches(P.Screen, "\"([^\"\n]*)\"").Select(m => m.Groups[1].Value).Where(texts.Contains).ToArray();

        protected static string Product(string id) => Path.Combine(Server.RepoRoot, "stubs", "Server", "images", "products", id + ".png");

        protected static readonly string[] Titles =
            { "Red Midi Dress", "Two-Tone Rain Jacket", "Green Canvas Tote", "Striped Knit Top", "Purple Check Scarf", "Evening Look" };
    }

    public class ShoppingJobsTests : AppTest
    {
        public ShoppingJobsTests(ITestOutputHelper output) : base(output) { }

        /// <summary>
        /// Pictures/Screenshots under the phone's data folder, which the Screenshop tab lists.
        /// </summary>
        string Shots => Path.Combine(DataFolder, "Pictures", "Screenshots");

        /// <summary>A phone screenshot: the product's picture where the crop screen cuts (x 100-250, y 100-300).</summary>
        string Screenshot(string name, string product, int ageMinutes)
        {
            // The names are joined to Shots, so "../gallery.png" is written to Pictures, one
            // folder up, and stays out of the screenshot list.
            Directory.CreateDirectory(Shots);
            var path = Path.Combine(Shots, name);
            using (var src = SKBitmap.Decode(Product(product)))
            using (var surface = SKSurface.Create(new SKImageInfo(480, 800)))
            {
                surface.Canvas.Clear(SKColors.White);
                // Scales the product image into the 150x200 box at (100,100) on a white 480x800
                // canvas.
                surface.Canvas.DrawBitmap(src, SKRect.Create(100, 100, 150, 200));
                using var png = surface.Snapshot().Encode(SKEncodedImageFormat.Png, 100);
                File.WriteAllBytes(path, png.ToArray());
            }
            // Backdates the file by ageMinutes, for example 30 gives a write time thirty minutes
            // ago, so screenshot order depends on these ages rather than on creation order.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(-ageMinutes));
            return path;
        }

        [Fact]
        public void Job16_SimilarImages_ByUrl_LikeShopShareFindSimilarGoogle()
        {
            var url = Server.Url + "/images/products/p4.png";
            // The trailing " true" is the only difference from the local-file Open at the end of
            // the test, which shows no "Search on Google" button.
            Open("SimilarImagesPageVm", url + " true");
            Assert.StartsWith("== SimilarImagesPage \"Shop\"", Page);
            Assert.Equal(6, Rows);
            Assert.Equal("Striped Knit Top", Shown(Titles)[0]);
            Assert.Contains("\"$12.50\"", P.Screen);
            Assert.Contains("\"Price: 25\"", P.Screen);
            Assert.Contains("\"eur89.50\"", P.Screen);

            Assert.Contains("[toast] Added to liked items", Send("tap " + InRow("Striped Knit Top", "hearts.png")));
            // Single also checks that exactly one row was stored; the constructor gives each test
            // its own database.
            var liked = App.Database.GetLikedItems().Result.Single();
            Assert.Equal(("Striped Knit Top", "$12.50", "https://shop.example/tops/striped-knit"), (liked.Title, liked.Price, liked.DestUrl));
            Assert.Contains("[browser] https://shop.example/tops/striped-knit", Send("tap " + InRow("Striped Knit Top", "shopping-bag.png")));
            Assert.Contains("[share] Striped Knit Top https://shop.example/tops/striped-knit", Send("tap " + InRow("Striped Knit Top", "share.png")));

            Send("tap " + InRow("Green Canvas Tote", "Shop Similar"));
            Assert.Equal("Green Canvas Tote", Shown(Titles)[0]);
            // Going back must bring back the earlier results, with the top title restored.
            Send("back");
            Assert.Equal("Striped Knit Top", Shown(Titles)[0]);

            Tap("button \"Search on Google\"");
            Assert.StartsWith("== WebViewPage", Page);
            // The cast throws if the web view's source is not a URL source.
            var web = (Xamarin.Forms.UrlWebViewSource)((Xamarin.Forms.WebView)P.Targets[N("web:") - 1].Element).Source;
            Assert.StartsWith("https://www.google.com/searchbyimage?image_url=" + url + "&", web.Url);

            Open("SimilarImagesPageVm", Product("p4"));
            Assert.Equal("Striped Knit Top", Shown(Titles)[0]);
            Assert.DoesNotContain("Search on Google", P.Screen);
        }

        [Fact]
        public void Job17_Screenshop_NewestScreenshotsGalleryAndInstagram()
        {
            // The ages 30, 20 and 10 give the newest-first order shot-new, shot-mid, shot-old; the
            // text file checks that non-images are skipped, and the upper-case .PNG still counts.
            Screenshot("shot-old.png", "p1", 30);
            Screenshot("shot-mid.jpg", "p3", 20);
            File.WriteAllText(Path.Combine(Shots, "notes.txt"), "not an image");
            Screenshot("shot-new.PNG", "p5", 10);
            var gallery = Screenshot("../gallery.png", "p2", 0);

            Open("ScreenShoppingTabbedPageVm");
            Assert.StartsWith("== ScreenShotPage \"Screenshop\"", Page);
            Assert.Contains("tabs: 1.Screenshop*  2.Favorites", P.Screen);
            // Removing carriage returns lets the \n in the pattern match on either line ending.
            Assert.Matches(@"image shot-new\.PNG\n\[\d+\] image shot-mid\.jpg\n\[\d+\] image shot-old\.png\n", P.Screen.Replace("\r", ""));
            Assert.DoesNotContain("notes.txt", P.Screen);

            Tap("Pick From Gallery");
            Assert.True(P.DialogOpen);
            // The file path is the reply to the open picker dialog.
            Send(gallery);
            Assert.StartsWith("== ImageEditor \"Crop The Image\"", Page);
            Send("back");
            Tap("image shot-mid.jpg");
            Assert.StartsWith("== ImageEditor", Page);
            Send("back");

            Assert.Contains("Connect your Instagram content to the web", Tap("Connect To Instagram"));
            Send("OK");
            Assert.StartsWith("== InstagramAuthPage", Page);
            Assert.Contains("(back)", Page);
            SignIn();
        }

        [Fact]
        public void Job18_Crop_GuideHelpAndScreenshopSearchesTheCrop()
        {
            Screenshot("shot.png", "p2", 1);
            Open("ScreenShoppingTabbedPageVm");
            Tap("image shot.png");
            Assert.StartsWith("== ImageEditor \"Crop The Image\"", Page);
            Assert.Contains("button \"Ok\"", P.Screen);
            Assert.DoesNotContain("tool \"Screenshop\"", P.Screen);
            // The first Ok closes the crop guide; only after that does the editor text for the
            // picked file show.
            Tap("button \"Ok\"");
            Assert.Contains("image editor: shot.png", P.Screen);
            Tap("tool \"Help\"");
            Assert.Contains("button \"Ok\"", P.Screen);
            Assert.DoesNotContain("image editor:", P.Screen);
            Tap("button \"Ok\"");

            // Searching from the crop must lead with the product drawn into the screenshot (p2).
            Tap("tool \"Screenshop\"");
            Assert.StartsWith("== SimilarImagesPage", Page);
            Assert.Equal(6, Rows);
            Assert.Equal("Two-Tone Rain Jacket", Shown(Titles)[0]);
            Assert.Contains("\"eur89.50\"", P.Screen);
            var vm = (SimilarImagesPageVm)Vm;
            Assert.False(vm.ShowGoogle);
            // Picks the newest matching file in the temp folder, so older crops left there do not
            // decide the size check.
            var cropped = Directory.GetFiles(Path.Combine(Path.GetTempPath(), "SfImageEditor"), "shot-*.png")
                .OrderBy(File.GetLastWriteTimeUtc).Last();
            using var bitmap = SKBitmap.Decode(cropped);
            Assert.Equal((600, 600), (bitmap.Width, bitmap.Height));
        }

        [Fact]
        public void Job19_Favorites_ListedFromDatabaseAndDeleted()
        {
            Open("SimilarImagesPageVm", Server.Url + "/images/products/p1.png");
            Send("tap " + InRow("Red Midi Dress", "hearts.png"));
            Send("tap " + InRow("Purple Check Scarf", "hearts.png"));
            Assert.Equal(2, App.Database.GetLikedItems().Result.Count);

            Open("ScreenShoppingTabbedPageVm");
            Send("tab 2");
            Assert.StartsWith("== LikedItemsPage \"Favorites\"", Page);
            // The favorites list shows the scarf first, the reverse of the order in which the
            // items were liked.
            Assert.Equal(new[] { "Purple Check Scarf", "Red Midi Dress" }, Shown(Titles));
            Assert.Contains("\"eur19.90\"", P.Screen);
            Assert.Contains("[browser] https://shop.example/dresses/red-midi", Send("tap " + InRow("Red Midi Dress", "shopping-bag.png")));

            // Each dislike must remove the item from both the list and the database.
            Send("tap " + InRow("Red Midi Dress", "dislike.png"));
            Assert.Equal(new[] { "Purple Check Scarf" }, Shown(Titles));
            Assert.Equal("Purple Check Scarf", App.Database.GetLikedItems().Result.Single().Title);
            Send("tap " + InRow("Purple Check Scarf", "dislike.png"));
            Assert.Equal(0, Rows);
            Assert.Empty(App.Database.GetLikedItems().Result);
        }
    }
}

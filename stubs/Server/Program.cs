// Stands in for the app's backend (accounts, linked posts, image search), for the image host
// (/images/...) and for Google's search-by-image result page (/searchbyimage). State is in memory.
using System.Net;
using Microsoft.Extensions.FileProviders;
using Server;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var imagesDir = new[] { app.Environment.ContentRootPath, Path.Combine(app.Environment.ContentRootPath, "stubs", "Server"), AppContext.BaseDirectory }
    .Select(d => Path.Combine(d, "images")).FirstOrDefault(d => Directory.Exists(Path.Combine(d, "products")))
    ?? Path.Combine(AppContext.BaseDirectory, "images");
Catalogue.ImagesDir = imagesDir;
Console.WriteLine($"[server] images from {imagesDir}");
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(imagesDir), RequestPath = "/images" });

var accounts = new Accounts();
var posts = new List<LinkedPost>();
var postId = 0;
var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

app.MapPost("/api/account/signin", (SigninModel m) => Ok(accounts.Signin(m)));
app.MapPost("/api/account/signup", (SignupModel m) => Ok(accounts.Signup(m)));
app.MapPost("/api/account/verify", (VerificationModel m) => Ok(accounts.Verify(m)));
app.MapPost("/api/account/requestresetpassword", (ResetPasswordRequestModel m) => Ok(accounts.RequestReset(m)));
app.MapPost("/api/account/resetpassword", (ResetPasswordModel m) => Ok(accounts.Reset(m)));

app.MapPost("/api/influencer/posts", (BloggerPostRequest m) =>
{
    var url = m.Urls?.FirstOrDefault(u => !string.IsNullOrWhiteSpace(u));
    if (!accounts.HasStore(m.StoreName))
        return Err("Unknown store, please sign in again");
    if (url == null || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out var shop) || shop.Host.IndexOf('.') < 0)
        return Err("Please enter a valid URL");
    if (string.IsNullOrWhiteSpace(m.ImageUrl))
        return Err("The post has no image");
    lock (posts)
    {
        posts.RemoveAll(p => p.Store == m.StoreName && m.MediaId != null && p.MediaId == m.MediaId);
        posts.Add(new LinkedPost((++postId).ToString(), m.StoreName, m.MediaId, m.ImageUrl, m.Caption, shop.ToString(), m.SocialMediaUrl));
    }
    Console.WriteLine($"[posts] {m.StoreName}: post {m.MediaId} linked to {shop}");
    return Ok(true);
});
app.MapGet("/api/influencer/posts", (string store, int? page) =>
{
    lock (posts)
        return Ok(new
        {
            result = posts.Where(p => p.Store == store).Reverse().Skip((Math.Max(page ?? 1, 1) - 1) * 10).Take(10)
                .Select(p => new { id = p.Id, defaultImageUrl = p.ImageUrl, caption = p.Caption }).ToList()
        });
});
app.MapPost("/api/influencer/posts/delete", (DeleteModel m) =>
{
    lock (posts)
        if (posts.RemoveAll(p => p.Id == m.Id) == 0)
            return Err("This post was not found, it may have been deleted already");
    return Ok(new { isSuccessful = true, message = "The post was deleted" });
});

app.MapPost("/api/imagesearch/url", async (HttpRequest r, ImageSearchUrlRequest m) =>
{
    var (data, error) = await Load(r, m.Url);
    return data == null ? Err(error) : Search(r, data);
});
app.MapPost("/api/imagesearch/file", async (HttpRequest r) =>
{
    if (!r.HasFormContentType)
        return Err("Please upload the image as multipart form data");
    var form = await r.ReadFormAsync();
    var file = form.Files.GetFile("file") ?? form.Files.FirstOrDefault();
    if (file == null || file.Length == 0)
        return Err("No image was uploaded");
    using var ms = new MemoryStream();
    await file.CopyToAsync(ms);
    return Search(r, ms.ToArray());
});

// Unlike Google's page, which matches the image against the web, this one ranks only the fixed
// Catalogue.Products by average-hash similarity and lists at most the four best, each linking to
// its ShopUrl with a percentage match; an image that cannot be loaded or decoded gives an empty
// result list with an error paragraph instead.
app.MapGet("/searchbyimage", async (HttpRequest r, string image_url) =>
{
    var (data, error) = await Load(r, image_url);
    var hash = data == null ? null : Catalogue.Hash(data);
    var rows = new List<string>();
    if (hash != null)
    {
        foreach (var (p, score) in Catalogue.Rank(hash.Value).Take(4))
            rows.Add($"<div class=\"g\"><div class=\"rc\"><h3 class=\"r\"><a href=\"{WebUtility.HtmlEncode(p.ShopUrl)}\">{WebUtility.HtmlEncode(p.Title)}</a></h3>" +
                     $"<img src=\"{WebUtility.HtmlEncode(Base(r) + "/images/products/" + p.Id + ".png")}\"><span class=\"st\">{WebUtility.HtmlEncode(p.Desc)} ({score:P0} match)</span></div></div>");
    }
    var body = hash != null ? "" : $"<p>{WebUtility.HtmlEncode(error ?? "The image could not be read")}</p>";
    return Results.Content($"<!doctype html><html><head><title>Google Search</title></head><body>{body}<div id=\"ires\">{string.Concat(rows)}</div></body></html>", "text/html; charset=utf-8");
});

app.Run();

// Reads the image at url: this server's own /images/ from disk, anything else over HTTP.
async Task<(byte[] Data, string Error)> Load(HttpRequest r, string url)
{
    if (!Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
        return (null, "The image address is not valid");
    var path = WebUtility.UrlDecode(uri.AbsolutePath);
    if ((uri.IsLoopback || uri.Authority.Equals(r.Host.Value, StringComparison.OrdinalIgnoreCase)) && path.StartsWith("/images/"))
    {
        var file = Path.GetFullPath(Path.Combine(imagesDir, path["/images/".Length..]));
        if (file.StartsWith(imagesDir) && File.Exists(file))
            return (await File.ReadAllBytesAsync(file), null);
    }
    try
    {
        using var res = await http.GetAsync(uri);
        if (!res.IsSuccessStatusCode)
            return (null, $"The image could not be downloaded ({(int)res.StatusCode})");
        return (await res.Content.ReadAsByteArrayAsync(), null);
    }
    catch (Exception e)
    {
        return (null, "The image could not be downloaded: " + e.Message);
    }
}

object Search(HttpRequest r, byte[] data)
{
    var hash = Catalogue.Hash(data);
    if (hash == null)
        return Err("The file is not an image we can read");
    var img = Base(r) + "/images/products/";
    return Ok(new
    {
        result = Catalogue.Rank(hash.Value).Select(x => new
        {
            score = x.Score,
            metadata = new
            {
                title = x.P.Title, desc = x.P.Desc, price = x.P.Price, currency = x.P.Currency, destUrl = x.P.ShopUrl,
                originUrl = new Uri(x.P.ShopUrl).GetLeftPart(UriPartial.Authority), savedUrl = img + x.P.Id + ".png",
                innerItems = x.P.Inner?.Select(i => new { title = i.Title, price = i.Price, url = i.Url, imageUrl = img + i.ImageUrl })
            }
        }).ToList()
    });
}

static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
static object Ok(object data) => new { data, hasError = false, errors = Array.Empty<string>() };
static object Err(string message) => new { data = (object)null, hasError = true, errors = new[] { message } };

record LinkedPost(string Id, string Store, string MediaId, string ImageUrl, string Caption, string ShopUrl, string SocialMediaUrl);
public record SigninModel(string Email, string Password);
public record SignupModel(string Email, string Password, string Country, string Phone, string Name, string SocialPage, long Followers);
public record VerificationModel(string Email, string Code);
public record ResetPasswordRequestModel(string Email);
public record ResetPasswordModel(string UserId, string Token, string NewPassword);
public record BloggerPostRequest(string ImageUrl, string Caption, List<string> Images, List<string> Urls, string StoreName, string SocialMediaUrl, int SocialMediaInt, string MediaId);
public record DeleteModel(string Id);
public record ImageSearchUrlRequest(string Url);

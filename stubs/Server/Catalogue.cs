// Stands in for the backend's product catalogue and its image-similarity index: a few products
// whose pictures live in images/products, compared by an 8x8 average hash (SkiaSharp).
using SkiaSharp;

namespace Server;

public record InnerItem(string Title, string Price, string Url, string ImageUrl);

public record Product(string Id, string Title, string Desc, string Price, string Currency, string ShopUrl, InnerItem[] Inner = null);

public static class Catalogue
{
    public static readonly Product[] Products =
    {
        new("p1", "Red Midi Dress", "Round-neck midi dress in cherry red", "49.99", "usd", "https://shop.example/dresses/red-midi"),
        new("p2", "Two-Tone Rain Jacket", "Yellow and navy jacket with a sky-blue pocket", "89.50", "eur", "https://www.instagram.com/modehaus/"),
        new("p3", "Green Canvas Tote", "Sturdy canvas tote bag", "25", "", "https://bags.example/tote-green"),
        new("p4", "Striped Knit Top", "Orange and black striped top", "12.50", "usd", "https://shop.example/tops/striped-knit"),
        new("p5", "Purple Check Scarf", "Soft scarf with a large check", "19.90", "eur", "https://modehaus.example/scarves/purple-check"),
        new("p6", "Evening Look", "Complete evening outfit", "120", "usd", "https://looks.example/evening",
            new InnerItem[] { new("Magenta Clutch", "35.00", "https://bags.example/clutch-magenta", "p6-1.png"),
                new("Pearl Earrings", "22", "https://shop.example/jewellery/pearl-earrings", "p6-2.png") }),
    };

    static readonly Dictionary<string, ulong> hashes = new();

    public static string ImagesDir { get; set; }

    public static ulong ProductHash(Product p)
    {
        lock (hashes)
        {
            if (!hashes.TryGetValue(p.Id, out var h))
                hashes[p.Id] = h = Hash(File.ReadAllBytes(Path.Combine(ImagesDir, "products", p.Id + ".png"))).Value;
            return h;
        }
    }

    // Null when the bytes are not an image SkiaSharp can decode.
    public static ulong? Hash(byte[] data)
    {
        using var codec = SKCodec.Create(new SKMemoryStream(data));
        using var src = codec == null ? null : SKBitmap.Decode(codec);
        if (src == null)
            return null;
        using var small = src.Resize(new SKImageInfo(64, 64, SKColorType.Rgba8888, SKAlphaType.Unpremul), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
        var cells = new double[64];
        for (var y = 0; y < 64; y++)
            for (var x = 0; x < 64; x++)
            {
                var c = small.GetPixel(x, y);
                var lum = 0.299 * c.Red + 0.587 * c.Green + 0.114 * c.Blue;
                cells[y / 8 * 8 + x / 8] += (lum * c.Alpha + 255.0 * (255 - c.Alpha)) / 255;
            }
        var mean = cells.Average();
        ulong bits = 0;
        for (var i = 0; i < 64; i++)
            if (cells[i] > mean)
                bits |= 1UL << i;
        return bits;
    }

    public static double Score(ulong a, ulong b) => Math.Round(1 - ulong.PopCount(a ^ b) / 64.0, 3);

    public static List<(Product P, double Score)> Rank(ulong hash) =>
        Products.Select(p => (p, Score(hash, ProductHash(p)))).OrderByDescending(r => r.Item2).ToList();
}

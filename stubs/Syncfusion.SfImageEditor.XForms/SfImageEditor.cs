// Stand-in for Syncfusion's SfImageEditor, reduced to what the crop screen uses.
// Crop state is kept in image pixel coordinates (origin top-left of the decoded Source):
// ToggleCropping(w, h) switches cropping on (or off again) with a centered rectangle of aspect w:h,
// or the whole image when w/h are NaN; Crop(rect) sets the crop rectangle itself (pixels, clamped
// to the image when saving; an empty overlap falls back to the whole image). Save decodes the
// Source file with SkiaSharp, crops it to that rectangle, scales it to the size asked (when given)
// and writes the image (PNG unless ".jpg"/".jpeg" is asked) to <temp>/SfImageEditor/, raising
// ImageSaving (Stream, Cancel) and then ImageSaved with the file's Location.
// For a renderer: ToolbarSettings.ToolbarItems (IsVisible ones are shown) and
// RaiseToolbarItemSelected(item) as a tap; the first editor placed on a page shows the unlicensed
// notice through SyncfusionLicenseProvider.UnlicensedNotice.
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ImageSavingEventArgs : EventArgs
    {
        public ImageSavingEventArgs(Stream stream) => Stream = stream;

        public Stream Stream { get; }
        public bool Cancel { get; set; }
    }

    public class ImageSavedEventArgs : EventArgs
    {
        public ImageSavedEventArgs(string location) => Location = location;

        public string Location { get; }
    }

    public class SfImageEditor : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null);

        bool _cropping;
        float _ratioWidth = float.NaN, _ratioHeight = float.NaN;
        Rectangle? _cropRect;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();

        public event EventHandler<ImageSavingEventArgs> ImageSaving;
        public event EventHandler<ImageSavedEventArgs> ImageSaved;

        public void ToggleCropping(float widthRatio = float.NaN, float heightRatio = float.NaN)
        {
            _cropping = !_cropping;
            _ratioWidth = widthRatio;
            _ratioHeight = heightRatio;
            _cropRect = null;
        }

        public void Crop(Rectangle rect)
        {
            _cropping = true;
            _cropRect = rect;
        }

        public void SetToolbarItemVisibility(string names, bool visible)
        {
            var list = names.Split(',').Select(n => n.Trim()).ToList();
            foreach (var item in ToolbarSettings.ToolbarItems)
                if (list.Any(n => string.Equals(n, item.Name ?? item.Text, StringComparison.OrdinalIgnoreCase)))
                    item.IsVisible = visible;
        }

        public void RaiseToolbarItemSelected(ToolbarItem item) => ToolbarSettings.OnToolbarItemSelected(this, item);

        public void Save(string fileType = ".png", Size size = default)
        {
            var path = Source switch
            {
                FileImageSource file => file.File,
                UriImageSource uri when uri.Uri.IsFile => uri.Uri.LocalPath,
                _ => throw new InvalidOperationException("SfImageEditor: Source is not a local image file")
            };
            using var bitmap = SKBitmap.Decode(path) ?? throw new InvalidOperationException("SfImageEditor: cannot decode " + path);
            var crop = CropRectangle(bitmap.Width, bitmap.Height);
            int width = size.Width > 0 ? (int)Math.Round(size.Width) : crop.Width;
            int height = size.Height > 0 ? (int)Math.Round(size.Height) : crop.Height;
            using var image = SKImage.FromBitmap(bitmap);
            using var surface = SKSurface.Create(new SKImageInfo(width, height));
            surface.Canvas.DrawImage(image, SKRect.Create(crop.Left, crop.Top, crop.Width, crop.Height),
                SKRect.Create(width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
            var jpeg = fileType != null && (fileType.EndsWith("jpg", StringComparison.OrdinalIgnoreCase)
                                            || fileType.EndsWith("jpeg", StringComparison.OrdinalIgnoreCase));
            using var snapshot = surface.Snapshot();
            using var data = snapshot.Encode(jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 95);
            var stream = new MemoryStream(data.ToArray());
            var saving = new ImageSavingEventArgs(stream);
            ImageSaving?.Invoke(this, saving);
            if (saving.Cancel)
                return;
            var folder = Path.Combine(Path.GetTempPath(), "SfImageEditor");
            Directory.CreateDirectory(folder);
            var location = Path.Combine(folder, Path.GetFileNameWithoutExtension(path) + "-"
                + DateTime.Now.ToString("yyyyMMddHHmmssfff") + (jpeg ? ".jpg" : ".png"));
            File.WriteAllBytes(location, stream.ToArray());
            ImageSaved?.Invoke(this, new ImageSavedEventArgs(location));
        }

        SKRectI CropRectangle(int imageWidth, int imageHeight)
        {
            var whole = new SKRectI(0, 0, imageWidth, imageHeight);
            if (!_cropping)
                return whole;
            if (_cropRect is Rectangle r)
            {
                var rect = SKRectI.Intersect(whole, SKRectI.Create((int)Math.Round(r.X), (int)Math.Round(r.Y),
                    (int)Math.Round(r.Width), (int)Math.Round(r.Height)));
                return rect.Width > 0 && rect.Height > 0 ? rect : whole;
            }
            if (float.IsNaN(_ratioWidth) || float.IsNaN(_ratioHeight) || _ratioWidth <= 0 || _ratioHeight <= 0)
                return whole;
            var scale = Math.Min(imageWidth / _ratioWidth, imageHeight / _ratioHeight);
            int w = Math.Max(1, (int)(_ratioWidth * scale)), h = Math.Max(1, (int)(_ratioHeight * scale));
            return SKRectI.Create((imageWidth - w) / 2, (imageHeight - h) / 2, w, h);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
                SyncfusionLicenseProvider.ShowNoticeOnce();
        }
    }
}

// Stand-in for Rox's VideoView (native video player control): a View holding the video URL and the
// player settings the XAML sets; the phone shows the Source it would play.
using Xamarin.Forms;

namespace Rox
{
    /// <summary>
    /// Only holds these five bindable settings: unlike Rox's control, which plays Source in a
    /// native player, nothing here loads or plays video.
    /// </summary>
    public class VideoView : View
    {
        public static readonly BindableProperty SourceProperty = Create(nameof(Source), typeof(string), null);
        public static readonly BindableProperty AutoPlayProperty = Create(nameof(AutoPlay), typeof(bool), false);
        public static readonly BindableProperty LoopPlayProperty = Create(nameof(LoopPlay), typeof(bool), false);
        public static readonly BindableProperty FullScreenProperty = Create(nameof(FullScreen), typeof(bool), false);
        public static readonly BindableProperty ShowControllerProperty = Create(nameof(ShowController), typeof(bool), false);

        static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(VideoView), defaultValue);

        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public bool LoopPlay { get => (bool)GetValue(LoopPlayProperty); set => SetValue(LoopPlayProperty, value); }
        public bool FullScreen { get => (bool)GetValue(FullScreenProperty); set => SetValue(FullScreenProperty, value); }
        public bool ShowController { get => (bool)GetValue(ShowControllerProperty); set => SetValue(ShowControllerProperty, value); }
    }
}

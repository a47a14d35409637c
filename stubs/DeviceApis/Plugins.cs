// Stand-in for the phone plug-ins Plugin.Share, Plugin.Permissions, Plugin.Media and
// Plugin.FilePicker: sharing prints the message on the phone's screen, every permission is
// granted, and the photo and file pickers ask the person to type the path of a file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DeviceApis;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message);
    }
}

namespace Plugin.Share
{
    using Plugin.Share.Abstractions;

    public static class CrossShare
    {
        /// <summary>
        /// Always true in this stub; Plugin.Share reports whether the platform has a share
        /// implementation.
        /// </summary>
        public static bool IsSupported => true;

        public static IShare Current { get; } = new ScreenShare();

        class ScreenShare : IShare
        {
            public Task<bool> Share(ShareMessage message)
            {
                var parts = new[] { message.Title, message.Text, message.Url }.Where(a => !string.IsNullOrEmpty(a));
                Screen.Current?.Print("[share] " + string.Join(" ", parts));
                return Task.FromResult(true);
            }
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new Granted();

        class Granted : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
                Task.FromResult(PermissionStatus.Granted);

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
                Task.FromResult(permissions.Distinct().ToDictionary(a => a, a => PermissionStatus.Granted));
        }
    }
}

namespace DeviceApis
{
    static class Picker
    {
        // The path the person types, or null when they cancel or name no existing file.
        public static async Task<string> AskPath(string title, string message)
        {
            var answer = Screen.Current == null ? null : await Screen.Current.AskAsync(title, message, null);
            if (string.IsNullOrWhiteSpace(answer))
                return null;
            var path = Path.GetFullPath(answer.Trim());
            if (File.Exists(path))
                return path;
            Screen.Current?.Print("[picker] no such file: " + path);
            return null;
        }
    }
}

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Holds only the path here; the plug-in's MediaFile also offers GetStream and the album path.
    /// </summary>
    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        Task<MediaFile> PickPhotoAsync();
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new ScreenMedia();

        class ScreenMedia : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);

            public async Task<MediaFile> PickPhotoAsync()
            {
                var path = await Picker.AskPath("Pick a photo", "Type the path of an image (empty = cancel)");
                return path == null ? null : new MediaFile(path);
            }
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    /// <summary>
    /// Holds only the path here; the plug-in's FileData also gives the file name, the file's bytes
    /// and a stream.
    /// </summary>
    public class FileData
    {
        public FileData(string filePath) => FilePath = filePath;

        public string FilePath { get; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile();
    }
}

namespace Plugin.FilePicker
{
    using Plugin.FilePicker.Abstractions;

    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new ScreenFilePicker();

        class ScreenFilePicker : IFilePicker
        {
            public async Task<FileData> PickFile()
            {
                var path = await Picker.AskPath("Pick a file", "Type the path of a file (empty = cancel)");
                return path == null ? null : new FileData(path);
            }
        }
    }
}

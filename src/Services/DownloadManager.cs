/*
 * Downloads a URL to a local file on a background task, and the caller polls the file's status to
 * see the outcome. CrossDownloadManager exposes one shared manager. CreateDownloadFile makes the
 * handle, and Start marks it RUNNING and fires Download. Download reads the whole body into
 * memory, picks a free file name under a lock, writes the file and sets COMPLETED, or sets FAILED
 * on any exception.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using TelraRo.Services.Interfaces;

namespace TelraRo.Services
{
    public enum DownloadFileStatus
    {
        RUNNING,
        COMPLETED,
        FAILED
    }

    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new DownloadManager();
    }

    /// <summary>
    /// Downloads with HttpClient in the background; a file ends COMPLETED or FAILED.
    /// </summary>
    public class DownloadManager : IDownloadManager
    {
        /// <summary>
        /// Shared by all downloads; a single request fails after five minutes.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        /// <summary>
        /// Makes picking a free name and writing the file one step, so two downloads with the same
        /// name in this process get different paths.
        /// </summary>
        static readonly object fileLock = new object();

        public bool SaveInAppFolder { get; set; }

        static string DataFolder =>
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        public static string AppFolder => Path.Combine(DataFolder, "downloads");

        public static string PhoneDownloadFolder => Path.Combine(DataFolder, "phone", "Download");

        public IDownloadFile CreateDownloadFile(string url) => new DownloadFile { Url = url };

        /// <summary>
        /// The folder is fixed when Start is called, so changing SaveInAppFolder later does not
        /// affect this download. The cast throws for handles not made by CreateDownloadFile.
        /// </summary>
        public void Start(IDownloadFile file, bool mobileNetworkAllowed = true)
        {
            var download = (DownloadFile) file;
            var folder = SaveInAppFolder ? AppFolder : PhoneDownloadFolder;
            download.Status = DownloadFileStatus.RUNNING;
            Task.Run(() => Download(download, folder));
        }

        static async Task Download(DownloadFile file, string folder)
        {
            try
            {
                var uri = new Uri(file.Url);
                using (var response = await client.GetAsync(uri))
                {
                    response.EnsureSuccessStatusCode();
                    var bytes = await response.Content.ReadAsByteArrayAsync();
                    Directory.CreateDirectory(folder);
                    lock (fileLock)
                    {
                        file.DestinationPathName = FreePath(folder, Path.GetFileName(uri.LocalPath));
                        File.WriteAllBytes(file.DestinationPathName, bytes);
                    }
                }

                file.Status = DownloadFileStatus.COMPLETED;
            }
            catch
            {
                file.Status = DownloadFileStatus.FAILED;
            }
        }

        /// <summary>
        /// name, or "name (2).ext", "name (3).ext"... when taken.
        /// </summary>
        static string FreePath(string folder, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "download";
            }

            var path = Path.Combine(folder, name);
            // With a.jpg and a (2).jpg taken, the loop tries a (2).jpg and stops at a (3).jpg.
            for (var i = 2; File.Exists(path); i++)
            {
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
            }

            return path;
        }

        class DownloadFile : IDownloadFile
        {
            /// <summary>
            /// Stored as a volatile int so that a thread polling Status sees the change the
            /// download task makes.
            /// </summary>
            volatile int status;
            public string Url { get; set; }
            public DownloadFileStatus Status { get => (DownloadFileStatus) status; set => status = (int) value; }
            public string DestinationPathName { get; set; }
        }
    }
}

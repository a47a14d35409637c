namespace TelraRo.Services.Interfaces
{
    public interface IDownloadManager
    {
        /// <summary>
        /// True saves into the app's own folder, false into the phone's Download folder.
        /// </summary>
        bool SaveInAppFolder { get; set; }
        IDownloadFile CreateDownloadFile(string url);
        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
    }

    public interface IDownloadFile
    {
        DownloadFileStatus Status { get; }
        string DestinationPathName { get; }
    }
}

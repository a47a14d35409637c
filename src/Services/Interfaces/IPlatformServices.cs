/*
 * Contracts for features each platform supplies: sharing and opening Instagram content, logging
 * analytics events, closing the app, listing screenshot files and saving an image stream.
 */
using System.Collections.Generic;
using System.IO;

namespace TelraRo.Services.Interfaces
{
    // Implemented by the phone and registered with Xamarin.Forms' DependencyService.
    public interface IInstagramRepostService
    {
        void ShareImage(string path, string mediaId, bool instaDirect);
        void OpenCamera();
        void OpenPost(string code);
        void OpenProfile(string username);
    }

    public interface IAnalyticsService
    {
        void LogEvent(string eventName, string parameterName, string value);
        /// <summary>
        /// Sends several named parameters with one event, where the overload above sends a single
        /// parameter.
        /// </summary>
        void LogEvent(string eventName, IDictionary<string, string> parameters);
    }

    public interface ICloseApplication
    {
        void CloseApplication();
    }

    public interface ISpecialFolders
    {
        string ScreenshotsDirectoryPath();
        IEnumerable<string> GetFiles(string directory);
    }

    public interface IPlatformAppleService
    {
        string Save(Stream image);
    }
}

/*
 * Receives a video URL as the first element of the navigation array and stores it in Url. It then
 * fills an HTML template with that URL and a fullscreen script. The finished page is sent through
 * MessagingCenter under the "html" key, and whatever subscribes to that key renders it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TelraRo.Services;
using UniMvvm.ViewModels.Base;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class VideoWebViewPageVm : ViewModelBase
    {
        string url;
        static bool showedTutorial;

        public string Url
        {
            set
            {
                url = value;
                RaisePropertyChanged(() => Url);
            }

            get => url;
        }

        public VideoWebViewPageVm()
        {
            
        }

        /// <summary>
        /// Tries the standard fullscreen call first and then the prefixed variants in order; the
        /// empty catch lets the page keep loading if the call throws.
        /// </summary>
        string script = "<script>try{\r\nvar elem = document.getElementById(\"myvideo\");\r\nif (elem.requestFullscreen) {\r\n  elem.requestFullscreen();\r\n} else if (elem.mozRequestFullScreen) {\r\n  elem.mozRequestFullScreen();\r\n} else if (elem.webkitRequestFullscreen) {\r\n  elem.webkitRequestFullscreen();\r\n} else if (elem.msRequestFullscreen) { \r\n  elem.msRequestFullscreen();\r\n}\r\n}\r\ncatch{}</script>";

        /// <summary>
        /// VIDEO_SOURCE and SCRIPT1 are placeholders replaced in InitializeAsync; the script is
        /// placed after the video element, so the element exists when the script runs.
        /// </summary>
        string html = @"<!DOCTYPE html>
<html>
<head>
<meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
<style>
video {
    max-width: 100%;
    height: 100vh;
}
</style>
</head>
<body>

<video controlsList='nodownload' id='myvideo' width=""1900"" controls autoplay>
  <source src=""VIDEO_SOURCE"" type=""video/mp4"">
  Your browser does not support HTML5 video.
</video>SCRIPT1</body>
</html>
";
        public override async Task InitializeAsync(object navigationData)
        {
            var input = (navigationData as object[]).FirstOrDefault() as string;

            Url = input;

            // The URL is inserted into the src attribute exactly as received.
            MessagingCenter.Send(this, "html", html.Replace("VIDEO_SOURCE", input).Replace("SCRIPT1", script));
        }
    }
}

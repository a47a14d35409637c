/*
 * Holds the video URL for a native video page. The URL is taken from the first navigation argument
 * and published through Url for binding.
 */
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using System;
using Xamarin.Forms;


using System.Threading.Tasks;
using System.Linq;

namespace TelraRo.ViewModels
{
    public class NativeVideoViewPageVm : Pinn2ViewModel
    {
        private string url;
        public string Url
        {
            get => url;
            set
            {
                url = value;
                RaisePropertyChanged(() => Url);
            }
        }
        public NativeVideoViewPageVm()
        {
        }

        public async override Task InitializeAsync(object navigationData)
        {
            await Task.Delay(100);
            // A non-string first element yields a null Url, and a non-array argument throws from
            // the cast.
            Url = ((object[])navigationData).FirstOrDefault() as string;
        }
    }
}

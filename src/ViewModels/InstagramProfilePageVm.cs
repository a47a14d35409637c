/*
 * Declares a view model on Pinn2ViewModel with an empty parameterless constructor, so everything
 * it offers comes from that base class.
 */
using Acr.UserDialogs;
using Datacollector.Insta;
using Instagram.Api.Private.Client;
using Instagram.Api.Private.Client.TimeLine;
using Instagram.Api.Private.Client.Users;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.ViewModels
{
    public class InstagramProfilePageVm : Pinn2ViewModel
    {
        public InstagramProfilePageVm()
        {

        }
    }
}

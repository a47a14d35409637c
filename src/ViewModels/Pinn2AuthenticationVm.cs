/*
 * Hosts the authentication tabs and handles the "AuthTabGoBack" message from either the sign-in or
 * the sign-up view model. Each handler pops the current page, waits one second and then opens the
 * influencer page.
 */
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using System;
using UniMvvm.ViewModels.Base;
using Xamarin.Forms;
using TelraRo.Views;
using System.Threading.Tasks;

namespace TelraRo.ViewModels
{
    public class Pinn2AuthenticationVm : ViewModelBase
    {
        public Pinn2AuthenticationVm()
        {
            MessagingCenter.Subscribe<Pinn2SigninPageVm, bool>(this, "AuthTabGoBack", async (sender, arg) =>
           {
               await NavigationService.NavigateBackAsync();
               await Task.Delay(TimeSpan.FromSeconds(1));
               await NavigationService.NavigateToAsync<InfluencerPageVm>();
           });
            // Handles the sign-up view model the same way. MessagingCenter matches subscriptions
            // by sender type, so each sender needs its own subscription.
            MessagingCenter.Subscribe<Pinn2SignupPageVm, bool>(this, "AuthTabGoBack", async (sender, arg) =>
           {
               await NavigationService.NavigateBackAsync();
               await Task.Delay(TimeSpan.FromSeconds(1));
               await NavigationService.NavigateToAsync<InfluencerPageVm>();
           });
        }
    }
}

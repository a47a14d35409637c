/*
 * Code-behind for a Xamarin.Forms page whose list view clears its selection two seconds after any
 * item is selected.
 */
using System;
using TelraRo.Models;
using TelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstagramStoriesPage : ContentPage
    {
        public InstagramStoriesPage()
        {
            InitializeComponent();
        }
        private void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                listView.SelectedItem = null;
                // Returning false stops the timer, so the reset runs once per selection.
                return false;
            });
        }
    }
}

/*
 * Xamarin.Forms page that clears its list's selection two seconds after an item is picked, so the
 * highlight fades.
 */
using System;
using Plugin.Share;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GadgetsList : ContentPage
    {
        public GadgetsList()
        {
            InitializeComponent();
        }

        void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                listView.SelectedItem = null;
                // Returning false stops the timer after one run.
                return false;
            });
        }
    }
}

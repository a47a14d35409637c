/*
 * Xamarin.Forms page code-behind that loads compiled XAML and pushes each search-box edit to its
 * view model wrapped in an already-completed task.
 */
using System;
using System.Threading.Tasks;
using TelraRo.FormsTools;
using TelraRo.Models;
using TelraRo.Renderers;
using TelraRo.ViewModels;
using TelraRo.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UrlRepositoryPage : ContentPage {
        public UrlRepositoryPage() {
            InitializeComponent();
        }

        private async void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e) {
            // Waits one second and returns; the selected item is not read.
            await Task.Delay(1000);
        }

        /// <summary>
        /// Throws if BindingContext is null or not a UrlRepositoryPageVm.
        /// </summary>
        private void Entry_OnTextChanged(object sender, TextChangedEventArgs e) {
            ((UrlRepositoryPageVm) BindingContext).SearchText =
                new NotifyTaskCompletion<string>(Task.FromResult(e.NewTextValue));
        }
    }
}

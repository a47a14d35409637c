/*
 * Code-behind for a XAML-compiled page whose only logic is building its markup-defined layout when
 * constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelraRo.ViewModels;
using TelraRo.Models;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using TelraRo.Services;
using Xamarin.Essentials;
using TelraRo.Renderers;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimilarItemsPage : ContentPage
    {
        public SimilarItemsPage()
        {
            // Builds the compiled XAML tree; named elements stay null until this runs, so any code
            // touching them must follow it.
            InitializeComponent();
        }
    }
}

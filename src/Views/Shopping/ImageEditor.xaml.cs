/*
 * Lets the user crop an image and passes the saved crop to the page's ImageEditorPageVm through
 * ImageCropped. The constructor opens the editor in crop mode, trims the toolbar to custom
 * Screenshop and Help items and wires save events by platform. Choosing Screenshop calls Save,
 * which reaches the view model through ImageSaved on Android and through ImageSaving on iOS.
 */
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels;
using Syncfusion.SfImageEditor.XForms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views.Shopping {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageEditor : ContentPage {

        public ImageEditor() {
            InitializeComponent();
            imageEditor.ToggleCropping(float.NaN, float.NaN);
            // Starting crop area is 150 wide and 200 tall, with its top-left corner at 100,100.
            imageEditor.Crop(new Rectangle(100, 100, 150, 200));
            imageEditor.ImageSaved += (sender, args) => {
                if (Device.RuntimePlatform.Equals("Android")) {
                    (BindingContext as ImageEditorPageVm).ImageCropped(args.Location);
                }
            };
            imageEditor.ImageSaving += async (sender, args) => {
                if (Device.RuntimePlatform.Equals("iOS")) {
                    // Cancelling stops the editor's own save, so on iOS the path returned by the
                    // platform service is what the view model receives.
                    args.Cancel = true;
                    var path = DependencyService.Get<IPlatformAppleService>().Save(args.Stream);
                    await Task.Delay(200);
                    (BindingContext as ImageEditorPageVm).ImageCropped(path);
                }
            };
            imageEditor.SetToolbarItemVisibility("redo,undo,shape,save,text,reset,flip,path", false);
            imageEditor.ToolbarSettings.ToolbarItems.Add(new HeaderToolbarItem {
                Text = "Screenshop"
            });
            imageEditor.ToolbarSettings.ToolbarItems.Add(new HeaderToolbarItem {
                Text = "Help"
            });
        }

        private void ToolbarSettings_ToolbarItemSelected(object sender, ToolbarItemSelectedEventArgs e) {
            try {
                // These texts must match the labels of the items added in the constructor.
                if (e.ToolbarItem.Text == "Screenshop") {
                    Device.BeginInvokeOnMainThread(() => {
                        if (Device.RuntimePlatform == "UWP") {
                            // On UWP the save runs after one second, and returning false makes the
                            // timer fire only once.
                            Device.StartTimer(TimeSpan.FromMilliseconds(1000), () => {
                                imageEditor.Save(".png", new Size(600, 600));
                                return false;
                            });
                        } else {
                            imageEditor.Save(".png", new Size(600, 600));
                        }
                    });
                }
                if (e.ToolbarItem.Text == "Help") {
                    (BindingContext as ImageEditorPageVm).ChangeCroppingGuideVisibility(true);
                }
            } catch (Exception ex) {
                // Failures are only written to the console and not rethrown.
                Console.WriteLine(ex);
            }
        }

        protected override void OnAppearing() {
            // Subscribing here and removing in OnDisappearing keeps repeated appearances from
            // attaching the handler twice.
            imageEditor.ToolbarSettings.ToolbarItemSelected += ToolbarSettings_ToolbarItemSelected;
            base.OnAppearing();
        }

        protected override void OnDisappearing() {
            imageEditor.ToolbarSettings.ToolbarItemSelected -= ToolbarSettings_ToolbarItemSelected;
            base.OnDisappearing();
        }
    }
}

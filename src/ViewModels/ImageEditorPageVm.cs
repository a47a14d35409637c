/*
 * Drives the image-cropping screen. InitializeAsync sets the guide image and decides whether the
 * cropping guide appears. It then takes the image path from the first element of the navigation
 * array. ChangeCroppingGuideVisibility always sets ShowCroppingGuide and ShowCroppingTool to
 * opposite values, so the view shows either the guide or the tool. A finished crop arrives through
 * CropCommand, whose parameter is passed unchanged to the similar-images screen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelraRo.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class ImageEditorPageVm : ScreenShoppingViewModel
    {
        private string _imagePath;
        private ICommand _CropCommand;
        private ICommand _hideGuideVisibility;

        public bool ShowCroppingGuide { get; set; }
        public bool ShowCroppingTool { get; set; }
        /// <summary>
        /// Static, so once the timer has shown the guide, it stays suppressed for every later
        /// instance during this process run.
        /// </summary>
        private static bool ShowedTutorial = false;

        public override async Task InitializeAsync(object navigationData)
        {
            CropGuideImage = "crop_guide.png";
            RaisePropertyChanged(() => CropGuideImage);
            // On the first launch ever, the tool shows first and the guide appears after 2.5
            // seconds. Returning false from the timer callback stops it from repeating.
            if (VersionTracking.IsFirstLaunchEver && !ShowedTutorial)
            {
                ChangeCroppingGuideVisibility(false);
                Device.StartTimer(TimeSpan.FromSeconds(2.5),
                    () =>
                    {
                        ChangeCroppingGuideVisibility(true);
                        ShowedTutorial = true;
                        return false;
                    });
            }
            else
            {
                ChangeCroppingGuideVisibility(false);
            }

            // navigationData is expected to be an object array. Its first element becomes the
            // image path if it is a string; otherwise ImagePath becomes null.
            ImagePath = (navigationData as object[]).FirstOrDefault() as string;


        }

        public string ImagePath
        {
            get => _imagePath;
            set
            {
                _imagePath = value;
                RaisePropertyChanged(() => ImagePath);
            }
        }

        public string CropGuideImage { get; set; }

        public ICommand CropCommand => _CropCommand ??
                                       (_CropCommand = new Command(ImageCropped));


        public ICommand HideGuideVisibilityCommand =>
            _hideGuideVisibility ?? (_hideGuideVisibility = new Command(() => { ChangeCroppingGuideVisibility(false); }));

        public void ImageCropped(object path)
        {
            try
            {
                // BeginInvokeOnMainThread returns before the lambda runs, so the catch below only
                // sees errors from queuing the work, not from the navigation itself.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.NavigateToAsync<SimilarImagesPageVm>(path);
                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Passing true shows the guide and hides the tool; false does the reverse. Both
        /// notifications are raised here because the auto-properties do not raise them on their
        /// own.
        /// </summary>
        public void ChangeCroppingGuideVisibility(bool visible)
        {
            ShowCroppingGuide = visible;
            ShowCroppingTool = !visible;
            RaisePropertyChanged(() => ShowCroppingGuide);
            RaisePropertyChanged(() => ShowCroppingTool);
        }
    }
}

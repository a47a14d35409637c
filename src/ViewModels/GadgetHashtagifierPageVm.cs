/*
 * Builds a block of hashtags from the words in SelectedWord and lets the user copy or clear it.
 * The Search command searches each space-separated word through the injected engine and joins the
 * hashtag names found into HashtagsText as "#name " entries. The previous result is kept in
 * Hashtags and appended after the new names, so repeated searches keep adding to the text until
 * Clear resets both. IsBusy is raised at the start of a search and lowered on both the success and
 * the failure paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Datacollector.Insta;
using Instagram.Api.Private.Client.Collections.List;
using Instagram.Api.Private.Client.Search;
using Instagram.Api.Private.Client.TimeLine;
using TelraRo.Models;
using TelraRo.Models.Backend;
using TelraRo.ViewModels.Base;
using UniMvvm.ViewModels.Base;
using UniMvvm.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
   public  class GadgetHashtagifierPageVm:ViewModelBase
    {
        private IEngine insta;
        private string _hashtagText;
        private string _selectedWord;

        public GadgetHashtagifierPageVm(IEngine engine)
        {
            insta = engine;
            HashtagsText = "";
        }

        public string SelectedWord
        {
            get
            {
                return _selectedWord;
            }
            set
            {
                _selectedWord = value;
                RaisePropertyChanged(() => SelectedWord);
            }
        }

        public string HashtagsText
        {
            get
            {
                return _hashtagText;
            }
            set
            {
                _hashtagText = value;
                RaisePropertyChanged(() => HashtagsText);
            }
        }

        /// <summary>
        /// Holds the latest search, wrapped around the task, so that the next search can read its
        /// Result and build on it.
        /// </summary>
        NotifyTaskCompletion<List<string>> Hashtags { get; set; }


        private ICommand _search = null;
        private ICommand _clear = null;
        private ICommand _copy = null;

        public ICommand Search => _search ?? (_search = new Command(SearchHashtags));

        public ICommand Clear => _clear ?? (_clear = new Command(ClearHashTags));

        public ICommand Copy => _copy ?? (_copy = new Command(CopyHashtags));


        private async void CopyHashtags()
        {
            await Clipboard.SetTextAsync(HashtagsText);
            await DialogService.ShowAlertAsync("The hashtags are copied in your clipboard, now you can paste it on your post caption", Settings.BrandName(), "ok");
        }

        private void ClearHashTags()
        {
            HashtagsText = "";
            // The next search starts without the cleared hashtags.
            Hashtags = null;
        }

        private void SearchHashtags()
        {

            // The previous list is passed in, or null when there was no search or it was cleared,
            // so the new list grows on top of it.
            this.Hashtags = new NotifyTaskCompletion<List<string>>(GetHashtags(this.Hashtags?.Result));
        }

        async Task<List<string>> GetHashtags(List<string> lastresult = null)
        {
            IsBusy = true;
            if(lastresult == null)
            {
                lastresult = new List<string>();
            }
            RaisePropertyChanged(() => Hashtags);
            try
            {

                // If SelectedWord is null, Split throws here, and the catch below returns the
                // earlier list unchanged.
                var res = await GetHashTags();

                var list = res?.Where(a => a.Hashtag != null)?.Select(a => a.Hashtag.Name)?.ToList();

                // New names come first, then the earlier ones, with no duplicate removal. For
                // example, new [cats, dogs] plus earlier [pets] gives "#cats #dogs #pets " with a
                // trailing space.
                list.AddRange(lastresult);
                string text = "";
                foreach (var item in list)
                {
                    if(!string.IsNullOrWhiteSpace(item))
                        text += "#" +  item  + " ";
                }
                HashtagsText = text;
                IsBusy = false;
                return list;
            }
            catch(Exception e)
            {
                IsBusy = false;
                // On failure, HashtagsText is left as it was, and a copy of the earlier list is
                // returned so that those hashtags are kept for the next search.
                return new List<string>(lastresult);
            }
        }

        async Task<List<List>> GetHashTags()
        {
            var res = new List<List>();

            // Splitting on single spaces means that doubled spaces yield empty words, and each of
            // those is still searched.
            foreach(var item in SelectedWord.Split(' '))
            {
                try
                {
                    // A word whose search throws is skipped, so the other words still contribute
                    // their results.
                    var result = await insta.Search(item);
                    if(result != null && result.List.Any())
                    {
                        res.AddRange(result.List);
                    }
                }
                catch(Exception e)
                {

                }
            }

            return res;
        }
    }
}

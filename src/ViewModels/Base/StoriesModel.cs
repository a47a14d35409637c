/*
 * Bindable entry for a stories user. Only IsSeen raises PropertyChanged, and it does so on every
 * set. Changing the name, id or image after binding does not update a view.
 */
using System.ComponentModel;

namespace TelraRo.ViewModels.Base
{
    /// <summary>
    /// One user of the stories tray.
    /// </summary>
    public class StoriesModel : INotifyPropertyChanged
    {
        private bool _isSeen;

        public string UserId { get; set; }
        public string Username { get; set; }
        public string Image { get; set; }

        public bool IsSeen
        {
            get => _isSeen;
            set
            {
                _isSeen = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSeen)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

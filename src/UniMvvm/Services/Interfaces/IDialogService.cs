/*
 * Contract for showing an alert and for reaching the UserDialogs instance for other dialogs.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace UniMvvm.Services.Interfaces
{
    public interface IDialogService
    {
        IUserDialogs GetInstance();
        Task ShowAlertAsync(string message, string title, string buttonLabel);
    }
}

/*
 * Shows alerts through the Acr.UserDialogs singleton and hands out that singleton for other kinds
 * of dialog.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using UniMvvm.Services.Interfaces;

namespace UniMvvm.Services
{
    public class DialogService : IDialogService
    {
        public IUserDialogs GetInstance() => UserDialogs.Instance;

        public Task ShowAlertAsync(string message, string title, string buttonLabel) =>
            UserDialogs.Instance.AlertAsync(message, title, buttonLabel);
    }
}

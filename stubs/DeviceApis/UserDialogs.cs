// Stand-in for Acr.UserDialogs (the phone's native dialogs): every alert, confirm, action sheet
// and prompt is asked on the phone's screen (DeviceApis.Screen); loading goes to the screen's
// loading indicator and toasts are printed. Without a screen, alerts complete at once and the
// other dialogs answer as if cancelled.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DeviceApis;

namespace Acr.UserDialogs
{
    public enum InputType
    {
        Default,
        Password,
        Url
    }

    /// <summary>
    /// Only three of the library's prompt settings exist here, and PromptAsync reads just Title and
    /// OkText.
    /// </summary>
    public class PromptConfig
    {
        public string Title { get; set; }
        public string OkText { get; set; }
        public InputType InputType { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    public interface IUserDialogs
    {
        /// <summary>
        /// Every cancelToken is ignored in this stub, so a cancelled token leaves the dialog
        /// waiting; Acr.UserDialogs cancels the dialog when the token is cancelled.
        /// </summary>
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] actions);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
        void ShowLoading(string title = null);
        void HideLoading();
        /// <summary>
        /// The dismissTimer is ignored here and nothing is returned; in Acr.UserDialogs, Toast
        /// returns an IDisposable and the timer sets how long the toast stays.
        /// </summary>
        void Toast(string message, TimeSpan? dismissTimer = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ScreenDialogs();
    }

    class ScreenDialogs : IUserDialogs
    {
        static Task<string> Ask(string title, string message, IList<string> choices) =>
            Screen.Current?.AskAsync(title, message, choices) ?? Task.FromResult<string>(null);

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
            Ask(title, message, new[] { okText ?? "Ok" });

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            okText = okText ?? "Ok";
            return await Ask(title, message, new[] { okText, cancelText ?? "Cancel" }) == okText;
        }

        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] actions)
        {
            var choices = new List<string>(actions ?? new string[0]);
            if (!string.IsNullOrEmpty(destructive))
                choices.Add(destructive);
            if (!string.IsNullOrEmpty(cancel))
                choices.Add(cancel);
            return await Ask(title, null, choices) ?? cancel;
        }

        public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null) =>
            Prompt(config.Title, null, config.OkText, null);

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null) =>
            Prompt(title, string.IsNullOrEmpty(message) ? placeholder?.Trim() : message, okText, cancelText);

        // The typed text; empty is a cancel. When the caller names its own cancel button, the
        // person then presses one of the two buttons, which decides Ok.
        static async Task<PromptResult> Prompt(string title, string message, string okText, string cancelText)
        {
            var text = await Ask(title, message, null);
            // An empty answer gives Ok false here, unlike Acr.UserDialogs, where pressing OK on an
            // empty field still gives Ok true.
            if (string.IsNullOrEmpty(text))
                return new PromptResult(false, "");
            if (cancelText == null)
                return new PromptResult(true, text);
            okText = okText ?? "Ok";
            return new PromptResult(await Ask(title, text, new[] { okText, cancelText }) == okText, text);
        }

        public void ShowLoading(string title = null) => Screen.Current?.ShowLoading(title ?? "Loading");

        public void HideLoading() => Screen.Current?.HideLoading();

        public void Toast(string message, TimeSpan? dismissTimer = null) => Screen.Current?.Print("[toast] " + message);
    }
}

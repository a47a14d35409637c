// Stand-in for the phone's screen as the device APIs below reach it: dialogs, pickers, share,
// browser and map launches all go through the one IScreen that the phone (stubs/Phone) sets.
// Tests may set their own.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DeviceApis
{
    public interface IScreen
    {
        /// <summary>Shows a line of text to the person (what a launched app or a toast shows).</summary>
        void Print(string text);

        /// <summary>
        /// Shows a dialog and waits for the answer. With choices, the answer is the text of the
        /// chosen one; without (null), the answer is the typed text, and null or empty is a cancel.
        /// </summary>
        Task<string> AskAsync(string title, string message, IList<string> choices);

        void ShowLoading(string title);

        void HideLoading();
    }

    public static class Screen
    {
        public static IScreen Current { get; set; }
    }
}

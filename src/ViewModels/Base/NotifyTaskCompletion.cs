using System.ComponentModel;
using System.Threading.Tasks;

namespace TelraRo.ViewModels.Base
{
    /// <summary>
    /// Binds to a task: Result and IsNotCompleted change when the task ends.
    /// </summary>
    public class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
    {
        public NotifyTaskCompletion(Task<TResult> task)
        {
            Task = task;
            if (!task.IsCompleted)
            {
                WatchTaskAsync(task);
            }
        }

        /// <summary>
        /// The continuation runs on the creator's synchronization context, so bindings update on
        /// the main thread when the task was started there.
        /// </summary>
        private async void WatchTaskAsync(Task task)
        {
            try
            {
                await task;
            }
            catch
            {
            }
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(nameof(IsNotCompleted)));
            handler(this, new PropertyChangedEventArgs(nameof(Result)));
        }

        public Task<TResult> Task { get; }
        public TResult Result => Task.Status == TaskStatus.RanToCompletion ? Task.Result : default(TResult);
        public bool IsNotCompleted => !Task.IsCompleted;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

// Binds to a task: Result and the state properties change when the task ends.
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace TelraRo.ViewModels.Base
{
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
            foreach (var name in new[] { nameof(IsCompleted), nameof(IsNotCompleted), nameof(IsFaulted), nameof(ErrorMessage), nameof(IsSuccessfullyCompleted), nameof(Result) })
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public Task<TResult> Task { get; }
        public TResult Result => Task.Status == TaskStatus.RanToCompletion ? Task.Result : default(TResult);
        public bool IsCompleted => Task.IsCompleted;
        public bool IsNotCompleted => !Task.IsCompleted;
        public bool IsSuccessfullyCompleted => Task.Status == TaskStatus.RanToCompletion;
        public bool IsFaulted => Task.IsFaulted;
        public string ErrorMessage => Task.Exception?.InnerException?.Message;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

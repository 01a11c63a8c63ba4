using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ValtaVik.Utilities.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the action on the main thread once the task has completed with true; a false result
        /// or a fault runs nothing.
        /// </summary>
        public static Task ThenOnUiThread(this Task<bool> task, Action action)
        {
            return task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion && t.Result)
                    MainThread.BeginInvokeOnMainThread(action);
            });
        }
    }
}

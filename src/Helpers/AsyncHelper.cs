using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Core.Helpers
{
    /// <summary>
    /// Runs asynchronous work from synchronous code. The work is started on the thread pool, so an
    /// await inside it never needs the calling thread back (no deadlock on the UI thread's
    /// synchronization context). Exceptions reach the caller unwrapped.
    /// </summary>
    public static class AsyncHelper
    {
        public static T RunSync<T>(Func<Task<T>> func)
        {
            return Task.Run(func).GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            Task.Run(func).GetAwaiter().GetResult();
        }
    }

    public static class TaskTimeoutExtensions
    {
        /// <summary>
        /// Returns the task's result, or throws TimeoutException when it has not finished within
        /// the given milliseconds. The task itself is not cancelled; its later outcome is observed
        /// so it never surfaces as an unobserved exception.
        /// </summary>
        public static async Task<T> TimeoutAfter<T>(this Task<T> task, int milliseconds)
        {
            await TimeoutAfter((Task)task, milliseconds).ConfigureAwait(false);
            return await task.ConfigureAwait(false);
        }

        public static async Task TimeoutAfter(this Task task, int milliseconds)
        {
            using (var cancellation = new CancellationTokenSource())
            {
                var finished = await Task.WhenAny(task, Task.Delay(milliseconds, cancellation.Token)).ConfigureAwait(false);
                if (finished != task)
                {
                    _ = task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                    throw new TimeoutException(string.Format("The operation did not finish within {0} ms.", milliseconds));
                }

                cancellation.Cancel();
                await task.ConfigureAwait(false);
            }
        }
    }
}

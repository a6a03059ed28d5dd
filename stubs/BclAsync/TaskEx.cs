// Stand-in for the Microsoft.Bcl.Async package, which is not served here: the TaskEx members the
// program calls, handing on to Task, and Ping.SendTaskAsync built on SendAsync and PingCompleted.
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task<TResult> FromResult<TResult>(TResult result) => Task.FromResult(result);

        public static Task<TResult> Run<TResult>(Func<Task<TResult>> function) => Task.Run(function);

        public static Task Delay(int millisecondsDelay) => Task.Delay(millisecondsDelay);

        public static Task<Task> WhenAny(params Task[] tasks) => Task.WhenAny(tasks);

        public static Task<TResult[]> WhenAll<TResult>(IEnumerable<Task<TResult>> tasks) => Task.WhenAll(tasks);
    }
}

namespace System.Net.NetworkInformation
{
    using System.Threading.Tasks;

    public static class PingExtensions
    {
        /// <summary>
        /// Sends through SendAsync, so handlers the caller attached to PingCompleted run as well;
        /// the task completes with the reply of this send.
        /// </summary>
        public static Task<PingReply> SendTaskAsync(this Ping ping, string hostNameOrAddress)
        {
            var completion = new TaskCompletionSource<PingReply>();
            PingCompletedEventHandler handler = null;
            handler = (sender, e) =>
            {
                if (e.UserState != completion) return;
                ping.PingCompleted -= handler;
                if (e.Error != null) completion.TrySetException(e.Error);
                else if (e.Cancelled) completion.TrySetCanceled();
                else completion.TrySetResult(e.Reply);
            };
            ping.PingCompleted += handler;
            ping.SendAsync(hostNameOrAddress, completion);
            return completion.Task;
        }
    }
}

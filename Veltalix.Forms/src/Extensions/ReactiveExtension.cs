/*
 * Wraps an action so that bursts of calls collapse into one call, made with the last argument
 * after a quiet period.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Veltalix.Forms.Extensions
{
    public static class ReactiveExtension
    {
        /// <summary>
        /// Each call cancels the pending run and schedules a new one. Example with 300 ms: calls at
        /// 0 and 100 ms run the action once, near 400 ms, with the second argument.
        /// </summary>
        public static Action<T> Debounce<T>(this Action<T> action, int milliseconds = 300)
        {
            // Captured by the returned delegate, so all calls to that delegate share it. Each
            // Debounce call gets its own.
            CancellationTokenSource lastCToken = null;

         return arg => {
            lastCToken?.Cancel();
            try {
               lastCToken?.Dispose();
            } catch {}
            // Passing this token to ContinueWith means a later cancel stops the continuation from
            // running.
            lastCToken = new CancellationTokenSource();

            Task.Delay(milliseconds)
               .ContinueWith(task => {action(arg);}, lastCToken.Token);
            };
        }

    }
}

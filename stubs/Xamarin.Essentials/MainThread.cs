// Stands in for Xamarin.Essentials' MainThread: work is queued on the host's main loop through Xamarin.Forms' Device,
// and runs at once when it is asked for on the main thread, as the package does.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Device.IsInvokeRequired) Device.BeginInvokeOnMainThread(action);
            else action();
        }

        public static Task InvokeOnMainThreadAsync(Action action) => Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(action) : Run(action);

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(funcTask) : funcTask();

        static Task Run(Action action)
        {
            action();
            return Task.CompletedTask;
        }
    }
}

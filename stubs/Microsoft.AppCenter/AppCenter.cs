// Stands in for Microsoft.AppCenter: starting it prints the services it starts; Crashes then prints the reports it would send.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine($"[appcenter] started {string.Join(", ", services.Select(s => s.Name))}");
            if (services.Contains(typeof(Crashes.Crashes)))
            {
                Crashes.Crashes.Start();
            }
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    // Usage analytics: nothing here sends events to it.
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        static bool started;

        internal static void Start()
        {
            if (started)
            {
                return;
            }
            started = true;
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Report(e.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (sender, e) => Report(e.Exception);
        }

        static void Report(Exception exception) => Console.WriteLine($"[appcenter] crash report: {exception}");
    }
}

using System;

namespace TalvoTia.Host
{
    /// <summary>
    /// The start: the phone's part around the app, on the console.
    /// </summary>
    static class Program
    {
        public static void Main()
        {
            // Where the app's server addresses point; unset, the code's own addresses stand.
            var server = Environment.GetEnvironmentVariable("TALVOTIA_SERVER");
            var runner = new HostRunner(Console.Out);
            runner.Print("TALVOTIA_SERVER=" + (server ?? "(unset)"));
            PhoneApp.Start(runner);
            runner.Run(Console.In);
        }
    }
}

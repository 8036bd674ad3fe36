using System;
using System.IO;
using TalvoTia.Host;
using Xunit;

namespace TalvoTia.Tests
{
    /// <summary>
    /// The app as a person meets it: a fresh backend stand-in (always on the same loopback port,
    /// since the app reads TALVOTIA_SERVER once), a fresh device (its own preferences file) or the
    /// one of the session before, and the app started through the host's own classes. Tests that
    /// use it join the "Xamarin.Forms application" collection: Forms keeps its state in statics.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        static readonly int Port = FreePort();
        static Backend.Server server;
        static string device;

        public Backend.Server Server => server;

        public HostRunner Runner { get; }

        public StringWriter Output { get; } = new StringWriter();

        /// <param name="sameDevice">Keeps the device (preferences) and the backend of the session before.</param>
        public AppSession(bool sameDevice = false)
        {
            if (!sameDevice || server == null)
            {
                server?.Dispose();
                server = Backend.Server.Start("http://127.0.0.1:" + Port);
                device = Path.Combine(Path.GetTempPath(), "talvotia-test-" + Guid.NewGuid() + ".json");
            }
            Environment.SetEnvironmentVariable("TALVOTIA_SERVER", server.Address.TrimEnd('/'));
            Environment.SetEnvironmentVariable("TALVOTIA_PREFERENCES", device);
            Runner = new HostRunner(Output);
            PhoneApp.Start(Runner);
        }

        /// <summary>Waits until the screen shows the text, failing with the screen when it doesn't.</summary>
        public void Sees(string text, int seconds = 20) =>
            Assert.True(Runner.WaitFor(text, TimeSpan.FromSeconds(seconds)), "not on screen: " + text + "\n" + Runner.ScreenText + "\n" + Output);

        public void Do(string command) => Runner.Execute(command);

        /// <summary>Runs the app until the condition holds or the time runs out; whether it holds.</summary>
        public bool Until(Func<bool> done, int seconds = 10)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!done() && DateTime.UtcNow < deadline) Runner.WaitFor("\u0001", TimeSpan.FromMilliseconds(50));
            return done();
        }

        /// <summary>Mario's first sign-in, from the sign-in page to the Home tab.</summary>
        public void SignIn()
        {
            Sees("Mario Rossi");
            Do("tap Mario Rossi");
            Sees("Imposta il tuo Pin");
            foreach (var key in "12345") Do("tap " + key);
            Do("tap CONFERMA");
            Sees("Accesso alla tua posizione");
            Do("tap CONTINUA");
            Sees("Attivazione notifiche");
            Do("tap CONTINUA");
            Sees("CREDITO DISPONIBILE");
        }

        public void Dispose() => Runner.Execute("quit");

        static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// What is printed to the console while it lives: what the device stand-ins open (browser,
    /// launcher, maps), analytics events, the backend's mails.
    /// </summary>
    public sealed class ConsolePrints : IDisposable
    {
        readonly TextWriter console = Console.Out;
        readonly StringWriter printed = new StringWriter();

        public ConsolePrints() => Console.SetOut(printed);

        public override string ToString() => printed.ToString();

        public void Dispose() => Console.SetOut(console);
    }
}

using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TalvoTia.Host
{
    /// <summary>
    /// The phone around the app: installs the Forms platform stand-in on the calling thread, which
    /// becomes the main thread, and runs its loop. A test drives it step by step (Step, WaitFor,
    /// Execute) and reads ScreenText; the console program runs it with commands from stdin.
    /// </summary>
    public class HostRunner
    {
        static readonly Rectangle Phone = new Rectangle(0, 0, 360, 640);

        readonly TextWriter output;
        string printed;
        Page shownPage;

        public HostRunner(TextWriter output)
        {
            this.output = output;
            // The phone's locale: Italian, the app's own language, for amounts and dates.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("it-IT");
            Loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(Loop);
            Loop.Failed += e => Print("! " + e);
            Device.PlatformServices = new HostPlatformServices(Loop, Print) { Quit = () => Quitting = true };
            Ticker.SetDefault(null);
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HostSystemResources());
            Screen = new TextScreen(Print);
        }

        public MainLoop Loop { get; }

        public TextScreen Screen { get; }

        public bool Quitting { get; private set; }

        /// <summary>
        /// Set by the app's start: the app's entry for a deep link.
        /// </summary>
        public Action<Uri> DeepLink { get; set; }

        public string ScreenText => Screen.Text;

        public void Print(string text) => output.WriteLine(text);

        /// <summary>
        /// One turn of the loop. Once nothing more is queued, the screen is laid out and read, and
        /// printed when it changed.
        /// </summary>
        public bool Step()
        {
            var ran = Loop.RunOnce();
            if (!Loop.HasWork)
            {
                try { Refresh(); }
                catch (Exception e) { Print("! " + e); }
            }
            return ran;
        }

        void Refresh()
        {
            var page = TextScreen.TopPage();
            if (page != shownPage)
            {
                shownPage?.SendDisappearing();
                shownPage = page;
                page?.SendAppearing();
            }
            Screen.Render();
            // What the screen shows is laid out before it is read or tapped; what that reveals, in turn.
            for (var pass = 0; page != null && pass < 3; pass++)
            {
                var appeared = page.Bounds != Phone || Screen.Appeared;
                if (page.Bounds != Phone) page.Layout(Phone);
                else if (appeared) page.ForceLayout();
                if (!Screen.LayOut() && !appeared) break;
                Screen.Render();
            }
            if (Screen.Text == printed) return;
            printed = Screen.Text;
            Print("──────── screen");
            Print(printed);
        }

        /// <summary>
        /// Runs the loop until the screen shows the text; false when the time runs out first.
        /// </summary>
        public bool WaitFor(string text, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < deadline)
            {
                Step();
                if (!Loop.HasWork && ScreenText.Contains(text, StringComparison.OrdinalIgnoreCase)) return true;
                Loop.Wait(TimeSpan.FromMilliseconds(20));
            }
            return false;
        }

        /// <summary>
        /// tap &lt;text&gt; (the n-th of several with #n), type &lt;field&gt; &lt;text&gt; (a field of several words in quotes),
        /// back, scroll, pan &lt;latitude&gt;,&lt;longitude&gt;, resume, link &lt;uri&gt;, quit.
        /// </summary>
        public void Execute(string command)
        {
            var parts = command.Trim().Split(' ', 2);
            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "tap":
                    if (!Screen.Tap(argument)) Print(Screen.Disabled(argument) ? "? \"" + argument + "\" is disabled" : "? nothing on screen shows \"" + argument + "\"");
                    break;
                case "type":
                    var quoted = argument.StartsWith("\"") ? argument.IndexOf('"', 1) : -1;
                    var field = quoted > 0 ? argument.Substring(1, quoted - 1) : argument.Split(' ')[0];
                    var text = argument.Substring(quoted > 0 ? quoted + 1 : field.Length).Trim();
                    if (!Screen.Type(field, text)) Print("? no field \"" + field + "\" on screen");
                    break;
                case "back":
                    if (!Screen.Back()) Print("(nothing to go back to: the phone would leave the app)");
                    break;
                case "scroll":
                    Screen.Scroll();
                    break;
                case "pan":
                    var position = argument.Split(',');
                    if (position.Length != 2 || !double.TryParse(position[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                        || !double.TryParse(position[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude)) Print("? pan <latitude>,<longitude>");
                    else if (!Screen.Pan(latitude, longitude)) Print("? no map on screen");
                    break;
                case "resume":
                    Application.Current?.SendResume();
                    break;
                case "link":
                    DeepLink?.Invoke(new Uri(argument));
                    break;
                case "quit":
                    Quitting = true;
                    break;
                default:
                    Print("? commands: tap <text> [#n], type <field> <text>, back, scroll, pan <latitude>,<longitude>, resume, link <uri>, quit");
                    break;
            }
        }

        /// <summary>
        /// The console's loop: commands come from the input, a line each, until quit or its end.
        /// </summary>
        public void Run(TextReader input)
        {
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    var command = line;
                    if (command.Trim().Length == 0) continue;
                    Loop.Enqueue(() =>
                    {
                        Print("> " + command);
                        Execute(command);
                    });
                }
                Loop.Enqueue(() => Quitting = true);
            }) { IsBackground = true }.Start();
            while (!Quitting)
            {
                Step();
                Loop.Wait(TimeSpan.FromMilliseconds(100));
            }
        }
    }
}

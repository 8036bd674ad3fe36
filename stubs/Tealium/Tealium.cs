// Stands in for the Tealium SDK: an analytics tracker for one account and profile that prints the events it would send.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tealium
{
    public class TealiumConfig
    {
        public TealiumConfig(string account, string profile, string environment, string dataCenter)
        {
            Account = account;
            Profile = profile;
            Environment = environment;
            DataCenter = dataCenter;
        }

        public string Account { get; }

        public string Profile { get; }

        public string Environment { get; }

        public string DataCenter { get; }
    }

    public class TealiumInstance
    {
        public TealiumInstance(TealiumConfig config)
        {
            Config = config;
        }

        public TealiumConfig Config { get; }

        // Names this installation in every event, and to web pages that report through the app.
        public string VisitorId { get; } = Guid.NewGuid().ToString("N");

        public void Track(string eventName, IDictionary<string, object> data)
        {
            var values = string.Join(", ", (data ?? new Dictionary<string, object>()).Select(kv => $"{kv.Key}={(kv.Value is IEnumerable<object> items ? string.Join(";", items) : kv.Value)}"));
            Console.WriteLine($"[tealium {Config.Account}/{Config.Profile}/{Config.Environment}] {eventName} {values}");
        }
    }
}

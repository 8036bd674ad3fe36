using Tealium;

namespace Veltalix.Forms.Service
{
    /// <summary>
    /// Account, profile, data center and environment of the Tealium installation the app reports to.
    /// </summary>
    public class TealiumCredentials
    {
        public string Account { get; }

        public string Profile { get; }

        public string DataCenter { get; }

        public string Environment { get; }

        public TealiumCredentials(string account, string profile, string dataCenter, string environment)
        {
            Account = account;
            Profile = profile;
            DataCenter = dataCenter;
            Environment = environment;
        }
    }

    /// <summary>
    /// Holds the app's one Tealium instance.
    /// </summary>
    public class TealiumService
    {
        private TealiumCredentials TealiumCredentials { get; }

        private TealiumInstance Tealium { get; set; }

        public TealiumService(TealiumCredentials tealiumCredentials)
        {
            TealiumCredentials = tealiumCredentials;
        }

        /// <summary>
        /// Creates the instance on the first call; later calls return the same one.
        /// </summary>
        public TealiumInstance GetTealium()
        {
            if (Tealium == null)
            {
                var config = new TealiumConfig(TealiumCredentials.Account, TealiumCredentials.Profile, TealiumCredentials.Environment, TealiumCredentials.DataCenter);
                Tealium = new TealiumInstance(config);
            }

            return Tealium;
        }
    }
}

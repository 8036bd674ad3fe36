namespace Veltalix.Forms.Service
{
    /// <summary>
    /// Lets the web pages opened by the app report to Tealium as this same visitor: the pages get
    /// BridgeParameter in their address.
    /// </summary>
    public class TealiumWebViewBridge
    {
        private TealiumService TealiumService { get; }

        /// <summary>
        /// Null until Initialize has run.
        /// </summary>
        public string BridgeParameter { get; private set; }

        public TealiumWebViewBridge(TealiumService tealiumService)
        {
            TealiumService = tealiumService;
        }

        public void Initialize()
        {
            BridgeParameter = TealiumService.GetTealium().VisitorId;
        }
    }
}

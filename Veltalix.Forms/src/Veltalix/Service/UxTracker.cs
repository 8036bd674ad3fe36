using System.Collections.Generic;
using System.Linq;
using Veltalix.Forms.Service.Core;
using Veltalix.Model;
using Veltalix.Provider.Core;

namespace Veltalix.Service
{
    /// <summary>
    /// Follows the user's events through the configured funnels. When the events of a funnel have
    /// come in their order, the funnel is handed to analytics and to the review handler, and
    /// starts over.
    /// </summary>
    public class UxTracker
    {
        private IEnumerable<UxFunnel> Funnels { get; }

        private AnalyticsProvider AnalyticsProvider { get; }

        private ReviewHandler ReviewHandler { get; }

        private Dictionary<UxFunnel, int> Progress { get; } = new Dictionary<UxFunnel, int>();

        public UxTracker(TrackingConfigurationProvider trackingConfigurationProvider, AnalyticsProvider analyticsProvider, ReviewHandler reviewHandler)
        {
            Funnels = trackingConfigurationProvider.GetFunnels().ToList();
            AnalyticsProvider = analyticsProvider;
            ReviewHandler = reviewHandler;
        }

        public void TrackEvent(string name, string action)
        {
            foreach (var funnel in Funnels)
            {
                var events = funnel.Events.ToList();
                Progress.TryGetValue(funnel, out var reached);

                var expected = events[reached];
                reached = expected.Name == name && expected.Action == action ? reached + 1 : 0;

                if (reached == events.Count)
                {
                    reached = 0;
                    AnalyticsProvider.HandleUxFunnel(funnel);
                    ReviewHandler.HandleUxFunnel(funnel);
                }

                Progress[funnel] = reached;
            }
        }
    }
}

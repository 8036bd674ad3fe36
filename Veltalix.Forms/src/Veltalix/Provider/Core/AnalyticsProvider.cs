using Veltalix.Model;

namespace Veltalix.Provider.Core
{
    public interface AnalyticsProvider
    {
        /// <summary>
        /// Called when the user has gone through all the events of a funnel.
        /// </summary>
        void HandleUxFunnel(UxFunnel uxFunnel);
    }

    public interface TrackingConfigurationProvider
    {
        System.Collections.Generic.IEnumerable<UxFunnel> GetFunnels();
    }
}

/*
 * Implements the analytics provider interface, but HandleUxFunnel has an empty body, so funnel
 * events have no effect.
 */
using Veltalix.Model;
using Veltalix.Provider.Core;
using NGettext;
using TalvoTia.Model;

namespace TalvoTia.Provider
{
    public class TalvoTiaAnalyticsProvider : AnalyticsProvider
    {
        public TalvoTiaAnalyticsProvider()
        {
        }

        public void HandleUxFunnel(UxFunnel uxFunnel)
        {
        }
    }
}

/*
 * Declares the app's one tracked UX funnel, made of a single home-tapped event whose two
 * constructor arguments are the same constant. Each GetFunnels call builds new event and funnel
 * objects and returns them in a one-element array.
 */
using Veltalix.Model;
using Veltalix.Provider.Core;
using System.Collections.Generic;
using TalvoTia.Globals;

namespace TalvoTia.Provider
{
    public class TalvoTiaTrackingConfigurationProvider : TrackingConfigurationProvider
    {
        #region TrackingConfigurationProvider

        public IEnumerable<UxFunnel> GetFunnels()
        {
            var homeTapped = new UxEventDefinition(
                TalvoTiaConstants.EventNameHomeTapped,
                TalvoTiaConstants.EventNameHomeTapped);

            var funnel = new UxFunnel(
                TalvoTiaConstants.FunnelNameHomeTapped,
                new UxEventDefinition[]
                {
                    homeTapped
                });

            return new UxFunnel[]
            {
                funnel
            };
        }
        #endregion
    }
}

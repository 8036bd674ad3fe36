/*
 * Supplies a fixed set of six funnels built from six event definitions, each event using the same
 * string for both constructor arguments. Funnels share events, so one event can advance several
 * funnels at once.
 */
using Veltalix.Model;
using Veltalix.Provider.Core;
using System.Collections.Generic;

namespace TalvoTia.Provider
{
    public class TrackingConfigurationProviderTest : TrackingConfigurationProvider
    {
        #region TrackingConfigurationProvider

        public IEnumerable<UxFunnel> GetFunnels()
        {
            var AA = new UxEventDefinition("AA", "AA");
            var BB = new UxEventDefinition("BB", "BB");
            var CC = new UxEventDefinition("CC", "CC");
            var DD = new UxEventDefinition("DD", "DD");
            var EE = new UxEventDefinition("EE", "EE");
            var FF = new UxEventDefinition("FF", "FF");

            // Overlaps: CC appears in five of the six funnels, BB in the first three, and FF
            // starts the fifth and is the sole event of the sixth.
            var one = new UxFunnel("abc", new UxEventDefinition[]
            {
                AA,
                BB,
                CC
            });

            var two = new UxFunnel("bcd", new UxEventDefinition[]
            {
                BB,
                CC,
                DD
            });

            var three = new UxFunnel("bce", new UxEventDefinition[]
            {
                BB,
                CC,
                EE
            });

            var four = new UxFunnel("cde", new UxEventDefinition[]
            {
                CC,
                DD,
                EE
            });

            var five = new UxFunnel("fcd", new UxEventDefinition[]
            {
                FF,
                CC,
                DD
            });

            var six = new UxFunnel("f1", new UxEventDefinition[]
            {
                FF
            });

            // Funnels are returned in construction order.
            return new UxFunnel[]
            {
                one,
                two,
                three,
                four,
                five,
                six
            };
        }

        #endregion
    }
}

/*
 * Describes a store carousel as home content: a filter type name with its filter values, an
 * element count, titles and action titles in string-keyed dictionaries, the services it applies
 * to, and whether it lists online stores.
 */
using System.Collections.Generic;

namespace TalvoTia.Dto
{
    public class DtoStoreCarousel : DtoHomeContent
    {
        /// <summary>
        /// FilterType is kept as a plain string, not as an enum value.
        /// </summary>
        public string FilterType { get; }
        public string[] GivenFilter { get; }
        public int NumberOfElements { get; }
        public Dictionary<string, string> LocalizedTitles { get; }
        public Dictionary<string, string> LocalizedActionTitles { get; }
        public string[] AvailableServices { get; }
        public bool IsOnlineStores { get; }

        /// <summary>
        /// Stores arguments unchanged; numberOfElements gets no range check, so zero or negative
        /// counts pass through.
        /// </summary>
        public DtoStoreCarousel(string filterType, string[] givenFilter, int numberOfElements, Dictionary<string, string> localizedTitles, Dictionary<string, string> localizedActionTitles, string[] availableServices, bool isOnlineStores)
        {
            FilterType = filterType;
            GivenFilter = givenFilter;
            NumberOfElements = numberOfElements;
            LocalizedTitles = localizedTitles;
            LocalizedActionTitles = localizedActionTitles;
            AvailableServices = availableServices;
            IsOnlineStores = isOnlineStores;
        }
    }
}

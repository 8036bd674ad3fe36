/*
 * Describes a gift card carousel as home content: the services it applies to, titles, action
 * titles and subtitles in string-keyed dictionaries, one action link and its list of item entries.
 * All values are get-only and set once by the constructor.
 */
using System.Collections.Generic;

namespace TalvoTia.Dto
{
    public class DtoGiftCardCarousel : DtoHomeContent
    {
        public string[] AvailableServices { get; }
        public Dictionary<string, string> LocalizedTitles { get; }
        public Dictionary<string, string> LocalizedActionTitles { get; }
        public Dictionary<string, string> LocalizedSubtitles { get; }
        public string ActionUri { get; }
        
        public DtoGiftCardCarouselItem[] Items { get; }

        /// <summary>
        /// Stores each argument by reference without null checks or copies, so the caller's arrays
        /// and dictionaries stay shared with this object.
        /// </summary>
        public DtoGiftCardCarousel(string[] availableServices, Dictionary<string, string> localizedTitles, Dictionary<string, string> localizedActionTitles, Dictionary<string, string> localizedSubtitles, DtoGiftCardCarouselItem[] items, string actionUri)
        {
            AvailableServices = availableServices;
            LocalizedTitles = localizedTitles;
            LocalizedActionTitles = localizedActionTitles;
            LocalizedSubtitles = localizedSubtitles;
            Items = items;
            ActionUri = actionUri;
        }
    }
}

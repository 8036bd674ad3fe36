/*
 * Describes an info box as home content: whether it can be closed, titles and texts in
 * string-keyed dictionaries, and the services it applies to.
 */
using System.Collections.Generic;

namespace TalvoTia.Dto
{
    public class DtoInfoBox : DtoHomeContent
    {
        public bool Closable { get; }
        public Dictionary<string, string> LocalizedTitles { get; }
        public Dictionary<string, string> LocalizedTexts { get; }
        public string[] AvailableServices { get; }

        /// <summary>
        /// Stores each argument as given, with no null checks, so the passed dictionaries and array
        /// stay shared with the caller.
        /// </summary>
        public DtoInfoBox(bool closable, Dictionary<string, string> localizedTitles, Dictionary<string, string> localizedTexts, string[] availableServices)
        {
            Closable = closable;
            LocalizedTitles = localizedTitles;
            LocalizedTexts = localizedTexts;
            AvailableServices = availableServices;
        }
    }
}

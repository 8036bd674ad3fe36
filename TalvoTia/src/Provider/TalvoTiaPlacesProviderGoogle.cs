/*
 * Subclasses the Google places provider, passing the locale and configuration providers unchanged
 * to its base constructor and supplying the API key through an override.
 */
using Veltalix.Forms.Provider;
using Veltalix.Provider.Core;

namespace TalvoTia.Provider
{
    public class TalvoTiaPlacesProviderGoogle : PlacesProviderGoogle
    {
        public TalvoTiaPlacesProviderGoogle(LocaleProvider localeProvider, ConfigurationProvider configurationProvider) : base(localeProvider, configurationProvider)
        {
        }

        /// <summary>
        /// The key is returned as a fixed literal and is not read from the configuration provider.
        /// </summary>
        protected override string ApiKey => "YOUR_GOOGLE_PLACES_API_KEY";
    }
}

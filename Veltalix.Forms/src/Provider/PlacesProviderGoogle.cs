/*
 * Queries the Places web service in two steps. GetPlaces sends the typed text to the autocomplete
 * endpoint and maps the reply to Place values, and GetDetailedPlace asks the details endpoint for
 * one place id with a fixed field list. Both add the subclass's API key and the two-letter
 * language from LocaleProvider, apply the caller's timeout, and turn any exception into an empty
 * result instead of throwing. A search center, when given, biases autocomplete through the
 * location, origin and radius parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Veltalix.Forms.Dto;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Xform;
using Veltalix.Provider.Core;

namespace Veltalix.Forms.Provider
{
    /// <summary>
    /// Address search with the Google Places API (autocomplete, then details for the chosen
    /// place), in the user's language and around the map's search radius.
    /// </summary>
    public abstract class PlacesProviderGoogle : PlacesProvider
    {
        /// <summary>
        /// The setting TALVOTIA_SERVER, when set, is the server in place of Google's.
        /// </summary>
        private static readonly string PlacesApiRoot = (Environment.GetEnvironmentVariable("TALVOTIA_SERVER") ?? "https://maps.googleapis.com") + "/maps/api/place";

        private LocaleProvider LocaleProvider { get; }

        private ConfigurationProvider ConfigurationProvider { get; }

        /// <summary>
        /// Supplied by each concrete subclass and sent as the key parameter of both requests.
        /// </summary>
        protected abstract string ApiKey { get; }

        protected PlacesProviderGoogle(LocaleProvider localeProvider, ConfigurationProvider configurationProvider)
        {
            LocaleProvider = localeProvider;
            ConfigurationProvider = configurationProvider;
        }

        /// <summary>
        /// An empty list when the search fails.
        /// </summary>
        public async Task<IEnumerable<Place>> GetPlaces(string searchQuery, double? centerLatitude, double? centerLongitude, TimeSpan requestTimeout)
        {
            try
            {
                var url = PlacesApiRoot.AppendPathSegments("autocomplete", "json")
                    .SetQueryParam("input", searchQuery)
                    .SetQueryParam("key", ApiKey)
                    .SetQueryParam("language", await LocaleProvider.GetTwoLetterIsoLanguageName());

                // Both coordinates are needed; with only one of them, no location bias is sent and
                // the radius is skipped too.
                if (centerLatitude != null && centerLongitude != null)
                {
                    // Invariant culture keeps the decimal point, so 52.37 and 4.89 become
                    // "52.37,4.89" even where the device culture writes commas.
                    var center = string.Format(CultureInfo.InvariantCulture, "{0},{1}", centerLatitude, centerLongitude);
                    url.SetQueryParam("location", center).SetQueryParam("origin", center);

                    if (await ConfigurationProvider.GetAppConfiguration() is MapConfiguration mapConfiguration)
                    {
                        // Added only when the app configuration is a MapConfiguration; kilometres
                        // become metres, truncated, so 2.5 km is sent as 2500.
                        url.SetQueryParam("radius", (int)(mapConfiguration.MapSearchRadiusKm * 1000));
                    }
                }

                var result = await url.WithTimeout(requestTimeout).GetJsonAsync<DtoGooglePlacesResult>();

                return result.ToPlaces();
            }
            catch (Exception)
            {
                // Timeouts, HTTP errors and bad JSON all end here, so callers cannot tell a failed
                // search from one with no matches.
                return Enumerable.Empty<Place>();
            }
        }

        /// <summary>
        /// Null when the lookup fails.
        /// </summary>
        public async Task<Place?> GetDetailedPlace(string placeId, TimeSpan requestTimeout)
        {
            try
            {
                var result = await PlacesApiRoot.AppendPathSegments("details", "json")
                    .SetQueryParam("place_id", placeId)
                    .SetQueryParam("fields", "place_id,name,address_components,geometry")
                    .SetQueryParam("key", ApiKey)
                    .SetQueryParam("language", await LocaleProvider.GetTwoLetterIsoLanguageName())
                    .WithTimeout(requestTimeout)
                    .GetJsonAsync<DtoGooglePlaceDetailResult>();

                return result.ToPlace();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

/*
 * Searches venues around a point with the Foursquare venue search API and converts them to
 * Retailer models, giving each one a random category id. Errors do not throw: the exception
 * becomes the result's status, and the list is returned as collected.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Xform;
using Flurl;
using Flurl.Http;
using JetBrains.Annotations;
using TalvoTia.Dto;
using TalvoTia.Model;
using TalvoTia.Xform;

namespace TalvoTia.Provider
{
    public class RetailerProvider4Square<TSearchFilter> : RetailerProvider<TSearchFilter> where TSearchFilter : TalvoTiaRetailerSearchFilters
    {
        public RetailerProvider4Square()
        {
        }

        public async Task<CallResult<IEnumerable<Retailer>>> GetRetailers([NotNull] RetailerSearchConfiguration<TSearchFilter> searchConfiguration)
        {
            CallStatus status = CallStatus.Succeeded;
            // Invariant culture keeps the decimal point a dot, giving "45.5,9.2". A culture that
            // writes decimals with commas would clash with the separating comma.
            var ll = FormattableString.Invariant($"{searchConfiguration.CenterLatitude},{searchConfiguration.CenterLongitude}");
            // The API takes metres, so a 2.5 km radius becomes 2500.
            var radius = 1000 * searchConfiguration.RadiusKm;
            if (searchConfiguration.TestDelay.HasValue)
            {
                await Task.Delay(searchConfiguration.TestDelay.Value);
            }

            var url = "https://api.foursquare.com/v2/venues/search"
                .SetQueryParam("client_id", "YOUR_FOURSQUARE_CLIENT_ID")
                .SetQueryParam("client_secret", "YOUR_FOURSQUARE_CLIENT_SECRET")
                .SetQueryParam("ll", ll)
                .SetQueryParam("radius", radius)
                .SetQueryParam("v","20190401")
                .SetQueryParam("query", searchConfiguration.RetailerSearchFilters.Name)
                .SetQueryParam("limit", searchConfiguration.Limit);
            var retailers = new List<Retailer>();
            try
            {
                // The token-taking overload is used only when a token was supplied.
                // ConfigureAwait(false) lets the rest run off the captured context.
                var result =
                    await (searchConfiguration.CancellationToken == null
                            ? url.GetJsonAsync<DtoVenuesRoot>()
                            : url.GetJsonAsync<DtoVenuesRoot>(searchConfiguration.CancellationToken.Value))
                        .ConfigureAwait(false);

                var currentRetailers = result.response.venues.ToRetailers();
                var r = new Random();
                foreach (var currentRetailer in currentRetailers)
                {
                    // Category ids are random strings from "0" to "9", since Next excludes 10.
                    retailers.Add(currentRetailer.WithCategory(r.Next(0, 10).ToString()));
                }
            }
            catch (Exception e)
            {
                // When the request itself throws, the returned list stays empty.
                status = e.ToCallStatus();
                var errorResponse = await e.GetErrorResponse();
                var errorMessageFound = !string.IsNullOrEmpty(errorResponse);
            }

            return new CallResult<IEnumerable<Retailer>>(status, retailers);
        }
    }
}

/*
 * Fetches product categories from the backend's categories endpoint and maps the JSON root's data
 * to Category models. The public GetCategories passes a lambda and its own name to
 * ExecuteAuthenticatedCall, inherited through TalvoTiaApiProvider, which turns the raw category
 * list into a CallResult. The TryAndGetCategories overloads build the URL, attach authenticated
 * headers and deserialize the response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Flurl;
using Flurl.Http;
using TalvoTia.Dto;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Xform;

namespace TalvoTia.Provider
{
    public class CategoryProviderApi : TalvoTiaApiProvider, CategoryProvider
    {
        public CategoryProviderApi(
            bool isMocked,
            Bootstrapper bootstrapper,
            TalvoTiaStore store,
            AuthenticatedCall authenticatedCall) : base(isMocked, bootstrapper, store, authenticatedCall)
        {
        }

        public Task<CallResult<IEnumerable<Category>>> GetCategories(string product, double? latitude, double? longitude, string circuitId, double? radiusKm)
        {
            return ExecuteAuthenticatedCall(
                () => TryAndGetCategories(product, latitude, longitude, circuitId, radiusKm), nameof(CategoryProviderApi.GetCategories));
        }

        /// <summary>
        /// Sends only the product filter, with no location, circuit or radius.
        /// </summary>
        public async Task<IEnumerable<Category>> TryAndGetCategories(string product)
        {
            return
                (
                    await
                        GetApiRoot()
                            .AppendPathSegment("categories")
                            .SetQueryParam("product", product)
                            .WithAuthenticatedHeaders(this)
                            .GetJsonAsync<DtoCategoryRoot>())
                .data
                .ToCategories();
        }

        /// <summary>
        /// Optional filters are added only when present. Coordinates need both latitude and
        /// longitude, so a latitude without a longitude sends neither. circuitId goes out as
        /// circuit_ref and radiusKm as radius.
        /// </summary>
        public async Task<IEnumerable<Category>> TryAndGetCategories(string product, double? latitude, double? longitude, string circuitId, double? radiusKm)
        {

            var query =
                GetApiRoot()
                    .AppendPathSegment("categories")
                    .SetQueryParam("product", product);

            if (latitude != null && longitude != null)
            {
                // Flurl's Url.SetQueryParam changes the query in place, which is why its return
                // value is not reassigned.
                query.SetQueryParam("latitude", latitude);
                query.SetQueryParam("longitude", longitude);
            }

            if (circuitId != null)
            {
                query.SetQueryParam("circuit_ref", circuitId);
            }

            if (radiusKm != null)
            {
                query.SetQueryParam("radius", radiusKm);
            }

            return
                (
                        await
                            query.WithAuthenticatedHeaders(this)
                                .GetJsonAsync<DtoCategoryRoot>())
                    .data
                    .ToCategories();
        }
    }
}

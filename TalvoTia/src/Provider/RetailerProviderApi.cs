/*
 * Queries the backend's stores endpoint for retailers matching a search configuration and maps the
 * JSON data to Retailer models. GetRetailers hands TryAndGetRetailers to ExecuteAuthenticatedCall
 * from the base provider, which yields the CallResult. TryAndGetRetailers adds each query
 * parameter only when its filter is set. It chooses the location and ordering parameters by
 * whether e-merchants are requested, and encodes product categories through
 * FormatProductCategories.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Xform;
using Veltalix.Provider.Core;
using Flurl;
using Flurl.Http;
using JetBrains.Annotations;
using TalvoTia.Dto;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Xform;

namespace TalvoTia.Provider
{
    public class RetailerProviderApi<TSearchFilter> : TalvoTiaApiProvider, RetailerProvider<TSearchFilter> where TSearchFilter : TalvoTiaRetailerSearchFilters
    {
        public RetailerProviderApi(bool isMocked, Bootstrapper bootstrapper, TalvoTiaStore store,
            AuthenticatedCall authenticatedCall) : base(isMocked, bootstrapper, store, authenticatedCall)
        {
        }

        public Task<CallResult<IEnumerable<Retailer>>> GetRetailers(RetailerSearchConfiguration<TSearchFilter> searchConfiguration)
        {
            return ExecuteAuthenticatedCall(
                () => TryAndGetRetailers(searchConfiguration), nameof(RetailerProviderApi<TSearchFilter>.GetRetailers));
        }


        private async Task<IEnumerable<Retailer>> TryAndGetRetailers(
            RetailerSearchConfiguration<TSearchFilter> searchConfiguration)
        {
            // supported_products is the only parameter always sent. The ones below are added in
            // place on the same Flurl Url.
            var url = GetApiRoot().AppendPathSegment("stores")
                .SetQueryParam("supported_products", searchConfiguration.RetailerSearchFilters.SupportedProducts);

            if (searchConfiguration.RetailerSearchFilters.Name != null)
            {
                url.SetQueryParam("name", searchConfiguration.RetailerSearchFilters.Name);
            }


            if (searchConfiguration.RetailerSearchFilters.CircuitId != null)
            {
                url.SetQueryParam("circuit_ref", searchConfiguration.RetailerSearchFilters.CircuitId);
            }

            if (searchConfiguration.RetailerSearchFilters.ProductCategories != null)
            {
                // IsDefaultOrEmpty also guards against a default ImmutableArray, whose enumeration
                // would throw. An empty array sends no categories parameter.
                if (!searchConfiguration.RetailerSearchFilters.ProductCategories.Value.IsDefaultOrEmpty)
                {
                    var formattedCategories =
                        FormatProductCategories(searchConfiguration.RetailerSearchFilters.ProductCategories);

                    url.SetQueryParam("categories", formattedCategories);
                }
            }

            // Null counts as not e-merchant here. For null or false, location, radius and order_by
            // come from the configuration, and coordinates are sent only as a pair.
            if (searchConfiguration.RetailerSearchFilters.IsEmerchant != true)
            {
                if (searchConfiguration.CenterLatitude != null && searchConfiguration.CenterLongitude != null)
                {
                    url.SetQueryParam("latitude", searchConfiguration.CenterLatitude.Value);
                    url.SetQueryParam("longitude", searchConfiguration.CenterLongitude.Value);
                }

                if (searchConfiguration.RadiusKm != null)
                {
                    url.SetQueryParam("radius", searchConfiguration.RadiusKm.Value);
                }

                if (searchConfiguration.RetailerSearchFilters.OrderBy != null)
                {
                    url.SetQueryParam("order_by", searchConfiguration.RetailerSearchFilters.OrderBy.Value);
                }
            }
            else
            {
                // E-merchant searches carry no location and are always ordered by name.
                if (searchConfiguration.RetailerSearchFilters.IsEmerchant == true)
                {
                    url.SetQueryParam("order_by", OrderType.name);
                }
            }

            // Limit and Page map to page_size and page_index.
            if (searchConfiguration.Limit != null)
            {
                url.SetQueryParam("page_size", searchConfiguration.Limit.Value);
            }

            if (searchConfiguration.Page != null)
            {
                url.SetQueryParam("page_index", searchConfiguration.Page.Value);
            }

            // flg_emerchant is sent for both true and false and left out only when null.
            if (searchConfiguration.RetailerSearchFilters.IsEmerchant != null)
            {
                url.SetQueryParam("flg_emerchant", searchConfiguration.RetailerSearchFilters.IsEmerchant.Value);
            }

            // A response slower than ten seconds ends the request with a timeout.
            return
                (
                    await
                        url
                            .WithAuthenticatedHeaders(this)
                            .WithTimeout(TimeSpan.FromSeconds(10))
                            .GetJsonAsync<DtoRetailerRoot>())
                .data
                .ToRetailers();
        }

        /// <summary>
        /// Joins each product id to its categories with "*" and separates products with "|". For
        /// example, product P1 with a and b plus P2 with c gives "P1*a*b|P2*c". A product without
        /// categories contributes just its id.
        /// </summary>
        private string FormatProductCategories(IEnumerable<ProductCategories> productCategories)
        {
            var separator = string.Empty;

            var result = string.Empty;

            foreach (var productCategory in productCategories)
            {
                var productAndCategories = productCategory.ProductId;

                foreach (var category in productCategory.Categories)
                {
                    productAndCategories += "*" + category;
                }

                result = result + separator + productAndCategories;

                // The separator becomes "|" only after the first product, so the string never
                // starts with one.
                separator = "|";
            }

            return result;
        }
    }
}

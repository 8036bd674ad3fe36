/*
 * Fetches a customer's profile and consent list from the backend and converts the JSON DTOs into
 * forms-library models. Each public method hands a private fetch delegate to the inherited
 * ExecuteAuthenticatedCall, together with its own name taken by nameof. Both fetches are GET
 * requests built from GetApiRoot with this provider's authenticated headers, and the customer id
 * is a path segment in each. The class adds no fields of its own, so the two calls need no order
 * between them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Xform;
using Veltalix.Model;
using Veltalix.Provider.Core;
using Flurl;
using Flurl.Http;
using JetBrains.Annotations;
using Newtonsoft.Json;
using TalvoTia.Dto;
using TalvoTia.Store;
using TalvoTia.Xform;

namespace TalvoTia.Provider
{
    public class CustomerDataProviderApi : TalvoTiaApiProvider, CustomerDataProvider
    {
        public CustomerDataProviderApi(bool isMocked, Bootstrapper bootstrapper, TalvoTiaStore store, AuthenticatedCall authenticatedCall) : base(isMocked, bootstrapper, store, authenticatedCall)
        {
        }


        /// <summary>
        /// Both public calls run through ExecuteAuthenticatedCall, which turns HTTP failures into a
        /// CallResult status.
        /// </summary>
        public Task<CallResult<CustomerData>> GetCustomerData(string customerId)
        {
            return ExecuteAuthenticatedCall(
                () => TryAndGetCustomerData(customerId), nameof(CustomerDataProviderApi.GetCustomerData));
        }

        public Task<CallResult<IEnumerable<CustomerConsent>>> GetCustomerConsents(string customerId)
        {
            return ExecuteAuthenticatedCall(
                () => TryAndGetCustomerConsents(customerId), nameof(CustomerDataProviderApi.GetCustomerConsents));
        }


        private async Task<CustomerData> TryAndGetCustomerData(string customerId)
        {
            // The request path is users/{customerId}. For example, id 42 gives .../users/42.
            var dtoCustomerDataRoot = await GetApiRoot()
                .AppendPathSegment("users")
                .AppendPathSegment(customerId)
                .WithAuthenticatedHeaders(this)
                .GetJsonAsync<DtoCustomerDataRoot>();

            // The serialized string is assigned but never read.
            var result = JsonConvert.SerializeObject(dtoCustomerDataRoot);

            // Throws if the response has no data object; ExecuteAuthenticatedCall receives that
            // exception.
            return dtoCustomerDataRoot.data.ToCustomerData();
        }

        /// <summary>
        /// Consents use the shared DtoConsentsRoot from the forms library, not a TalvoTia DTO.
        /// </summary>
        private async Task<IEnumerable<CustomerConsent>> TryAndGetCustomerConsents(string customerId)
        {
            // The path is the profile path plus a consents segment. The awaited expression is
            // wrapped in parentheses so that .data is read from the deserialized DTO and not from
            // the Task.
            return
                (
                    await
                        GetApiRoot()
                            .AppendPathSegment("users")
                            .AppendPathSegment(customerId)
                            .AppendPathSegment("consents")
                            .WithAuthenticatedHeaders(this)
                            .GetJsonAsync<Veltalix.Forms.Dto.DtoConsentsRoot>())
                .data
                .ToCustomerConsents();
        }
    }
}

/*
 * Reads a customer's wallets, and the residual amount of a single wallet, from the API. Each goes
 * through the base class's ExecuteAuthenticatedCall, which wraps the private TryAnd method's
 * result in a CallResult. Both requests are GETs under users/{customerId}/wallets with
 * authenticated headers, and the data field of each response DTO is mapped to models.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using TalvoTia.Dto;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Xform;

namespace TalvoTia.Provider
{
    public class WalletProviderApi : TalvoTiaApiProvider, WalletProvider
    {
        public WalletProviderApi(bool isMocked, Bootstrapper bootstrapper, TalvoTiaStore store, AuthenticatedCall authenticatedCall) :
             base(isMocked, bootstrapper, store, authenticatedCall)
        {
        }

        public Task<CallResult<IEnumerable<Account>>> GetAccounts(string customerId, DateTime expiredAfter)
        {
            return ExecuteAuthenticatedCall(() => TryAndGetAccounts(customerId, expiredAfter));
        }

        public Task<CallResult<AccountUpdate>> GetAccountUpdate(string customerId, string accountId)
        {
            return ExecuteAuthenticatedCall(() => TryAndGetAccountUpdate(customerId, accountId));
        }

        private async Task<IEnumerable<Account>> TryAndGetAccounts(string customerId, DateTime expiredAfter)
        {
            // Only the date part is sent, as year-month-day, so the time of day in expiredAfter
            // has no effect on the filter.
            var expiredAfterFilter = expiredAfter.ToString("yyyy-MM-dd");
            // The expire_date query parameter carries the formatted date. A failing response makes
            // GetJsonAsync throw, and that exception is left to ExecuteAuthenticatedCall.
            var walletsRoot = await GetApiRoot()
                   .AppendPathSegment("users")
                   .AppendPathSegment(customerId)
                   .AppendPathSegment("wallets")
                   .SetQueryParam("expire_date", expiredAfterFilter)
                   .WithAuthenticatedHeaders(this)
                   .GetJsonAsync<DtoAccountsRoot>();

            return walletsRoot.data.ToAccounts();
        }

        private async Task<AccountUpdate> TryAndGetAccountUpdate(string customerId, string accountId)
        {
            // The route ends in wallets/{accountId}/residual-amount, and its data field becomes an
            // AccountUpdate.
            var accountUpdateRoot = await GetApiRoot()
                .AppendPathSegment("users")
                .AppendPathSegment(customerId)
                .AppendPathSegment("wallets")
                .AppendPathSegment(accountId)
                .AppendPathSegment("residual-amount")
                .WithAuthenticatedHeaders(this)
                .GetJsonAsync<DtoAccountUpdateRoot>();

            return accountUpdateRoot.data.ToAccountUpdate();
        }
    }
}

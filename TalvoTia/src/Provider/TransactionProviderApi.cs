/*
 * Fetches a wallet's transactions with a GET on
 * users/{customerId}/wallets/{accountId}/transactions, with optional paging, and converts the DTO
 * root into Transaction models. The public method only wraps the request in the base class's
 * ExecuteAuthenticatedCall, which produces the CallResult.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Flurl;
using Flurl.Http;
using TalvoTia.Dto;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Xform;

namespace TalvoTia.Provider
{
    public class TransactionProviderApi : TalvoTiaApiProvider, TransactionProvider
    {
        public TransactionProviderApi(bool isMocked, Bootstrapper bootstrapper, TalvoTiaStore store, AuthenticatedCall authenticatedCall) :
            base(isMocked, bootstrapper, store, authenticatedCall)
        {
        }

        public Task<CallResult<IEnumerable<Transaction>>> GetTransactions(string customerId, string accountId, int? limit, int? page)
        {
            return ExecuteAuthenticatedCall(() => TryAndGetTransactions(customerId, accountId, limit, page));
        }

        private async Task<IEnumerable<Transaction>> TryAndGetTransactions(string customerId, string accountId, int? limit, int? page)
        {
            var url = GetApiRoot()
                .AppendPathSegment("users")
                .AppendPathSegment(customerId)
                .AppendPathSegment("wallets")
                .AppendPathSegment(accountId)
                .AppendPathSegment("transactions");

            // Url.SetQueryParam changes this Url in place, so its return value can be dropped. A
            // null limit or page leaves that parameter out; for example, limit 20 and page 2 add
            // page_size=20&page_index=2.
            if (limit != null)
                url.SetQueryParam("page_size", limit);

            if (page != null)
                url.SetQueryParam("page_index", page);

            var transactionsRoot = await url.WithAuthenticatedHeaders(this)
                .GetJsonAsync<DtoTransactionsRoot>();

            return transactionsRoot.ToTransactions();
        }
    }
}

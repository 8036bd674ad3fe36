/*
 * Fetches transactions for a customer account asynchronously; limit and page are nullable, so
 * paging can be left unset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using TalvoTia.Model;

namespace TalvoTia.Provider.Core
{
    public interface TransactionProvider
    {
        Task<CallResult<IEnumerable<Transaction>>> GetTransactions(string customerId, string accountId, int? limit, int? page);
    }
}

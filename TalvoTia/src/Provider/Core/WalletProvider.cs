/*
 * Fetches a customer's accounts, filtered by an expiredAfter time, and an update for one account,
 * both asynchronously as CallResult values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using TalvoTia.Model;

namespace TalvoTia.Provider.Core
{
    public interface WalletProvider
    {
        Task<CallResult<IEnumerable<Account>>> GetAccounts(string customerId, DateTime expiredAfter);

        Task<CallResult<AccountUpdate>> GetAccountUpdate(string customerId, string accountId);
    }
}

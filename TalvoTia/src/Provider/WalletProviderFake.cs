/*
 * Returns fixed sample wallets and a fixed account update with no network access. Every call
 * builds new objects and returns them in a completed task with Success status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using TalvoTia.Model;
using TalvoTia.Provider.Core;

namespace TalvoTia.Provider
{
    public class WalletProviderFake : WalletProvider
    {
        public Task<CallResult<IEnumerable<Account>>> GetAccounts(string customerId, DateTime expiredAfter)
        {
            // The customerId and expiredAfter arguments are ignored, so every customer gets the
            // same five accounts, each expiring one year from the current time.
            var accounts = new List<Account>();


            // The first two accounts use the longer constructor with a true flag and a text; the
            // other three use the shorter one.
            var account1 = new Account("1", "Top premium", "LW", "1234", DateTime.Now.AddYears(1), 600, 120.00M, true, "Campaga buon Natale Lorem Ipsum");
            var account2 = new Account("2", "Selection", "PW", "1234", DateTime.Now.AddYears(1), 600, 1050M, true, "Campaga buon Natale Lorem Ipsum");
            var account3 = new Account("3", "Selection easy", "LW", "1234", DateTime.Now.AddYears(1), 600, 120.00M);
            var account4 = new Account("4", "Selection easy aaa", "LW", "1234", DateTime.Now.AddYears(1), 600, 120.00M);
            var account5 = new Account("5", "Selection easy bbb", "PW", "1234", DateTime.Now.AddYears(1), 600, 120.00M);



            accounts.Add(account1);
            accounts.Add(account2);
            accounts.Add(account3);
            accounts.Add(account4);
            accounts.Add(account5);

            return Task.FromResult(new CallResult<IEnumerable<Account>>(CallStatus.Success, accounts));
        }

        public Task<CallResult<AccountUpdate>> GetAccountUpdate(string customerId, string accountId)
        {
            // The update is dated 30 days from now, with an amount of 28.0.
            var accountUpdate = new AccountUpdate(DateTime.Now.AddDays(30), 28.0M);


            return Task.FromResult(new CallResult<AccountUpdate>(CallStatus.Success, accountUpdate));
        }
    }
}

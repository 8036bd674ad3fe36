/*
 * Generates random transactions with the Bogus library. A Faker built once for the current
 * language draws a category from the store, an amount, a company name and a date. Dates step back
 * from the current time, each transaction 0 to 3 days older than the one before it, so the list
 * runs from newest to oldest.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bogus;
using Veltalix.Forms.Model;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using static Bogus.DataSets.Name;

namespace TalvoTia.Provider
{
    public class TransactionProviderFake : TransactionProvider
    {
        private Random Random { get; }
        private LocaleProvider LocaleProvider { get; }
        private Faker Faker { get; set; }
        private TalvoTiaStore Store { get; }

        public TransactionProviderFake(LocaleProvider localeProvider, TalvoTiaStore store)
        {
            Random = new Random();
            LocaleProvider = localeProvider;
            Store = store;
        }


        public async Task<CallResult<IEnumerable<Transaction>>> GetTransactions(string customerId, string accountId, int? limit, int? page)
        {
            await EnsureFaker();

            var transactions = new List<Transaction>();

            int daysAgo = 0;

            // A null limit makes the comparison false, so the result is an empty list. The
            // customerId, accountId and page arguments are not used.
            for (int i = 0; i < limit; i++)
            {
                (var transaction, daysAgo) = GenerateTransaction(daysAgo);

                transactions.Add(transaction);
            }


            return new CallResult<IEnumerable<Transaction>>(CallStatus.Success, transactions);
        }

        private async Task EnsureFaker()
        {
            // The Faker is created on the first call only, so its locale stays fixed after that.
            if (Faker == null)
            {
                var language = (await LocaleProvider.GetTwoLetterIsoLanguageName()).ToLower();

                Faker = new Faker(language);
            }
        }

        private (Transaction, int) GenerateTransaction(int daysAgo)
        {
            var categories = Store.State.TcContextState.Categories;
            var category = Faker.Random.CollectionItem(categories);

            var amount = Faker.Finance.Amount(1, 20);

            // Number(0, 3) includes both ends. For draws of 2, 0 and 3, the transactions lie 2, 2
            // and 5 days back.
            var days = Faker.Random.Number(0, 3);
            var daysAgoAfter = daysAgo + days;

            var date = DateTime.Now.AddDays(-daysAgoAfter);

            var businessName = Faker.Company.CompanyName();

            var transaction = new Transaction(category.Id, amount, date, businessName);

            return (transaction, daysAgoAfter);
        }
    }
}

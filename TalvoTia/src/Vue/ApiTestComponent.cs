/*
 * Shows the ApiTestPage presenter as a main-page component that takes and yields a bool. The
 * constructor keeps the injected transaction, category, retailer and wallet providers, the store
 * and the entity translator as read-only properties. Configure, Initialize and PresentInternal
 * each finish at once without doing any work.
 */
using System.Threading.Tasks;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Ux;
using TalvoTia.Xform;
using VueSharp;

using Veltalix.Forms;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service.Core;

namespace TalvoTia.Vue
{
    public class ApiTestComponent : MainPageComponent<bool, bool>
    {
        private TransactionProvider TransactionProvider { get; }

        private CategoryProvider CategoryProvider { get; }

        private RetailerProvider<TalvoTiaRetailerSearchFilters> RetailerProvider { get; }

        private TalvoTiaStore Store { get; }

        private EntityTranslator EntityTranslator { get; }

        private WalletProvider WalletProvider { get; }

        public ApiTestComponent(TransactionProvider transactionProvider, CategoryProvider categoryProvider,
            RetailerProvider<TalvoTiaRetailerSearchFilters> retailerProvider, TalvoTiaStore store,
            EntityTranslator entityTranslator, WalletProvider walletProvider)
        {
            TransactionProvider = transactionProvider;
            CategoryProvider = categoryProvider;
            RetailerProvider = retailerProvider;
            Store = store;
            EntityTranslator = entityTranslator;
            WalletProvider = walletProvider;
        }

        protected override async Task PresentInternal()
        {
        }

        protected override Task Configure(bool state) => Task.CompletedTask;

        /// <summary>
        /// A new ApiTestPage is built whenever the base class asks for a presenter. No page method
        /// is called here, so the page shows with its own defaults.
        /// </summary>
        protected override VueSharp.Presenter CreatePresenter() => new ApiTestPage();

        protected override Task Initialize(bool state) => Task.CompletedTask;
    }
}
